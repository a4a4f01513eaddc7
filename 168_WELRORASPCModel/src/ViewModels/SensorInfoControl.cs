using System.Windows;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// This class is created by the DLL object and will be displayed 
    /// in separate tabs depending on the requirements of the application.
    /// </summary>
    public class SensorInfoControl : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Unique XAML view for the sensor data.
        /// </summary>
        public UIElement SensorInfo { get; set; }

        /// <summary>
        /// Unique XAML view for the tool data.
        /// </summary>
        public UIElement ToolInfo { get; set; }

        /// <summary>
        /// Serial number of the sensor.
        /// </summary>
        public string SerialNr { get; set; }

        /// <summary>
        /// Defaults to true so a sensor counts as usable until SPCModel marks it incompatible with
        /// the chosen method.
        /// </summary>
        private bool _enabledForMethod = true;
        /// <summary>
        /// This property is needed to be able to indicate incompatibility with method, while controlled by SPCModel.
        /// </summary>
        public bool EnabledForMethod
        {
            get { return _enabledForMethod; }
            set
            {
                if (_enabledForMethod != value)
                {
                    _enabledForMethod = value;
                    OnPropertyChanged(nameof(EnabledForMethod));
                }
            }
        }
    }
}
