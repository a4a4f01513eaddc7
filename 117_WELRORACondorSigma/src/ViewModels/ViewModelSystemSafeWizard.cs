/*
 * Backs a safety-reset dialog whose commands forward to the load-port OHT/AGV service UI.
 * InitializeViewModelSystemSafeWizard must run first. It stores the service and creates the two
 * reset commands, which are null until then. The members are virtual so subclasses can replace the
 * commands or their actions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WELRORA.Loadport_OHT_AGV.ServiceUI;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CondorSigma.ViewModels
{
    public class ViewModelSystemSafeWizard
    {
        private ILoadportOHTAGVServiceUI _loadportOHTAGVServiceUI;

        public ICommand ResetSafetyAndContinueCommand { get; private set; }
        public ICommand ResetSafetyAndStopCommand { get; private set; }
        public ICommand CloseDialogCommand { get; private set; }

        protected virtual void InitCommands()
        {
            string vmName = nameof(ViewModelSystemSafeWizard);
            ResetSafetyAndContinueCommand = new DelegateCommand(ResetSafetyAndContinue(), $"{vmName}.{nameof(ResetSafetyAndContinue)}", true);
            ResetSafetyAndStopCommand = new DelegateCommand(ResetSafetyAndStop(), $"{vmName}.{nameof(ResetSafetyAndStop)}", true);
        }

        public virtual void InitializeViewModelSystemSafeWizard(ILoadportOHTAGVServiceUI loadportOHTAGVServiceUI)
        {
            _loadportOHTAGVServiceUI = loadportOHTAGVServiceUI;
            InitCommands();
        }

        /// <summary>
        /// Acts only when the parameter is a Window. It calls the service before closing.
        /// </summary>
        protected virtual Action<object> ResetSafetyAndContinue()
        {
            return x =>
            {
                if (x is Window window)
                {
                    _loadportOHTAGVServiceUI.ResetSafetyAndContinue();
                    // This closes whichever application window is active, not necessarily the
                    // window passed in. If no window is active, nothing closes.
                    Application.Current.Windows.OfType<Window>().SingleOrDefault(a => a.IsActive)?.Close();
                }
            };
        }
        /// <summary>
        /// Mirrors ResetSafetyAndContinue but calls the stop variant. It has the same parameter
        /// check and the same closing of the active window.
        /// </summary>
        protected virtual Action<object> ResetSafetyAndStop()
        {
            return x =>
            {
                if (x is Window window)
                {
                    _loadportOHTAGVServiceUI.ResetSafetyAndStop();
                    Application.Current.Windows.OfType<Window>().SingleOrDefault(a => a.IsActive)?.Close();
                }
            };
        }
    }
}
