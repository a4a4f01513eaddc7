using System;
using System.Windows.Input;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// Synchronous command for an action without a parameter; it runs like DelegateCommand, inside
    /// the Utils45 wrapper that gets the log name and the logging choice.
    /// </summary>
    public class RelayCommand : DelegateCommand
    {
        public RelayCommand(Action execute, string callername, bool logging = true)
            : base(x => execute(), callername, logging)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }
    }
}
