/*
 * Provides the dialog content for shear sensor calibration. It combines a touchdown sensor control
 * and a shear height clamp control that share one measurement unit, sensor controller and
 * touchdown-detecting Z mover. The unit is the DataContext for bindings, and the two done flags
 * raise change notifications when their private setters change them.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigmaMeasurementUnits
{
	//=========================================================================
	/// <summary>
	/// Base UserControl for the BaseAssemblySetup stuff often used
	/// </summary>
	public partial class UserControlCalibrateShearSensorTouchdown : UserControlNotifyPropertyChanged
    {
        private readonly MU mu;
        private readonly ISensorController sensorController;
        private readonly IMoveZWithTDDetection moveZWithTDDetection;

        #region Construction

        /// <summary>
        /// With this constructor the fields stay null and both placeholders stay empty.
        /// </summary>
        public UserControlCalibrateShearSensorTouchdown()
		{
			InitializeComponent();
		}

		//---------------------------------------------------------------------
		public UserControlCalibrateShearSensorTouchdown(MU mu, ISensorController sensorController):this()
        {
            this.mu = mu;
            this.sensorController = sensorController;
            // The as-cast gives null when the controller does not support Z moves with touchdown
            // detection, and that null is passed to both child controls.
            this.moveZWithTDDetection = sensorController as IMoveZWithTDDetection;
            this.DataContext = mu;

            // Both child controls get the same three references, so they act on the same unit and
            // controller.
            this.placeHolderTouchdownSensor.Content = new UserControlTouchdownSensor(mu, sensorController, moveZWithTDDetection);

            this.placeHolderShearHeightClamp.Content = new UserControlShearHeightClamp(mu, sensorController, moveZWithTDDetection);
        }

        #endregion

        #region Properties

        public bool TouchDownTaskDone {
          get { return _touchDownTaskDone;}
          private set {
            if (_touchDownTaskDone != value) {
              _touchDownTaskDone = value;
              OnPropertyChanged("TouchDownTaskDone");
            }
          }
        }

        public bool ShearHeightClampTasksDone
        {
            get { return _shearHeightClampTasksDone; }
            private set {
            if (_shearHeightClampTasksDone != value) {
              _shearHeightClampTasksDone = value;
              OnPropertyChanged("ShearHeightClampTasksDone");
            }
          }
        }

        #endregion Properties

        #region Private Implementation
        //-----------------------------------------------------------------------
        private bool _touchDownTaskDone;
        private bool _shearHeightClampTasksDone;
        #endregion
	}
}
