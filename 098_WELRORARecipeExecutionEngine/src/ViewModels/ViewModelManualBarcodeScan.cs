/*
 * Backs a manual barcode entry dialog. The view binds Barcode and the two commands, and each
 * command records whether the entry was confirmed and then closes the window passed as its
 * parameter. After the dialog closes, GetBarcode returns the typed barcode only if confirm was the
 * command that ran last, and null otherwise.
 */
using System;
using System.Windows;
using WELRORA.Wpf.MVVM;

namespace WELRORA.RecipeExecutionEngine.ViewModels
{
    public class ViewModelManualBarcodeScan : ViewModelBase
    {
        #region Private Fields

        private bool _confirmed;
        private string _barCode;

        #endregion
        #region Public Properties

        public string Title => Resources.WInfowManualBarcodeScanTitle;

        public string Barcode
        {
            get => _barCode;
            set
            {
                // Change notification is raised only when the value actually changes.
                if (_barCode != value)
                {
                    _barCode = value;
                    OnPropertyChanged("Barcode");
                }
            }
        }

        public System.Windows.Input.ICommand ConfirmationCommand { get; private set; }

        public System.Windows.Input.ICommand CancelCommand { get; private set; }

		#endregion

		public ViewModelManualBarcodeScan()
        {
            InitCommands();
        }
		#region Commands
        public override void InitCommands()
        {
            // Each command wraps the delegate built by the matching factory method and carries a
            // name built from the class and method names.
            ConfirmationCommand = new DelegateCommand(Confirmation(), nameof(ViewModelManualBarcodeScan) + "." + nameof(Confirmation));
            CancelCommand = new DelegateCommand(Cancel(), nameof(ViewModelManualBarcodeScan) + "." + nameof(Cancel));
        }

        /// <summary>
        /// For example, typing "ABC" and then cancelling gives null, while confirming gives "ABC".
        /// </summary>
        public string GetBarcode()
        {
            if (_confirmed)
            {
                return Barcode;
            }
            return null;
        }

		private Action<object> Confirmation()
        {
            return new Action<object>(x =>
            {
                _confirmed = true;

                // The flag is set even if the parameter is not a Window, in which case nothing is
                // closed.
                if (x is Window window)
                {
					window.Close();
                }
            });
        }

        private Action<object> Cancel()
        {
            return new Action<object>(x =>
            {
                _confirmed = false;

                if (x is Window window)
                {
                    window.Close();
                }
            });
        }

        #endregion
    }
}
