/*
 * Backs the introduction screen of the imprint wizard. Continue acts only when its parameter is a
 * Window. If Wizard is itself a Window, Continue disables this screen and asks the imprint wizard
 * view model to move to the start tool position, leaving this window open. Otherwise it shows
 * Wizard in a dialog through UtilsParentWindowTracking and closes this window. Cancel only closes
 * the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.ConcentricityCorrectionWizard.ViewModels
{
    public class ViewModelConcentricityCorrectionWithImprintInformationWizard : ViewModelBaseWithCancelation
    {
        #region Public Properties
        /// <summary>
        /// Both Wizard and _imprintWizardViewModel are set from outside after construction; the
        /// constructor leaves them null.
        /// </summary>
        public UIElement Wizard { get; set; }

        public ViewModelConcentricityCorrectionWithImprintWizard _imprintWizardViewModel { get; set; }

        private bool _isScreenEnabled = true;
        public bool IsScreenEnabled
        {
            get
            {
                return _isScreenEnabled;
            }
            set
            {
                if (_isScreenEnabled != value)
                {
                    _isScreenEnabled = value;
                    OnPropertyChanged("IsScreenEnabled");
                }
            }
        }
        #endregion Public Properties

        #region Command
        public ICommand CancelConcentricityCorrectionWithImprintInformationWizardCommand { get; private set; }

        public ICommand ContinueConcentricityCorrectionWithImprintInformationWizardCommand { get; private set; }

        #endregion Command

        public ViewModelConcentricityCorrectionWithImprintInformationWizard()
        {
            this.InitCommands();

        }

        #region Command

        public override void InitCommands()
        {
            string viewmodelname = "ViewModelConcentricityCorrectionWithImprintInformationWizard";
            ContinueConcentricityCorrectionWithImprintInformationWizardCommand = new DelegateCommand(this.ContinueConcentricityCorrectionWithImprintInformationWizard(), viewmodelname + ".ContinueConcentricityCorrectionWithImprintInformationWizard", true);
            this.CancelConcentricityCorrectionWithImprintInformationWizardCommand = new DelegateCommand(this.CancelConcentricityCorrectionWithImprintInformationWizard(), viewmodelname + ".CancelConcentricityCorrectionWithImprintInformationWizard", true);
        }

        /// <summary>
        /// Cancels the use of this screen and closes the window.
        /// </summary>
        private Action<object> CancelConcentricityCorrectionWithImprintInformationWizard()
        {
            return new Action<object>(x =>
            {
                if (x is Window wnd)
                {
                    wnd.Close();
                }
            });
        }

        /// <summary>
        /// Starts the new step of this wizard. And closes the window.
        /// </summary>
        private Action<object> ContinueConcentricityCorrectionWithImprintInformationWizard()
        {
            return new Action<object>(x =>
            {
                if (x is Window wnd)
                {
                    // This branch dereferences _imprintWizardViewModel, so that property must be
                    // set before Continue runs.
                    if (this.Wizard is Window)
                    {
                        // The screen stays disabled; nothing in this class enables it again.
                        this.IsScreenEnabled = false;
                        this._imprintWizardViewModel.GoToStartToolPosition((this.Wizard) as Window );
                    }
                    else
                    {
                        // When Wizard is null or not a Window it is wrapped with the title
                        // "Concentricity Correction", and this window closes after that call
                        // returns.
                        UtilsParentWindowTracking.WrapWindowShowDialogAroundUIElement("Concentricity Correction", this.Wizard, true);
                        wnd.Close();
                    }
                }
            });
        }
        #endregion Command
    }
}
