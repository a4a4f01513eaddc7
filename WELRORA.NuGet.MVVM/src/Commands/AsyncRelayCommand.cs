using System;
using System.Threading.Tasks;

namespace WELRORA.NuGet.MVVM.Commands
{
    /// <summary>
    /// Runs an action without a parameter on a background task.
    /// </summary>
    public class AsyncRelayCommand : CommandWrapper
    {
        public AsyncRelayCommand(Action execute, string callerName = null)
            : base(new WELRORA.Wpf.MVVM.AsyncRelayCommand(execute, NameOf(execute, callerName)))
        {
        }
    }

    /// <summary>
    /// Awaits a task-returning action; it cannot be executed again until the task completes, and
    /// not while canExecute (when given) returns false.
    /// </summary>
    public class AsyncTaskRelayCommand : CommandWrapper
    {
        public AsyncTaskRelayCommand(Func<Task> execute, Func<bool> canExecute = null)
            : base(new WELRORA.Wpf.MVVM.AsyncRelayCommandBusyCheck(execute,
                canExecute == null ? (Func<object, bool>)null : x => canExecute(), null, NameOf(execute, null)))
        {
        }
    }
}
