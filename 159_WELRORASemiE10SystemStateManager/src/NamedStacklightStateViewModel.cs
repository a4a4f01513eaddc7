/*
 * Wraps a NamedStacklightState for display and offers one command that opens its stacklight state
 * in an editor dialog. When clicked, the command logs the action and builds a
 * UserControlStacklightState bound to a new StacklightStateViewModel over the current state. It
 * then shows that control in a window titled with the entry's name through the injected dialog
 * service. Any exception is passed to the shared handler and does not leave the command.
 */
using MvvmFoundation.Wpf;
using System;
using System.Windows;
using System.Windows.Input;
using StacklightState;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SemiE10SystemStateManager
{
    public class NamedStacklightStateViewModel : ObservableObject
    {
        #region public properties

        public NamedStacklightState NamedStacklightState { get; set; }
        #endregion

        #region commands
        public ICommand StacklightStateEditCommand
        {
            get;
            private set;
        }
        #endregion

        #region private members
        private readonly IDialogService dialogService;
        #endregion

        public NamedStacklightStateViewModel(NamedStacklightState namedStacklightState, IDialogService dialogService)
        {
            this.NamedStacklightState = namedStacklightState;
            this.dialogService = dialogService;

            // The predicate always returns true, so the command is always enabled.
            StacklightStateEditCommand = new RelayCommand(StacklightStateEditCommand_Click, () => { return true; });
        }

        #region command handler

        private void StacklightStateEditCommand_Click()
        {
            Utils45.OperatorLogSend(this, "StacklightStateEditCommand_Click");

            try
            {
                UserControlStacklightState uc = new StacklightState.UserControlStacklightState();

                // A new view model is built on every click from whatever state the entry holds at
                // that moment.
                uc.DataContext = new StacklightState.StacklightStateViewModel(NamedStacklightState.StacklightState);

                dialogService.GetSimpleWindowClose(NamedStacklightState.Name, uc);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        #endregion
    }
}
