/*
 * Runs an asynchronous delegate as a WPF command and refuses overlapping runs. A _busy flag is set
 * before the delegate's task is awaited and cleared in finally, and CanExecute reports false while
 * the flag is set. One of two delegates is used, either a parameterless Func<Task> or one taking
 * the Execute parameter, depending on which constructor ran. Otherwise CanExecute defers to an
 * optional predicate evaluated with a parameter fixed at construction, and treats a thrown
 * exception as true.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WELRORA.Diagnostics;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Wpf.MVVM
{
    public class AsyncRelayCommandBusyCheck : ICommand
    {
        /// <summary>
        /// True from the start of Execute until the awaited task completes or faults; it is a plain
        /// field with no locking.
        /// </summary>
        private bool _busy;
        private readonly Func<Task> _execute;
        private readonly Func<object, Task> _executeWithParam;
        private readonly Func<object, bool> _canExecute;
        private readonly object _canExecuteParameter;
        private readonly string _callername;

        public AsyncRelayCommandBusyCheck(Func<Task> execute, Func<object, bool> canExecute, object canExecuteparameter, string callername)
        {
            _execute = execute;
            _canExecute = canExecute;
            _canExecuteParameter = canExecuteparameter;
            _callername = callername;
        }

        public AsyncRelayCommandBusyCheck(Func<Task> execute, string callername)
            : this(execute, null, null, callername)
        {
        }

        /// <summary>
        /// This overload sets no predicate, so CanExecute depends only on _busy.
        /// </summary>
        public AsyncRelayCommandBusyCheck(Func<object, Task> execute, string callername)
        {
            _callername = callername;
            _executeWithParam = execute;
        }

        #region ICommand Members
        public async void Execute(object parameter)
        {
            // A second call while busy returns at once without running anything; for example, a
            // double click starts one task, not two.
            if (!_busy)
            {
                _busy = true;

                try
                {
                    if (_execute != null)
                    {
                        // If the task faults, finally still clears _busy and the exception then
                        // leaves this async void method.
                        await _execute().ConfigureAwait(false);
                    }
                    else if (_executeWithParam != null)
                    {
                        await _executeWithParam(parameter).ConfigureAwait(false);
                    }
                }
                finally
                {
                    // Clearing the flag raises no event, so the command reads as available again
                    // only at the next RequerySuggested re-query.
                    _busy = false;
                }
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            if (_busy)
            {
                return false;
            }

            if (_canExecute == null)
                return true;

            bool retval = true;
            try
            {
                retval = _canExecute(_canExecuteParameter);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }

            return retval;
        }
        #endregion
    }
}
