/*
 * Bindable pair of a display name and a StacklightState. Each setter stores the value and raises
 * PropertyChanged for its own property only when the new value differs, so bound views refresh
 * without redundant notifications.
 */
using MvvmFoundation.Wpf;
using StacklightState;

namespace WELRORA.SemiE10SystemStateManager
{
    public class NamedStacklightState : ObservableObject
    {
        #region private members

        private string _name;
        private StacklightState.StacklightState _stacklightState;

        #endregion

        public NamedStacklightState()
        {

        }

        #region public properties
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if(_name != value)
                {
                    _name = value;
                    // nameof keeps the notified name in step with the property name if either is
                    // renamed.
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        public StacklightState.StacklightState StacklightState
        {
            get
            {
                return _stacklightState;
            }
            set
            {
                if (_stacklightState != value)
                {
                    _stacklightState = value;
                    // Notifies only that this reference was replaced; changes made inside the
                    // StacklightState object are not reported from here.
                    RaisePropertyChanged(nameof(StacklightState));
                }
            }
        }
        #endregion
    }
}
