using System;

namespace WELRORA.NuGet.MVVM.Commands
{
    /// <summary>
    /// Command for an action without a parameter. With isBusyCheckCommand it cannot be executed
    /// again while it runs.
    /// </summary>
    public class RelayCommand : CommandWrapper
    {
        public RelayCommand(Action execute, string callerName = null, bool isBusyCheckCommand = false)
            : base(isBusyCheckCommand
                ? new WELRORA.Wpf.MVVM.RelayCommandBusyCheck(execute, NameOf(execute, callerName))
                : (System.Windows.Input.ICommand)new WELRORA.Wpf.MVVM.RelayCommand(execute, NameOf(execute, callerName)))
        {
        }
    }

    /// <summary>
    /// Command whose action takes the command parameter as a T.
    /// </summary>
    public class RelayCommand<T> : CommandWrapper
    {
        public RelayCommand(Action<T> execute, string callerName = null)
            : base(new WELRORA.Wpf.MVVM.DelegateCommand(x => execute((T)x), NameOf(execute, callerName)))
        {
        }
    }
}
