using System;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// DelegateCommandBusyCheck for an action without a parameter: CanExecute is false while it
    /// runs.
    /// </summary>
    public class RelayCommandBusyCheck : DelegateCommandBusyCheck
    {
        public RelayCommandBusyCheck(Action execute, string callername, bool logging = true)
            : base(x => execute(), callername, logging)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }
    }
}
