using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

namespace PRIDALIN.Core.IO
{
    public class LoggingConfiguratorHost
    {
        private static WindowHelper windowHelper;
        private static Boolean isWindowOpen=false;
        private static LoggingConfigurator loggingConfigurator;

        public void StartDialog()
        {
            if (isWindowOpen)
                return;
            isWindowOpen=true;
            if (windowHelper == null)
            {
                windowHelper = new WindowHelper();
            }
            // start the form in its own thread so that input in the main application does not close the dialog
            Thread t = new Thread(ThreadProc);
            // Windows Forms dialogs need a single-threaded apartment thread.
            t.SetApartmentState(ApartmentState.STA);
// ReSharper disable PossibleNullReferenceException
            t.IsBackground = true;
// ReSharper restore PossibleNullReferenceException
            t.Start();
        }

        /// <summary>
        /// Runs on the dialog thread and blocks until the dialog closes; only then is the flag
        /// cleared, so a second StartDialog call returns early while the dialog is open.
        /// </summary>
        private static void ThreadProc()
        {
            // Each dialog thread builds its own form, so its handles belong to the thread that shows it.
            loggingConfigurator = new LoggingConfigurator();
            loggingConfigurator.Instance = LoggingCoordinator.Instance;
            // ReSharper disable PossibleNullReferenceException
            loggingConfigurator.ShowDialog(windowHelper);
            // ReSharper restore PossibleNullReferenceException
            isWindowOpen=false;
        }

        #region WindowHelper implementation

        /// <summary>
        /// Reports the process's main window as owner, read on every Handle access; it can be zero
        /// when the process has no main window.
        /// </summary>
        private class WindowHelper : IWin32Window
        {
            public IntPtr Handle
            {
                get
                {
                    return Process.GetCurrentProcess().MainWindowHandle;
                }
            }
        }

        #endregion
    }
}
