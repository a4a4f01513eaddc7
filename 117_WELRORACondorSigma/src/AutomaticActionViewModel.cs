/*
 * Wraps an automatic action for binding and exposes a command that runs it at once. Any exception
 * from Execute goes to Utils.HandleException instead of reaching the UI. The generic base holds
 * any AutomaticActionBase type, and AutomaticActionViewModel fixes it to AutomaticAction.
 */
using System;
using System.Threading;

using MvvmFoundation.Wpf;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Base class for <see cref="AutomaticActionBase"/>-ViewModels
    /// </summary>
    /// <typeparam name="T"><see cref="AutomaticActionBase"/>-descendant</typeparam>
    public class AutomaticActionBaseViewModel<T> : ObservableObject where T : AutomaticActionBase
    {
        public T AutomaticAction { get; private set; }

        public System.Windows.Input.ICommand CleanNowCommand { get; private set; }

        public AutomaticActionBaseViewModel(in T automaticAction)
        {
            AutomaticAction = automaticAction;

            // The command's can-execute check allows it only while cancellationTokenSource is
            // null.
            CleanNowCommand = new RelayCommand(CleanNowCommand_Click, () => cancellationTokenSource == null);
        }

        private void CleanNowCommand_Click()
        {
            Utils45.OperatorLogSend(this);

            try
            {
                AutomaticAction.Execute();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private CancellationTokenSource cancellationTokenSource;

    }

    public class AutomaticActionViewModel : AutomaticActionBaseViewModel<AutomaticAction>
    {
        public AutomaticActionViewModel(in AutomaticAction automaticAction) : base(in automaticAction) { }

    }
}
