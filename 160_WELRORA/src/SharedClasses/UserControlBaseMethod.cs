using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Base of the method editors (the user controls the methods return from
    /// GetUserControlMethod): a user control that raises PropertyChanged and knows the rights of
    /// the user who edits the method.
    /// </summary>
    public class UserControlBaseMethod : UserControlNotifyPropertyChanged
    {
        private IUserRightsEvaluator _userRightsEvaluator;

        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return _userRightsEvaluator; }
            set
            {
                if (_userRightsEvaluator != value)
                {
                    _userRightsEvaluator = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
