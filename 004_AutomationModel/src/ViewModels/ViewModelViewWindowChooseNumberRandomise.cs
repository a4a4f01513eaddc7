/*
 * Holds a single number chosen in a dialog, starting at 1 and notifying on every assignment, even
 * when the value is unchanged.
 */
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{

    public class ViewModelViewWindowChooseNumberRandomise:SimpleINotifyPropertyChangedImplementation
    {
        private int _number = 1;
        public ViewModelViewWindowChooseNumberRandomise()
        {

        }

        public int Number
        {
            get { return _number; }
            set
            {
                _number = value;
                OnPropertyChanged("Number");
            }
        }
    }
}
