/*
 * Holds the filter choices of a test screen as six bindable properties: whether all samples are
 * included, a sample number, optional method and form numbers, a sensor serial number and a filter
 * text. Each setter stores a new value and calls the inherited OnPropertyChanged with the
 * property's name, doing neither when the value is unchanged.
 */
namespace WELRORA.SPCModel.ViewModels
{
    public class ViewModelFilterTestScreen : WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation
    {
        private bool _allSamples;
        public bool AllSamples {
            get { return _allSamples; }
            set
            {
                // Equal values skip the store and the call, so setting the same value twice
                // notifies only once. Each name literal must match its property, so a rename has
                // to update the string too.
                if (_allSamples != value)
                {
                    _allSamples = value;
                    OnPropertyChanged("AllSamples");
                }
            }
        }
        private int _selectedSampleNr;
        public int SelectedSampleNr { 
            get { return _selectedSampleNr; }
            set
            {
                if (_selectedSampleNr != value)
                {
                    _selectedSampleNr = value;
                    OnPropertyChanged("SelectedSampleNr");
                }
            }
        }
        private int? _selectedMethodNr;
        public int? SelectedMethodNr { get {
                return _selectedMethodNr;
            } set {
                // Nullable comparison: null to null counts as no change, while null to 0 counts as
                // a change and notifies.
                if (_selectedMethodNr != value)
                {
                    _selectedMethodNr = value;
                    OnPropertyChanged("SelectedMethodNr");
                }
            } }
        private int? _selectedFormNr;
        public int? SelectedFormNr { 
            get { return _selectedFormNr; }
            set
            {
                if (_selectedFormNr != value)
                {
                    _selectedFormNr = value;
                    OnPropertyChanged("SelectedFormNr");
                }
            }
        }
        private string _sensorSerialNr;
        public string SensorSerialNr { 
            get { return _sensorSerialNr; }
            set
            {
                // Strings compare by content, so assigning an equal but separate string instance
                // raises no notification.
                if (_sensorSerialNr != value)
                {
                    _sensorSerialNr = value;
                    OnPropertyChanged("SensorSerialNr");
                }
            }
        }
        private string _filterstring;
        public string FilterString { 
            get { return _filterstring; }
            set {
                if (_filterstring != value)
                {
                    _filterstring = value;
                    OnPropertyChanged("FilterString");
                }
            } }
    }
}
