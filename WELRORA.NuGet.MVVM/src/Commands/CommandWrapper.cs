using System;
using System.Windows.Input;

namespace WELRORA.NuGet.MVVM.Commands
{
    /// <summary>
    /// The commands of this package run through the commands of WELRORA.Wpf.MVVM (operator log,
    /// exception handling, busy check); this base hands every ICommand call to that inner command.
    /// </summary>
    public abstract class CommandWrapper : ICommand
    {
        private readonly ICommand _command;

        protected CommandWrapper(ICommand command)
        {
            _command = command;
        }

        public event EventHandler CanExecuteChanged
        {
            add { _command.CanExecuteChanged += value; }
            remove { _command.CanExecuteChanged -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _command.CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _command.Execute(parameter);
        }

        /// <summary>
        /// The log name when the caller gives none: the name of the method the command runs.
        /// </summary>
        protected static string NameOf(Delegate execute, string callerName)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
            return callerName ?? execute.Method.Name;
        }
    }
}
