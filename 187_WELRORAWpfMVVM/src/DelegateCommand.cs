/*
 * Synchronous WPF command that runs its action on the caller's thread through a wrapper built by
 * Utils45.TryCatchFinallyActionWrapperWithParameter. It passes that wrapper a logging flag and a
 * name combining the calling function's result with the constructor-supplied name. CanExecute
 * evaluates an optional predicate with the parameter fixed at construction and ignores the one WPF
 * passes. Both ICommand members are virtual, and DelegateCommandBusyCheck overrides them.
 */
using System;
using System.Windows.Input;

namespace WELRORA.Wpf.MVVM
{
    public class DelegateCommand : ICommand
    {
        private readonly string _callername;
        private readonly Func<object, bool> _canExecuteMethod;
        private readonly object _canExecuteParamater;
        private readonly Action<object> _executeMethod;
        private readonly bool _logging;
        /// <summary>
        /// Static switch shared by every instance. It is read from configuration under the name
        /// AOPLogLevel and falls back to the default given as the third argument.
        /// </summary>
        private readonly static System.Diagnostics.TraceSwitch tsAOPLogLevel = new System.Diagnostics.TraceSwitch("AOPLogLevel", "", "4");

        #region Constructors
        public DelegateCommand(Action<object> executeMethod, string callername, bool logging = true)
            : this(executeMethod, null, null, callername, logging)
        {
        }

        public DelegateCommand(Action<object> executeMethod, Func<object, bool> canExecute, object canExecuteParameter, string callername, bool logging = true)
        {
            _callername = callername;
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecute;
            _canExecuteParamater = canExecuteParameter;
            _logging = logging;
            // Logging requested by the caller is kept only when the switch reports verbose;
            // otherwise it is forced off, so the switch can disable logging but never enable it
            // when the caller passed false.
            if (!tsAOPLogLevel.TraceVerbose)
            {
                _logging = false;
            }
        }
        #endregion Constructors

        #region ICommand Members

        public virtual bool CanExecute(object parameter)
        {
            // Check for null — in this case simply return true.
            if (_canExecuteMethod == null)
                return true;
            // If non-null then return value of the canExecuteMethod.
            var result = _canExecuteMethod(_canExecuteParamater);
            return result;
        }

        public event EventHandler CanExecuteChanged
        {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        public virtual void Execute(object parameter)
        {
            var callername = WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction() + "." + _callername;
            // The wrapper is rebuilt on each call around the current parameter, cast back to
            // Action<object>, and then invoked with the same parameter.
            var tweDelegate = (Action<object>)WELRORA.UtilsManaged45.Utils45.TryCatchFinallyActionWrapperWithParameter(_executeMethod, parameter, _logging, callername);
            tweDelegate.Invoke(parameter);
        }

        #endregion ICommand Members
    }
}
