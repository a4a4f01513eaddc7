/*
 * Holds the user's yes/no answer from a slow speed mode popup. Accept sets SlowSpeedModeEnable to
 * true and Cancel sets it to false, and each then closes the window passed as the command
 * parameter. The flag starts true, so a window closed any other way leaves it true for whoever
 * reads it afterward.
 */
using System;
using System.Windows;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CoreCondorSigma.Viewmodels
{
    public class ViewModelSlowSpeedModePopup : SimpleINotifyPropertyChangedImplementation
    {
        #region Private Fields

        /// <summary>
        /// This is the answer whenever neither command ran with a Window parameter.
        /// </summary>
        private bool _slowSpeedModeEnable = true;

        #endregion Private Fields

        #region Properties

        public bool SlowSpeedModeEnable
        {
            get => _slowSpeedModeEnable;
            set
            {
                if (_slowSpeedModeEnable != value)
                {
                    _slowSpeedModeEnable = value;
                    base.OnPropertyChanged(nameof(SlowSpeedModeEnable));
                }
            }
        }
        #endregion Properties
        public System.Windows.Input.ICommand AcceptCommand { get; private set; }
        public System.Windows.Input.ICommand CancelCommand { get; private set; }

        #region Constructors

        public ViewModelSlowSpeedModePopup()
        {
            InitCommands();
        }

        #endregion Constructors

        private void InitCommands()
        {
            string className = "ViewModelSlowSpeedModePopup";
            AcceptCommand = new DelegateCommand(Accept(), className + ".Accept");
            CancelCommand = new DelegateCommand(Cancel(), className + ".Cancel");
        }

        #region Action
        private Action<object> Cancel()
        {
            return (x) =>
            {
                // With a parameter that is not a Window, neither the flag nor the window changes.
                var window = x as Window;
                if (window != null)
                {
                    this.SlowSpeedModeEnable = false;
                    window.Close();
                }
            };
        }

        private Action<object> Accept()
        {
            return (x) =>
            {
                var window = x as Window;
                if (window != null)
                {
                    this.SlowSpeedModeEnable = true;
                    window.Close();
                }
            };
        }
        #endregion Action
    }
}
