namespace WELRORA.TableMapSetupWizard.ViewModels
{
    using System.Windows.Input;
    using Models;
    using Wpf.MVVM;

    /// <summary>
    /// View model which holds the data to print to the report
    /// </summary>
    public class ViewModelReportPrintData : ViewModelBase
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets table map print data
        /// </summary>
        public PrintTableMapReportModel TableMapPrintData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the report printing was confirmed
        /// </summary>
        public bool Confirmed { get; set; }

        /// <summary>
        /// Gets command for confirming to print the report
        /// </summary>
        public ICommand ConfirmCommand { get; private set; }

        /// <summary>
        /// Gets command for cancelling to print the report
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelReportPrintData" /> class
        /// </summary>
        public ViewModelReportPrintData()
        {
            // Commands are created here so they are non-null before any view binding reads them.
            this.InitCommands();
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Sets commands for button handling
        /// </summary>
        public override void InitCommands()
        {
            string viewModelName = nameof(ViewModelReportPrintData);

            // Create delegate commands
            this.ConfirmCommand = new DelegateCommand(this.Confirm(), viewModelName + ".Confirm", true);
            this.CancelCommand = new DelegateCommand(this.Cancel(), viewModelName + ".Confirm", true);
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Returns the 'Confirm' action delegate
        /// </summary>
        private System.Action<object> Confirm()
        {
            return obj =>
            {
                // The flag is set before Close so that code running after the dialog closes, such
                // as after ShowDialog returns, already sees the choice.
                this.Confirmed = true;
                // The command parameter should be the dialog window; if it is null or anything
                // else, only the flag changes and nothing closes.
                if (obj is System.Windows.Window window)
                {
                    window.Close();
                }
            };
        }

        /// <summary>
        /// Returns the 'Cancel' action delegate
        /// </summary>
        private System.Action<object> Cancel()
        {
            return obj =>
            {
                // This resets the flag to false even if an earlier Confirm had set it to true.
                this.Confirmed = false;
                if (obj is System.Windows.Window window)
                {
                    window.Close();
                }
            };
        }

        #endregion
    }
}
