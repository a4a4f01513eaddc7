using System;

namespace WELRORA.NuGet.MVVM.Commands
{
    /// <summary>
    /// Command whose action takes the command parameter (for example the selected item). With
    /// isBusyCheckCommand it cannot be executed again while it runs.
    /// </summary>
    public class DelegateCommand : CommandWrapper
    {
        public DelegateCommand(Action<object> execute, string callerName = null, bool isBusyCheckCommand = false)
            : base(isBusyCheckCommand
                ? new WELRORA.Wpf.MVVM.DelegateCommandBusyCheck(execute, NameOf(execute, callerName))
                : new WELRORA.Wpf.MVVM.DelegateCommand(execute, NameOf(execute, callerName)))
        {
        }
    }
}
