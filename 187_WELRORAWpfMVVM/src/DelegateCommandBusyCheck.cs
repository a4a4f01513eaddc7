/*
 * Adds a _busy flag to DelegateCommand: CanExecute returns false while the flag is set, and
 * Execute sets the flag around the base call. CanExecute also sets the flag around its own
 * predicate call, so a nested CanExecute during that evaluation returns false.
 */
using System;

namespace WELRORA.Wpf.MVVM
{
    public class DelegateCommandBusyCheck : DelegateCommand
    {
        private bool _busy;

        #region Constructors

        public DelegateCommandBusyCheck(Action<object> executeMethod, string callername, bool logging = true) : base(executeMethod, callername, logging)
        {
        }

        public DelegateCommandBusyCheck(Action<object> executeMethod, Func<object, bool> canExecute, object canExecuteParameter, string callername, bool logging = true) : base(executeMethod, canExecute, canExecuteParameter, callername, logging)
        {
        }

        #endregion Constructors

        public override bool CanExecute(object parameter)
        {
            if (_busy)
                return false;

            _busy = true;
            var result = base.CanExecute(parameter);
            _busy = false;

            return result;

        }

        public override void Execute(object parameter)
        {
            // Execute itself does not check the flag; it relies on WPF command sources consulting
            // CanExecute before invoking.
            _busy = true;

            base.Execute(parameter);

            _busy = false;
        }
    }
}
