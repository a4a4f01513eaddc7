/*
 * Holds one process-wide set of values that WPF views can bind to: unit labels read from the unit
 * presets, a zoom flag and a grid column width. The single instance is reached through Instance,
 * and the two settable properties raise PropertyChanged with their caller's name so that bindings
 * refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using WELRORA.UtilsManaged;

namespace AutomationModel.ViewModels
{
    public sealed class AutomationSingletonProperties : INotifyPropertyChanged
    {
        /// <summary>
        /// Built eagerly when the type initializes, and the private constructor keeps it the only
        /// instance.
        /// </summary>
        private static readonly AutomationSingletonProperties instance = new AutomationSingletonProperties();

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        private bool _zoomedImage;

        /// <summary>
        /// These getter-only unit strings are captured once, when the instance is built, so later
        /// preset changes do not show here.
        /// </summary>
        public string LengthUnit { get; } = UnitLengthPreset.Unit;

        public string LengthUnitInBrackets { get; } = UnitLengthPreset.UnitInBrackets;

        public string ForceUnit { get; } = UnitForcePreset.Unit;
        
        public string ForceUnitInBrackets { get; } = UnitForcePreset.UnitInBrackets;

        public string AngleUnit { get; } = UnitAnglePreset.Unit;
      
        public string AngleUnitInBrackets { get; } = UnitAnglePreset.UnitInBrackets;

        public string TimeUnit { get; } = UnitTimePreset.Unit;

        public string TimeUnitInBrackets { get; } = UnitTimePreset.UnitInBrackets;

        /// <summary>
        /// Starts as 1*, which takes all the remaining space in its grid.
        /// </summary>
        private GridLength _dataGridAreaWidthFiducialLocator = new GridLength(1, GridUnitType.Star);

        public bool ZoomedImage
        {
            get
            {
                return _zoomedImage;
            }
            set
            {
                // PropertyChanged is raised only when the flag really changes.
                if (_zoomedImage != value)
                {
                    _zoomedImage = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// is used by automationModel -> TeachSetFiducial modus.
        /// User can change DataGridAreaWidth anytime.
        /// </summary>
        public GridLength DataGridAreaWidthFiducialLocator
        {
            get
            {
                return _dataGridAreaWidthFiducialLocator;
            }
            set
            {
                // Unlike ZoomedImage, this setter raises PropertyChanged even when the same width
                // is assigned again.
                _dataGridAreaWidthFiducialLocator = value;
                OnPropertyChanged();
            }
        }

        #endregion Properties

        #region Constructor/Destructor
        private AutomationSingletonProperties()
        {
        }
        #endregion

        #region Events

        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        #region PublicMethods
        public static AutomationSingletonProperties Instance => instance;

        #endregion
    }
}
