/*
 * Manual-control panel for one linear axis. It loads the target position, speed and distance for
 * the axis's X, Y or Z slot from the settings, sets itself as DataContext, and writes changed
 * values back when the control unloads or the application exits. Buttons send clear-position and
 * homing commands, or start absolute or relative moves when the motherboard implements IMoveApi.
 * Homing and moves run inside WrapAroundJoyStick. For an axis other than X, Y or Z the targets
 * stay at 0 and nothing is stored.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlManualControlBaseAxisLinear.xaml
    /// </summary>
    internal partial class UserControlManualControlBaseAxisLinear : UserControlNotifyPropertyChanged
    {
        /// <summary>
        /// Plain auto-properties with no change notification; the constructor seeds them from the
        /// settings and StoreConfig copies them back.
        /// </summary>
        public double TargetPosition { get; set; }
        public double TargetSpeed { get; set; }
        public double TargetDistance { get; set; }

        public BaseAxisLinear Axis { get; private set; }

        private Motherboard _motherBoard;
        public Motherboard MotherBoard
        {
            get { return _motherBoard; }
            private set
            {
                if (_motherBoard != value)
                {
                    _motherBoard = value;
                    OnPropertyChanged("MotherBoard");
                }
            }
        }

        /// <summary>
        /// Records whether PrepareStages has been run for homing, so prepareAxesForHoming sends the
        /// command only when the state actually switches.
        /// </summary>
        private bool axesPreparedForHoming { get; set; }

        internal UserControlManualControlBaseAxisLinear()
        {
            this.InitializeComponent();
        }

        internal UserControlManualControlBaseAxisLinear(BaseAxisLinear axis, Motherboard motherBoard)
            : this()
        {
            Axis = axis;
            MotherBoard = motherBoard;
            DataContext = this;
            // Each axis has its own trio of settings; the default branch leaves the three targets
            // at 0.
            Settings settings = Settings.Default;

            switch (axis.AxisId)
            {
                case WELRORA.TesterInterface.MotionAxes.X:
                    TargetPosition = settings.targetPositionX;
                    TargetSpeed = settings.targetVelocityX;
                    TargetDistance = settings.targetDistanceX;
                    break;
                case WELRORA.TesterInterface.MotionAxes.Y:
                    TargetPosition = settings.targetPositionY;
                    TargetSpeed = settings.targetVelocityY;
                    TargetDistance = settings.targetDistanceY;
                    break;
                case WELRORA.TesterInterface.MotionAxes.Z:
                    TargetPosition = settings.targetPositionZ;
                    TargetSpeed = settings.targetVelocityZ;
                    TargetDistance = settings.targetDistanceZ;
                    break;
                default:
                    break;
            }

            // The Exit hook is added on Loaded and removed on Unloaded. This way the values are
            // stored even if the application exits while the panel is still shown.
            this.Loaded += (s, e) => { System.Windows.Application.Current.Exit += new System.Windows.ExitEventHandler(Current_Exit); };
            this.Unloaded += (s, e) =>
            {
                Utils45.LogStartBackgroundTask(this, "Unloaded");

                try
                {
                    // Application.Current is checked before unsubscribing; StoreConfig runs
                    // whether or not the unsubscribe happened.
                    if (System.Windows.Application.Current != null)
                    {
                        System.Windows.Application.Current.Exit -= new System.Windows.ExitEventHandler(Current_Exit);
                    }
                    StoreConfig();

                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception, false);
                }
            };
        }

        private void Current_Exit(object sender, System.Windows.ExitEventArgs e)
        {
            Utils45.LogStartBackgroundTask(this);
            try
            {
                StoreConfig();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        /// <summary>
        /// Each setting is written only when it differs from the property, so unchanged settings
        /// are left untouched; no Save call is made here.
        /// </summary>
        private void StoreConfig()
        {
            Settings settings = Settings.Default;
            switch (Axis.AxisId)
            {
                case WELRORA.TesterInterface.MotionAxes.X:
                    if (settings.targetPositionX != TargetPosition)
                    {
                        settings.targetPositionX = TargetPosition;
                    }
                    if (settings.targetVelocityX != TargetSpeed)
                    {
                        settings.targetVelocityX = TargetSpeed;
                    }
                    if (settings.targetDistanceX != TargetDistance)
                    {
                        settings.targetDistanceX = TargetDistance;
                    }
                    break;
                case WELRORA.TesterInterface.MotionAxes.Y:
                    if (settings.targetPositionY != TargetPosition)
                    {
                        settings.targetPositionY = TargetPosition;
                    }
                    if (settings.targetVelocityY != TargetSpeed)
                    {
                        settings.targetVelocityY = TargetSpeed;
                    }
                    if (settings.targetDistanceY != TargetDistance)
                    {
                        settings.targetDistanceY = TargetDistance;
                    }
                    break;
                case WELRORA.TesterInterface.MotionAxes.Z:
                    if (settings.targetPositionZ != TargetPosition)
                    {
                        settings.targetPositionZ = TargetPosition;
                    }
                    if (settings.targetVelocityZ != TargetSpeed)
                    {
                        settings.targetVelocityZ = TargetSpeed;
                    }
                    if (settings.targetDistanceZ != TargetDistance)
                    {
                        settings.targetDistanceZ = TargetDistance;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Toggle with a guard. True runs PrepareStages(0, null, true) only if stages are not yet
        /// prepared. False runs PrepareStages(0, null, false) only if they are. Repeated calls with
        /// the same argument therefore send nothing.
        /// </summary>
        private void prepareAxesForHoming(bool homingOn)
        {
            if (homingOn)
            {
                if (!axesPreparedForHoming)
                {
                    // Robustness: Make sure no motion profiles are active before homing
                    MotherBoard.PrepareStages(0, null, true);
                    axesPreparedForHoming = true;
                }
            }
            else
            {
                if (axesPreparedForHoming)
                {
                    // Enable joystick just in case it got disabled prior to homing
                    MotherBoard.PrepareStages(0, null, false);
                    axesPreparedForHoming = false;
                }
            }
        }

        /// <summary>
        /// Failures are handed to Utils.HandleException and not rethrown, so a failed command does
        /// not escape the click handler.
        /// </summary>
        private void btnClearPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                MotherBoard.SendCommandMotionClearPosition(Axis.AxisId);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        private void btnStartHoming_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Order matters: stages are prepared first, then the work area is set to the
                // axis's unhomed limits, and only then is homing started, so those limits are in
                // force when homing begins.
                MotherBoard.WrapAroundJoyStick(() =>
                {
                    prepareAxesForHoming(true);
                    MotherBoard.SendCommandMotionSetPropertiesLinearWorkArea(Axis.AxisId, Axis.WorkAreaMinUnhomed, Axis.WorkAreaMaxUnhomed);
                    MotherBoard.SendCommandMotionStartHoming(Axis.AxisId);
                });
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        /// <summary>
        /// The move runs through TaskServices.RunTask under the name returned by
        /// GetNameOfCallingFunction and is awaited. A motherboard that does not implement IMoveApi
        /// makes the button do nothing. The axis id is mapped to a linear axis with
        /// MotionAxis2LinearAxes.
        /// </summary>
        private async void btnSetPositionAbs_Click(object sender, RoutedEventArgs e)
        {
            if (MotherBoard is IMoveApi)
            {
                await TaskServices.RunTask(Utils45.GetNameOfCallingFunction(), () =>
                {
                    MotherBoard.WrapAroundJoyStick(() => (MotherBoard as IMoveApi).LinearAxisMoveAbsolute(CoreCondorSigma.MotionAxis2LinearAxes(Axis.AxisId), TargetPosition, TargetSpeed)
                    );
                });
            }
        }

        /// <summary>
        /// Mirrors the absolute move but passes TargetDistance to LinearAxisMoveRelative in place
        /// of TargetPosition.
        /// </summary>
        private async void btnSetPositionRel_Click(object sender, RoutedEventArgs e)
        {
            if (MotherBoard is IMoveApi)
            {
                await TaskServices.RunTask(Utils45.GetNameOfCallingFunction(), () =>
                {
                    MotherBoard.WrapAroundJoyStick(() => (MotherBoard as IMoveApi).LinearAxisMoveRelative(CoreCondorSigma.MotionAxis2LinearAxes(Axis.AxisId), TargetDistance, TargetSpeed)
                    );
                });
            }
        }
    }
}
