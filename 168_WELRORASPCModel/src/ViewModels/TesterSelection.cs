/*
 * Pairs a tester settings object with a Current flag, so a tester can be shown and marked as the
 * current one in a selection list.
 */
using WELRORA.SharedClasses;

namespace WELRORA.SPCModel.ViewModels
{
    public class TesterSelection : BaseSelection
    {
        public ISPCTesterSettings TesterSetting { get; set; }

        private bool _current;
        public bool Current
        {
            get { return _current; }
            set
            {
                // Equal values are skipped, so bound views are only notified on a real change.
                if (_current != value) 
                { 
                    _current = value;
                    OnPropertyChanged(nameof(Current));
                }
            }
        }
    }
}
