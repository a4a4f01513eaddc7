/*
 * View model for a dialog that asks for an element name, with OK enabled only while the entered
 * name has visible text.
 */
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    public class ViewModelCreateElement : SimpleINotifyPropertyChangedImplementation
    {
        private string _SelectedName;

        public string SelectedName
        {
            get { return _SelectedName; }
            set
            {
                _SelectedName = value;
                OnPropertyChanged("SelectedName");
                // OkEnabled is computed from SelectedName and has no setter, so its change notice
                // has to be raised here or bound buttons would not update.
                OnPropertyChanged("OkEnabled");
            }
        }

        public bool OkEnabled
        {
            get { return !string.IsNullOrWhiteSpace(SelectedName); }
        }

        private string _elementName;

        public string ElementName
        {
            get { return _elementName; }
            set
            {
                _elementName = value;
                OnPropertyChanged("ElementName");
            }
        }

        public ViewModelCreateElement(string defaultName, string elementName)
        {
            this.SelectedName = defaultName;
            // For an elementName of "lead" the label becomes "edit lead name".
            this.ElementName = string.Format("edit {0} name", elementName);
        }
    }
}
