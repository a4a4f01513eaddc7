/*
 * Wraps a delegate as a WPF command: whether it can run is fixed when it is built, and the command
 * parameter is passed straight to the delegate.
 */
using System;
using System.Windows.Input;

namespace WELRORA.SemiE10SystemStateManager
{
    class CommandHandler : ICommand
    {
        readonly Action<object> _action;

        readonly bool _canExecute;

        public CommandHandler(Action<object> action, bool canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // The parameter is ignored, so the answer is the same for every call after
            // construction.
            return _canExecute;
        }

        public void Execute(object parameter)
        {
            _action(parameter);
        }
    }
}
