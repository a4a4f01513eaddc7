/*
 * Keeps a single copy of the application running through a named system mutex, and turns unhandled
 * UI-thread exceptions into logged, displayed errors instead of a crash.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace WELRORA.UsbDeviceProgrammerAndTester
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Asks for ownership at creation; a later process opening the same name does not get it.
        /// </summary>
        static Mutex mutex = new Mutex(true, "{0AB1570B-F8E0-453d-9104-C5439AAD3146}");

        public App()
        {
            DispatcherUnhandledException += (s, e) =>
            {
                WELRORA.UtilsManaged.Utils.HandleException(e.Exception, false);
                System.Diagnostics.Trace.Flush();
                MessageBox.Show(e.Exception.ToString());
                // Marks the exception handled so the application keeps running after the message
                // box.
                e.Handled = true;
            };
            WELRORA.UtilsManaged.Utils.SetupLoggingWithCleaning();
            // The zero timeout returns at once, giving false when another process already owns the
            // mutex.
            if (!mutex.WaitOne(TimeSpan.Zero, true))
            {
                WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(
                    "Application already running",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk,
                    MessageBoxResult.OK);
                Shutdown();
            }
        }
    }
}
