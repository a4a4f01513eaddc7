using System;
using System.Windows;
using System.Windows.Input;
using WELRORA.Methods;
using WELRORA.SharedClasses;
using WELRORA.Wpf.MVVM;

namespace WELRORA.Methods.Viewmodel {
    /// <summary>
    /// ViewModel for the Dialog window of Calibration Certificate Number
    /// </summary>
    public class ViewModelCertificateNumber : ViewModelBase {
        private bool _confirmed = false;
        /// <summary>
        /// The field is static, so the dialog reopens with the last number entered.
        /// </summary>
        private static string _certificateNumber;

        /// <summary>
        /// Gets or sets if confirmation has been done
        /// </summary>
        public bool Confirmed {
            get { return _confirmed; }
            set { if (_confirmed != value) { _confirmed = value; OnPropertyChanged("Confirmed"); } }
        }

        /// <summary>
        /// Gets or sets certificate number
        /// </summary>
        public string CertificateNumber {
            get { return _certificateNumber; }
            set { if (_certificateNumber != value) { _certificateNumber = value; OnPropertyChanged("CertificateNumber"); } }
        }
        
        /// <summary>
        /// The command for the OK button
        /// </summary>
        public ICommand ConfirmationCommand { get; private set;}
        /// <summary>
        /// The command for the Cancel button of the View
        /// </summary>
        public ICommand CancelCommand { get; private set; }
        /// <summary>
        /// The command for loading the view
        /// </summary>
        public ICommand LoadedCommand { get; private set; }

        /// <summary>
        /// Sets up the ViewModel class
        /// </summary>
        public ViewModelCertificateNumber() {
            // The commands must exist before the XAML bindings and the Loaded trigger use them.
            InitCommands();
        }


        /// <summary>
        /// Initializes the commands.
        /// </summary>
        public override void InitCommands() {
            var source = "ViewModelCertificateNumber";
            ConfirmationCommand = new DelegateCommand(Confirmation(),  source + ".Confirmation");
            CancelCommand = new DelegateCommand(Cancel(), source + ".Cancel");
            LoadedCommand = new DelegateCommand(Loaded(), source + ".Loaded");
        }

        /// <summary>
        /// Marks the dialog as confirmed and closes the window
        /// </summary>
        /// <returns></returns>
        private Action<object> Confirmation() {
            return (x) => {
                // Confirmed is set before closing so the caller can read it after the dialog
                // returns. OK is also the default button, so Enter runs this.
                Confirmed = true;
                if (x is Window w) w.Close();
            };
        }

        /// <summary>
        /// The Cancel button has IsCancel set, so Escape runs this too and leaves Confirmed false.
        /// </summary>
        private Action<object> Cancel() {
            return (x) => {
                Confirmed = false;
                if (x is Window w) w.Close();
            };
        }

        /// <summary>
        /// Sets focus to the certificate number field when the View has been loaded
        /// </summary>
        private Action<object> Loaded() {
            return (x) => {
                // The Loaded trigger passes tbCertificateNumber, so the operator can type the
                // number straight away.
                if (x is UIElement ui) ui.Focus();
            };
        }
    }
}
