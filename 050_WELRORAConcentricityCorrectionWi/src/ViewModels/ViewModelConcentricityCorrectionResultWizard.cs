/*
 * Backs the result dialog for the calculated offset. Save asks a yes/no question on the
 * dispatcher; only on Yes does it have the imprint wizard save the offset and then closes the
 * window, again on the dispatcher. Cancel closes without saving, and the closed command hides the
 * imprint wizard's Done button.
 */
using System;
using System.Windows;
using System.Windows.Input;
using static WELRORA.UtilsManaged.Utils;
using WELRORA.Wpf.MVVM;

namespace WELRORA.ConcentricityCorrectionWizard.ViewModels
{
    public class ViewModelConcentricityCorrectionResultWizard
    {
        #region Public Properties

        public ViewModelConcentricityCorrectionWithImprintWizard _imprintWizard { get; set; }

        #endregion Public Properties

        #region Command

        public ICommand CancelCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public ICommand ClosedConcentricityCorrectionResultWizardCommand { get; private set; }
        #endregion Command

        public ViewModelConcentricityCorrectionResultWizard(ViewModelConcentricityCorrectionWithImprintWizard imprintWizard)
        {
            this._imprintWizard = imprintWizard;

            this.InitCommands();
        }

        private void InitCommands()
        {
            string parentname = "ViewModelConcentricityCorrectionResultWizard";
            this.CancelCommand = new DelegateCommand(Cancel(), parentname + ".Cancel", true);
            this.SaveCommand = new AsyncDelegateCommand(Save(), parentname + ".Save");
            this.ClosedConcentricityCorrectionResultWizardCommand = new RelayCommand(ClosedConcentricityCorrectionResultWizard, parentname + ".ClosedConcentricityCorrectionResultWizard", true);
        }

        /// <summary>
        /// Closes this window without saving the values.
        /// </summary>
        private Action<object> Cancel()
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
        /// Saves the data to the Tool and then closes the window.
        /// </summary>
        private Action<object> Save()
        {
            // Does nothing unless the parameter is a Window, which serves both as the message box
            // owner and as the window to close.
            return new Action<object>(x =>
            {
                if (x is Window w)
                {
                    // Captured by the dispatched lambda and read right after the call, so a Yes
                    // counts only if that action has finished by then.
                    bool pressedyes = false;
                    TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        if (MessageBoxImpl.MessageBoxShow(w, Resources.ViewModelConcentricityCorrectionResultWizard_Dialog, Resources.ViewModelConcentricityCorrectionResultWizard_Dialog_Title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            pressedyes = true;
                        }
                    },"ViewModelConcentricityCorrectionWithImprintWizard.Save, show message box", true);

                    if (pressedyes)
                    {
                        // The offset is saved before the window closes, so a failure while saving
                        // leaves the dialog open.
                        _imprintWizard.SaveCalculatedOffset();

                        TaskServices.PerformInvokeDispatcherAction(() =>
                        {
                            w.Close();
                        },"Save", true);
                    }
                }
            });
        }

        private void ClosedConcentricityCorrectionResultWizard()
        {
            this._imprintWizard.DoneButtonVisibility = Visibility.Collapsed;
        }
    }
}
