/*
 * Wraps a parameterless action as a WPF command that logs each invocation and hands the action to
 * TaskServices.RunTask. The name passed along combines the calling function's result with the
 * constructor-supplied name. The Execute parameter is ignored. CanExecute uses the parameter
 * captured at construction and treats a throwing predicate as enabled after passing the exception
 * to Utils.HandleException.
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
    public class AsyncRelayCommand : ICommand
    {
        private readonly string _callername;
        private readonly Action _execute;
        private readonly Func<object, bool> _canExecute;
        private readonly object _canExecuteParameter;

        public AsyncRelayCommand(Action execute, Func<object, bool> canExecute, object canExecuteparameter, string callername)
        {
            _execute = execute;
            _canExecute = canExecute;
            _canExecuteParameter = canExecuteparameter;
            _callername = callername;
        }

        public AsyncRelayCommand(Action execute, string callername)
            : this(execute, null, null, callername)
        {
        }

        public async void Execute(object parameter)
        {
            var callername = Utils45.GetNameOfCallingFunction() + "." + _callername;
            Utils45.OperatorLogSend(this, callername);
            // With ConfigureAwait(false) nothing after this await would resume on the UI thread;
            // the method ends here.
            await TaskServices.RunTask(callername, _execute).ConfigureAwait(false);
        }
       
        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
                return true;

            // This starts at true so that, if the predicate throws, the command stays enabled.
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
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
