/*
 * Builds the shear sensor touchdown calibration screen from two child controls, one for the
 * touchdown sensor and one for the shear height clamp. Both get the same unit, controller and the
 * controller viewed as IMoveZWithTDDetection, which is null when the controller lacks that
 * interface. The DataContext is the unit itself, so the control's own bindings resolve against MU.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.CondorSigma.Extensions;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// Interaction logic for UserControlCalibrateShearSensorTouchdown.xaml
    /// </summary>
    public partial class UserControlCalibrateShearSensorTouchdown: UserControlNotifyPropertyChanged
    {
        private readonly MU mu;
        private readonly ISensorController sensorController;
        private readonly IMoveZWithTDDetection moveZWithTDDetection;

        private bool _touchDownTaskDone = false;
        private bool _shearHeightClampTasksDone = false;

        /// <summary>
        /// Both completion flags start false and have private setters that notify only on a real
        /// change.
        /// </summary>
        public bool TouchDownTaskDone 
        {
            get { return _touchDownTaskDone; }
            private set 
            {
                if (_touchDownTaskDone != value)
                {
                    _touchDownTaskDone = value;
                    OnPropertyChanged("TouchDownTaskDone");
                }
            }
        }

        public bool ShearHeightClampTasksDone 
        {
            get { return _shearHeightClampTasksDone; }
            private set
            {
                if (_shearHeightClampTasksDone != value)
                {
                    _shearHeightClampTasksDone = value;
                    OnPropertyChanged("ShearHeightClampTasksDone");
                }
            }
        }

        public UserControlCalibrateShearSensorTouchdown()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so InitializeComponent has created the
        /// placeholders before their Content is set.
        /// </summary>
        public UserControlCalibrateShearSensorTouchdown(MU mu, ISensorController sensorController) : this ()
        {
            this.mu = mu;
            this.sensorController = sensorController;
            moveZWithTDDetection = sensorController as IMoveZWithTDDetection;
            DataContext = mu;
            
            placeHolderTouchdownSensor.Content = new UserControlTouchdownSensor(mu, sensorController, moveZWithTDDetection);
            placeHolderShearHeightClamp.Content = new UserControlShearHeightClamp(mu, sensorController, moveZWithTDDetection);
        }
    }
}
