/*
 * Implements a WPF command whose action runs on a thread-pool thread through Task.Run, so Execute
 * returns to its caller at the first await. The optional predicate is always evaluated with the
 * parameter fixed at construction, not the one WPF passes in. Re-query notifications come from
 * CommandManager.RequerySuggested. Exceptions thrown by the action are caught inside the task and
 * handed to Utils.HandleException, and the end-of-task log call runs in finally, so it follows
 * both success and failure.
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
    public class AsyncDelegateCommand : ICommand
    {
        private readonly string _callername;
        private readonly Func<object, bool> _canExecuteMethod;
        private readonly object _canExecuteParameter;
        private readonly Action<object> _executeMethod;

        public AsyncDelegateCommand(Action<object> executeMethod, string callername)
            : this(executeMethod, null, null, callername)
        {
        }

        public AsyncDelegateCommand(Action<object> executeMethod, Func<object, bool> canExecuteMethod, object canExecuteParameter, string callername)
        {
            _callername = callername;
            // Only the execute delegate is required; a null predicate makes CanExecute report true
            // on every call.
            _executeMethod = executeMethod ?? throw new ArgumentNullException("executeMethod");
            _canExecuteMethod = canExecuteMethod;
            _canExecuteParameter = canExecuteParameter;
        }

        public bool CanExecute(object parameter)
        {
            // Check for null — in this case simply return true.
            if (_canExecuteMethod == null)
                return true;
            // If non-null then return value of the canExecuteMethod.
            return _canExecuteMethod(_canExecuteParameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// async void: callers cannot await this or observe when the background work completes.
        /// </summary>
        public async void Execute(object parameter)
        {
            // The combined name joins the result of GetNameOfCallingFunction with the name given
            // at construction, and is reused for every log call of this run.
            var callername = Utils45.GetNameOfCallingFunction() + "." + _callername;
            Utils45.OperatorLogSend(this, callername);

            await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(callername);
                    try
                    {
                        // This runs on a pool thread, so the action must not touch UI elements
                        // directly.
                        _executeMethod(parameter);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                    finally
                    {
                        Utils45.LogEndBackgroundTask(callername);
                    }
                })
                .ConfigureAwait(false);
        }
    }
}
