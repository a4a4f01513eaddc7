using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// One entry of a filter selection dialog: Enabled is the check box (the entry is not filtered out).
    /// </summary>
    public class BaseSelection : SimpleINotifyPropertyChangedImplementation
    {
        private bool _enabled;
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    OnPropertyChanged(nameof(Enabled));
                }
            }
        }
    }
}
