/*
 * Holds one air valve's state: whether it is enabled, whether it counts as a vacuum valve, and
 * which digital output drives it. Each setter raises a property-changed notification only when the
 * value actually changes, so bound views refresh just on real changes.
 */
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.VacuumOnDigitalIO
{
    public class AirValveItem : SimpleINotifyPropertyChangedImplementation
    {
        public bool Enabled 
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }
        bool _enabled;

        public bool IsVacuum 
        {
            get { return _isVacuum; }
            set 
            {
                if (_isVacuum != value)
                {
                    _isVacuum = value;
                    OnPropertyChanged("IsVacuum");
                }
            }
        }
        bool _isVacuum;

        public IDigitalOutput DigitalOutput 
        {
            get { return _digitalOutput; }
            set
            {
                if (_digitalOutput != value)
                {
                    _digitalOutput = value;
                    OnPropertyChanged("DigitalOutput");
                }
            }
        }
        /// <summary>
        /// Stays null until an output is assigned; Apply and Toggle refuse to switch an item whose
        /// output is null.
        /// </summary>
        IDigitalOutput _digitalOutput;
    }
}
