using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using WELRORA.CondorSigma;
using WELRORA.CondorSigmaMeasurementUnits;
using WELRORA.MeasurementUnitInterface;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// Interaction logic for UserControlManuallyControlMU.xaml
    /// </summary>
    internal partial class UserControlManuallyControlMU : UserControlNotifyPropertyChanged
    {
        private readonly MU mu;
        private readonly ISensorController sensorController;
        private readonly IMoveZWithTDDetection moveZWithTDDetection;
        private readonly IMachineParametersResourceDir machineParametersResourceDir;

        /// <summary>
        /// Used to update the Sensor States placeholder only
        /// </summary>
        private Timer updateTimer = null;

        /// <summary>
        /// Prevents overruns
        /// </summary>
        private static bool updateInProgress = false;

        private ISimplePositionApi positionInfo = null;

        private IRotationalMoveApi rotationalMoveApi = null;

        public CancellationTokenSource CancellationTokenSourceAnyAction
        {
            get 
            { 
                return _cancellationTokenSourceAnyAction;
            }
            set
            {
                if (_cancellationTokenSourceAnyAction != value)
                {
                    _cancellationTokenSourceAnyAction = value;
                    OnPropertyChanged("CancellationTokenSourceAnyAction");
                }
            }
        }
        private CancellationTokenSource _cancellationTokenSourceAnyAction = null;

        /// <remarks>Only used for development</remarks>
        public int DurationTestCounter
        {
            get
            {
                return _durationTestCounter;
            }
            set
            {
                if (_durationTestCounter != value)
                {
                    _durationTestCounter = value;
                    OnPropertyChanged("DurationTestCounter");
                }
            }
        }
        private int _durationTestCounter = 0;

        public bool IsDebug
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        public IUserRightsEvaluator UserRightsEvaluator
        {
            get
            {
                return _userRightsEvaluator;
            }
            private set
            {
                if (_userRightsEvaluator != value)
                {
                    _userRightsEvaluator = value;
                    OnPropertyChanged("UserRightsEvaluator");
                }
            }
        }
        private IUserRightsEvaluator _userRightsEvaluator = null;

        public bool ContinuouslyUpdateSensorOutputs
        {
            get
            {
                return _continuouslyUpdateSensorOutputs;
            }
            set
            {
                if (_continuouslyUpdateSensorOutputs != value)
                {
                    _continuouslyUpdateSensorOutputs = value;
                    OnPropertyChanged("ContinuouslyUpdateSensorOutputs");
                }
            }
        }
        private bool _continuouslyUpdateSensorOutputs = false;

        /// <remarks>Only for test execution</remarks>
        public bool SelectSensorWithoutRotation
        {
            get
            {
                return _selectSensorWithoutRotation;
            }
            set
            {
                if (_selectSensorWithoutRotation != value)
                {
                    _selectSensorWithoutRotation = value;
                    OnPropertyChanged("SelectSensorWithoutRotation");
                }
            }
        }
        private bool _selectSensorWithoutRotation = false;

        /// <remarks>Only for development tests.</remarks>
        public bool DurationTestHeadRotationIncludesMoveBetween2Sensors
        {
            get
            {
                return _durationTestHeadRotationIncludesMoveBetween2Sensors;
            }
            set
            {
                if (_durationTestHeadRotationIncludesMoveBetween2Sensors != value)
                {
                    _durationTestHeadRotationIncludesMoveBetween2Sensors = value;
                    OnPropertyChanged("DurationTestHeadRotationIncludesMoveBetween2Sensors");
                }
            }
        }
        private bool _durationTestHeadRotationIncludesMoveBetween2Sensors = false;

        public double LocalConcCorrRotationalVelocityFactor
        {
            get
            {
                return _localConcCorrRotationalVelocityFactor;
            }
            set
            {
                if (_localConcCorrRotationalVelocityFactor != value)
                {
                    _localConcCorrRotationalVelocityFactor = value;
                    OnPropertyChanged("LocalConcCorrRotationalVelocityFactor");
                }
            }
        }
        private double _localConcCorrRotationalVelocityFactor;

        public double LocalProposedConcCorrRotationalVelocityFactor
        {
            get
            {
                return _localProposedConcCorrRotationalVelocityFactor;
            }
            set
            {
                if (_localProposedConcCorrRotationalVelocityFactor != value)
                {
                    _localProposedConcCorrRotationalVelocityFactor = value;
                    OnPropertyChanged("LocalProposedConcCorrRotationalVelocityFactor");
                }
            }
        }
        private double _localProposedConcCorrRotationalVelocityFactor;

        public BaseXYVector LocalConcCorrVector
        {
            get
            {
                return _localConcentricityCorrectionVector;
            }
            set
            {
                if (_localConcentricityCorrectionVector != value)
                {
                    _localConcentricityCorrectionVector = value;
                    OnPropertyChanged("LocalConcCorrVector");
                }
            }
        }
        private BaseXYVector _localConcentricityCorrectionVector = null;

        public BaseXYVector LocalConcentricityCorrectionRefPoint0
        {
            get
            {
                return _localConcentricityCorrectionRefPoint0;
            }
            set
            {
                if (_localConcentricityCorrectionRefPoint0 != value)
                {
                    _localConcentricityCorrectionRefPoint0 = value;
                    OnPropertyChanged("LocalConcentricityCorrectionRefPoint0");
                }
            }
        }
        private BaseXYVector _localConcentricityCorrectionRefPoint0 = new BaseXYVector();

        public BaseXYVector LocalConcentricityCorrectionRefPoint90
        {
            get
            {
                return _localConcentricityCorrectionRefPoint90;
            }
            set
            {
                if (_localConcentricityCorrectionRefPoint90 != value)
                {
                    _localConcentricityCorrectionRefPoint90 = value;
                    OnPropertyChanged("LocalConcentricityCorrectionRefPoint90");
                }
            }
        }
        private BaseXYVector _localConcentricityCorrectionRefPoint90 = new BaseXYVector();

        public BaseXYVector AxisPositionRef0
        {
            get
            {
                return _axisPositionRef0;
            }
            set
            {
                if (_axisPositionRef0 != value)
                {
                    _axisPositionRef0 = value;
                    OnPropertyChanged("AxisPositionRef0");
                }
            }
        }
        private BaseXYVector _axisPositionRef0 = new BaseXYVector();

        public BaseXYVector AxisPositionRef90
        {
            get
            {
                return _axisPositionRef90;
            }
            set
            {
                if (_axisPositionRef90 != value)
                {
                    _axisPositionRef90 = value;
                    OnPropertyChanged("AxisPositionRef90");
                }
            }
        }
        private BaseXYVector _axisPositionRef90 = new BaseXYVector();

        public SensorAssembly DummyActiveSensorAssembly { get; set; }

        public int IndexSelectedSensor
        {
            get 
            { 
                return _indexSelectedSensor; 
            }
            set
            {
                if (_indexSelectedSensor != value)
                {
                    _indexSelectedSensor = value;
                    OnPropertyChanged("IndexSelectedSensor");
                }
            }
        }
        private int _indexSelectedSensor = 0;


        #region ------------------------- E V E N T   H A N D L E R ------------------------------------
        public UserControlManuallyControlMU()
        {
            // required to initialize variables
            InitializeComponent();
        }

        public UserControlManuallyControlMU(
            MU mu,
            IUserRightsEvaluator userRightsEvaluator,
            ISensorController sensorController,
            IMachineParametersResourceDir machineParametersResourceDir,
            IMoveZWithTDDetection moveZWithTDDetection)
            : this()
        {
            //
            // Parameters
            //
            this.mu = mu;
            this.UserRightsEvaluator = userRightsEvaluator;
            this.sensorController = sensorController;
            this.machineParametersResourceDir = machineParametersResourceDir;
            this.moveZWithTDDetection = moveZWithTDDetection;

            this.DataContext = mu;

            if (mu.HasPAxis)
            {
                this.LocalConcCorrVector = new BaseXYVector(mu.AxisP.ConcentricityCorrectionVector);
                this.LocalConcCorrRotationalVelocityFactor = mu.AxisP.ConcentricityCorrectionRotVelocityFactor;
                this.LocalProposedConcCorrRotationalVelocityFactor = this.LocalConcCorrRotationalVelocityFactor;
            }
            else
            {
                this.LocalConcCorrVector = new BaseXYVector();
                this.LocalConcCorrRotationalVelocityFactor = 1;
                this.LocalProposedConcCorrRotationalVelocityFactor = this.LocalConcCorrRotationalVelocityFactor;
            }

            this.positionInfo = sensorController as ISimplePositionApi;

            this.rotationalMoveApi = sensorController as IRotationalMoveApi;

            this.tbNrOfCommands.Text = "10";

            this.placeHolderLights.Content = this.mu.GetUIElementLight(this.sensorController as IMasterLightProvider);

            // touchdown
            placeHolderTouchdownSensor.Content = new UserControlTouchdownSensor(mu, sensorController, moveZWithTDDetection);

            // shear height clamp
            placeHolderShearHeightClamp.Content = new UserControlShearHeightClamp(mu, sensorController, moveZWithTDDetection);

            //
            // Event handler
            //
            Unloaded += delegate
            {
                ContinuouslyUpdateSensorOutputs = false;

                try
                {
                    mu.ActiveSensorAssemblyChanged -= Mu_ActiveSensorAssemblyChanged;

                    if (updateTimer != null)
                    {
                        updateTimer.Dispose();
                        updateTimer = null;
                    }

                    this.CancellationTokenSourceAnyAction?.Cancel();
                }
                catch (Exception exc)
                {
                    WELRORA.UtilsManaged.Utils.HandleException(exc, false);
                }

            };

            Loaded += delegate
            {
                try
                {
                    this.IndexSelectedSensor = mu.PositionIndexActiveSensor;

                    mu.ActiveSensorAssemblyChanged += Mu_ActiveSensorAssemblyChanged;
  
                    placeHolderSensorStates.Children.Clear();
                    for (int i = 0; i < mu.MaxNrOfSensorAssemblies; i++)
                    {
                        MuChip muChip = BaseMUWithEeproms.IndexToMuChip(i);

                        SensorStateClass sensorStateClass = mu.SensorStateClasses[i];
                        UserControlSensorState sensorState = 
                            new UserControlSensorState(mu, muChip)
                            {
                                DataContext = sensorStateClass
                            };

                        StackPanel sp = new StackPanel();
                        sp.Children.Add(sensorState);

                        SensorAssembly sensorAssembly = mu.SensorAssemblies[i];
                        if (sensorAssembly != null)
                        {
                            ISensor sensor = sensorAssembly.Sensor;
                            if (sensor != null)
                            {
                                TextBlock sensorName = new TextBlock();
                                sensorName.SetBinding(
                                    TextBlock.TextProperty,
                                    new Binding("Name")
                                    {
                                        Source = sensor,
                                        Mode = BindingMode.OneWay
                                    });

                                TextBlock sensorSerialNumber = new TextBlock();
                                sensorSerialNumber.SetBinding(
                                    TextBlock.TextProperty,
                                    new Binding("SerialNumber")
                                    {
                                        Source = sensor,
                                        Mode = BindingMode.OneWay
                                    });

                                StackPanel sensorInfo = new StackPanel();
                                sensorInfo.Children.Add(sensorName);
                                sensorInfo.Children.Add(sensorSerialNumber);

                                sp.Children.Add(sensorInfo);
                            }
                        }



                        GroupBox groupBox = new GroupBox()
                        {
                            Header = string.Format("Sensor {0}", 1 + i),
                            Content = sp
                        };

                        Border border = new Border()
                        {
                            BorderThickness = new Thickness(4),
                            Child = groupBox
                        };

                        border.SetBinding(
                            Border.BorderBrushProperty,
                            new Binding("HeadPositionOpto")
                            {
                                Source = sensorStateClass,
                                Converter = new BoolToValueConverter<Brush>(UserControlEditMUProperties.PELVILIA_Dark_Red, Brushes.Transparent),
                                Mode = System.Windows.Data.BindingMode.OneWay
                            });

                        placeHolderSensorStates.Children.Add(border);
                    }

                    // initial display
                    this.AxisSpeed.Text = 360.ToString(CultureInfo.InvariantCulture);

                    //
                    // Initialize timer wich updates the Sensor States placeholder only
                    //
                    if (updateTimer == null)
                    {
                        updateTimer = new Timer(o =>
                        {
                            if (ContinuouslyUpdateSensorOutputs && !updateInProgress)
                            {
                                //NOT ON UI THREAD

                                updateInProgress = true;

                                try
                                {
                                    this.mu.UpdateReadingsOfInternalHeadSensors();
                                }
                                catch (ApplicationTimeoutException appTimeOutExc)
                                {
                                    Utils.HandleExpectedException(appTimeOutExc, true);

                                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.5));
                                }
                                catch (DisposingException disposingExc)
                                {
                                    Utils.HandleExpectedException(disposingExc, true);

                                    ContinuouslyUpdateSensorOutputs = false;
                                }
                                catch (ObjectDisposedException objectDisposedExc)
                                {
                                    Utils.HandleExpectedException(objectDisposedExc, true);

                                    ContinuouslyUpdateSensorOutputs = false;
                                }
                                catch (Exception exc)
                                {
                                    Utils.HandleException(exc, false);

                                    ContinuouslyUpdateSensorOutputs = false;
                                }
                                finally
                                {
                                    updateInProgress = false;
                                }
                            }
                        });
                    }

                    updateTimer.Change(TimeSpan.FromSeconds(0.75), TimeSpan.FromSeconds(0.75));
                    ContinuouslyUpdateSensorOutputs = true;
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc, false);
                }
            };
        }

        private void Mu_ActiveSensorAssemblyChanged(object sender, ActiveSensorAssemblyChangedEventArgs e)
        {
            try
            {
                this.IndexSelectedSensor = mu.PositionIndexActiveSensor;
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnCalibrateTDSensor_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                UserControlCalibrateTouchdownSensor control = new UserControlCalibrateTouchdownSensor(this.mu);

                Window win = Utils.GetSimpleWindowClose("Calibrate touchdown sensor", control, Window.GetWindow(this));
                win.ShowDialog();

                Utils.SafeDispose(control as IDisposable);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnStartHoming_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            new WindowModalPleaseWait(
                Window.GetWindow(this),
                "Please wait while the measurement unit is being homed")
                .doAction(
                () => // run the action in the background
                {
                    Utils45.LogStartBackgroundTask(this, "Homing the measurement unit");
                    try
                    {
                        mu.Home(true);
                    }
                    catch (Exception exc)
                    {
                        Utils.HandleException(exc, false);
                    }
                });
        }

        private async void btnSetAxisPositionRel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Double distanceInDegrees;
                Double speedInDegreesPerSec;
                if (Double.TryParse(this.AxisPositionRel.Text, out distanceInDegrees) &&
                    Double.TryParse(this.AxisSpeed.Text, out speedInDegreesPerSec))
                {
                    await Task.Factory
                        .StartNew(
                            () =>
                            {
                                Utils45.LogStartBackgroundTask(this, "Move rel position rotational");
                                try
                                {
                                    mu.SendCommandMUMoveRelPositionRotationalSync(MuMotionAxes.P, distanceInDegrees, speedInDegreesPerSec);
                                }
                                catch (Exception exc)
                                {
                                    Utils.HandleException(exc, false);
                                }
                            },
                            CancellationToken.None,
                            TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                            TaskScheduler.Default)
                        .ConfigureAwait(false);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void btnSetAxisPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Double positionInDegrees;
                Double speedInDegreesPerSec;
                RotationalDirection rotationalDirection = (RotationalDirection)cbRotationalDirection.SelectedItem;
                if (Double.TryParse(this.AxisPosition.Text, out positionInDegrees) &&
                    Double.TryParse(this.AxisSpeed.Text, out speedInDegreesPerSec))
                {
                    await Task.Factory.StartNew(
                        () =>
                        {
                            Utils45.LogStartBackgroundTask(this, "Move abs position rotational");
                            try
                            {
                                mu.SendCommandMUMoveAbsPositionRotationalExtendedSync(MuMotionAxes.P, positionInDegrees, speedInDegreesPerSec, rotationalDirection);
                            }
                            catch (Exception exc)
                            {
                                Utils.HandleException(exc, false);
                            }
                        },
                        CancellationToken.None,
                        TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                        TaskScheduler.Default)
                    .ConfigureAwait(false);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void btnSetAxisNormatedPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Double positionInDegrees;
                Double speedInDegreesPerSec;
                if (double.TryParse(this.AxisPositionNormated.Text, out positionInDegrees) &&
                    Double.TryParse(this.AxisSpeed.Text, out speedInDegreesPerSec))
                {
                    await Task.Factory.StartNew(
                        () =>
                        {
                            Utils45.LogStartBackgroundTask(this, "Move abs position rotational, normated");
                            try
                            {
                                mu.GotoAbsPositionRotational(RotationalAxis.Phi, positionInDegrees, speedInDegreesPerSec);
                            }
                            catch (Exception exc)
                            {
                                Utils.HandleException(exc, false);
                            }
                        },
                        CancellationToken.None,
                        TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                        TaskScheduler.Default)
                    .ConfigureAwait(false);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnGetAxisPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            mu.SendCommandMUSendEventOnce(eventGroupMU.PositionRotational);
        }

        private async void btnSetAxisPositionRef0_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Double positionInDegrees = 0;
                Double speedInDegreesPerSec;
                if (Double.TryParse(AxisSpeed.Text, out speedInDegreesPerSec))
                {
                    await Task.Factory.StartNew(
                        () =>
                        {
                            Utils45.LogStartBackgroundTask(this, "Move abs position rotational, normated");
                            try
                            {
                                mu.GotoAbsPositionRotational(RotationalAxis.Phi, positionInDegrees, speedInDegreesPerSec);
                            }
                            catch (Exception exc)
                            {
                                Utils.HandleException(exc, false);
                            }
                        },
                        CancellationToken.None,
                        TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                        TaskScheduler.Default)
                    .ConfigureAwait(false);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void btnSetAxisPositionRef90_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Double positionInDegrees = 90;
                Double speedInDegreesPerSec;
                if (Double.TryParse(AxisSpeed.Text, out speedInDegreesPerSec))
                {
                    await Task.Factory.StartNew(
                        () =>
                        {
                            Utils45.LogStartBackgroundTask(this, "Move abs position rotational, normated");
                            try
                            {
                                mu.GotoAbsPositionRotational(RotationalAxis.Phi, positionInDegrees, speedInDegreesPerSec);
                            }
                            catch (Exception exc)
                            {
                                Utils.HandleException(exc, false);
                            }
                        },
                        CancellationToken.None,
                        TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                        TaskScheduler.Default)
                    .ConfigureAwait(false);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void btnGetPositions0_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (positionInfo != null)
                {
                    Position pos = null;
                    await Task.Run(
                        () =>
                        {
                            //NOT ON UI THREAD
                            Utils45.LogStartBackgroundTask();
                            pos = positionInfo.GetPosition(true, true);
                        })
                    .ConfigureAwait(false);

                    AxisPositionRef0.x = pos.x;
                    AxisPositionRef0.y = pos.y;

                    LocalConcentricityCorrectionRefPoint0.x = pos.x;
                    LocalConcentricityCorrectionRefPoint0.y = pos.y;

                    UpdateLocalConcentricityCorrectionVector();
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void btnGetPositions90_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (positionInfo != null)
                {
                    Position pos = null;
                    await Task.Run(
                        () =>
                        {
                            //NOT ON UI THREAD
                            Utils45.LogStartBackgroundTask();
                            pos = positionInfo.GetPosition(true, true);
                        })
                    .ConfigureAwait(false);

                    AxisPositionRef90.x = pos.x;
                    AxisPositionRef90.y = pos.y;

                    LocalConcentricityCorrectionRefPoint90.x = pos.x;
                    LocalConcentricityCorrectionRefPoint90.y = pos.y;

                    UpdateLocalConcentricityCorrectionVector();
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnStoreConcentricityCorrectionParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            if (mu == null)
                return;

            IAxisRotational axisRotational = mu.AxisP;
            if (axisRotational == null)
                return;

            try
            {
                // avoid writing the default parameters (xy, 1)
                if (LocalConcCorrVector.x != LocalConcCorrVector.y)
                {
                    axisRotational.ConcentricityCorrectionVector = LocalConcCorrVector;
                    axisRotational.ConcentricityCorrectionRotVelocityFactor = LocalConcCorrRotationalVelocityFactor;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void UpdateLocalConcentricityCorrectionVector()
        {
            LocalConcCorrVector = new BaseXYVector()
            {
                x = LocalConcentricityCorrectionRefPoint90.x - LocalConcentricityCorrectionRefPoint0.x,
                y = LocalConcentricityCorrectionRefPoint90.y - LocalConcentricityCorrectionRefPoint0.y
            };
        }

        private void btnKeepRotationalCorrProposal_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            LocalConcCorrRotationalVelocityFactor = LocalProposedConcCorrRotationalVelocityFactor;
        }

        private async void btnDoRotSpeedCalibration_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(
                    () =>
                    {
                        Utils45.LogStartBackgroundTask(this, "Move abs position rotational, normated");
                        try
                        {
                            Double rotationAngleInDegrees = 90;
                            LocalProposedConcCorrRotationalVelocityFactor = 1;

                            LocalProposedConcCorrRotationalVelocityFactor = this.rotationalMoveApi.RotationalAxisMoveRelative(
                                rotationAngleInDegrees,
                                LocalConcCorrVector,
                                LocalProposedConcCorrRotationalVelocityFactor,
                                true);
                        }
                        catch (Exception exc)
                        {
                            Utils.HandleException(exc, false);
                        }
                    },
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                    TaskScheduler.Default)
                .ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void cbSelectSensor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
        }

        private void cbSelectSensor_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                int selectedIndex = this.IndexSelectedSensor;

                new WindowModalPleaseWait(
                    Window.GetWindow(this),
                    string.Format("Rotating to position {0}", 1 + selectedIndex))
                    .doAction(
                    () => // run the action in the background
                    {
                        Utils45.LogStartBackgroundTask(this, "SelectSensorByPosition");
                        if (this.SelectSensorWithoutRotation)
                        {
                            this.mu.TestSelectSensorWithoutRotating(selectedIndex.ToString());
                        }
                        else
                        {
                            this.sensorController?.DisableSensorOverloadProtection(true);
                            try
                            {
                                this.mu.SelectSensorByPosition(selectedIndex);
                            }
                            finally
                            {
                                var assembly = mu.SensorAssemblies[selectedIndex];
                                if (assembly != null && !assembly.Disabled && assembly.Sensor != null)
                                {
                                    this.sensorController?.DisableSensorOverloadProtection(false);
                                }
                            }
                        }
                    });
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnHeadRotationClamp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                mu.SendCommandMUClampHeadRotation(true);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnHeadRotationUnclamp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                mu.SendCommandMUClampHeadRotation(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnInitialize_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                mu.SendCommandMUInitialize();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (cbUpdateManually.IsChecked != true)
                {
                    if (string.IsNullOrEmpty(mu.pathNewestFirmware))
                    {
                        throw new MeasurementUnitException(
                            "Automated update not possible because the MU's version is equal or newer to the version shipped. Select a file manually if you insist.",
                            ApplicationErrors.AutomatedUpdateNotPossible);
                    }
                    else
                    {
                        mu.LastLocationMuFirmwareImage = mu.pathNewestFirmware;
                    }
                }

                mu.StartBootloader(Window.GetWindow(this));
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnBrowseLocationFirmwareImage_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                this.mu.BrowseLocationMuFirmwareImage(this.machineParametersResourceDir.ResourceDir);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnStartBootLoader_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                this.mu.StartBootloader(Window.GetWindow(this));
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnGetUserData_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                mu.SendCommandMUSendEventOnce(eventGroupMU.UserData);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnSetUserData_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                UInt32 sollwertUserDataMU = UInt32.Parse(tbSollWertUserData.Text, NumberStyles.AllowHexSpecifier);

                mu.SendCommandMUSetUserData(sollwertUserDataMU);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnGetError_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                this.mu.SendCommandMUSendEventOnce(eventGroupMU.ErrorOccurred);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnClearError_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                mu.SendCommandMUClearError(mu.LastError);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void btnGetAmbientSensorTemperature_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            await Task.Run(
                () =>
                {
                    Utils45.LogStartBackgroundTask(this, "Update all temperature sensors");
                    try
                    {
                        this.mu.RetrieveSensorTemperature();
                    }
                    catch (BogusTemperatureMeasurementException bogusExc)
                    {
                        Utils.HandleExpectedException(bogusExc, false);
                    }
                    catch (Exception exc)
                    {
                        Utils.HandleException(exc, false);
                    }
                })
            .ConfigureAwait(false);
        }

        private void btnAbortAllMotion_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                mu.SendCommandMUAbortAllMotion();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void btnTestDataConnection_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Int32 nrOfCommandsPerTest = Int32.Parse(this.tbNrOfCommands.Text);
                DateTime startTime = DateTime.Now;
                await Task.Factory.StartNew(
                    () =>
                    {
                        Utils45.LogStartBackgroundTask(this, "Test data communication PC-RMU");
                        int i = 0;
                        try
                        {
                            while (++i <= nrOfCommandsPerTest)
                            {
                                mu.SendCommandMUNullTouchdownSensor();
                            }
                        }
                        catch (Exception exc)
                        {
                            Utils.HandleException(exc, false);
                        }
                        finally
                        {
                            TimeSpan span = DateTime.Now - startTime;
                            Trace.WriteLine(string.Format(
                                CultureInfo.InvariantCulture,
                                "Transmitted {0} commands in {1}, i.e. {2:F0} commands/sec",
                                 i - 1,
                                 span,
                                 i / span.TotalSeconds));
                        }
                    },
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                    TaskScheduler.Default)
                .ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnGenerateSensorFiles_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Use a temporary subdirectory for receiving the freshly generated sensor assembly descriptor files.
                // Important: these files must NOT be part of the project WELRORA.MU, 
                //            otherwise the actual files would be overwritten with every build of WELRORA.MU!
                //     Reason: MSBuild Task WriteLinesToFile in WELRORA.MU.csproj is executed 
                //                  each time project WELRORA.MUSensorTxt.csproj has been built.
                //     Additional reason: The files in Master\WELRORA.SensorFiles are synchronized in this step.
                //
                string destinationDir = System.IO.Path.Combine(Utils.GetTempDirectory(), "Default sensor configuration files");
                Directory.CreateDirectory(destinationDir);
                SensorAssembly.GenerateSensorAssemblyFiles(destinationDir);

                Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), string.Format("Stored fresly generated sensor configuration files into '{0}'", destinationDir), false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnHeadRotationStartCalibrationRun_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            WindowModalPleaseWait wait = new WindowModalPleaseWait(
                Window.GetWindow(this),
                "Performing calibraton run (Measurement Unit rotation)")
            {
                Canceable = true
            };

            wait.Cancel += delegate
            {
                try
                {
                    mu.Abort();
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc, false);
                }
            };

            wait.doAction(
                () =>  // run the action in the background
                {
                    Utils45.LogStartBackgroundTask(this, "Start calibraton run (Measurement Unit rotation)");
                    try
                    {
                        mu.SendCommandMUHeadRotationStartCalibrationRunSync();

                        mu.ProcessSensorPosition();
                    }
                    catch (Exception exc)
                    {
                        Utils.HandleException(exc, false);
                    }
                });
        }

        private async void btnRetrieveSensorStates_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            await Task.Run(
                () =>
                {
                    Utils45.LogStartBackgroundTask(this, "Retrieve sensor module states");
                    try
                    {
                        mu.RetrieveSensorAssemblyStatesAndRebuildCache();
                    }
                    catch (Exception exc)
                    {
                        Utils.HandleException(exc, false);
                    }
                })
            .ConfigureAwait(false);
        }

        private void btnSetDeviceType_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var type = (DeviceType)this.cbDeviceType.SelectedItem;
                this.mu.SendSetTypeAndReboot(type);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnGetDeviceType_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                this.mu.SendCommandMUGetDeviceType();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void btnStoreResultsCalibrationRun_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            await Task.Run(
                () =>
                {
                    Utils45.LogStartBackgroundTask(this, "Store tester configuration");
                    try
                    {
                        mu.StoreConfiguration();
                    }
                    catch (Exception exc)
                    {
                        Utils.HandleException(exc, false);
                    }
                })
            .ConfigureAwait(false);
        }

        private void btnLightEnableChannel0_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                mu.EnableLight(LightChannel.Light_0, true);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }

        }

        private void btnLightDisableChannel0_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                mu.EnableLight(LightChannel.Light_0, false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnLightEnableChannel1_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                mu.EnableLight(LightChannel.Light_1, true);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnLightDisableChannel1_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                mu.EnableLight(LightChannel.Light_1, false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnHeadRotationDurationTest_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            const string title = "Performing duration test Measurement Unit rotation";
            using (CancellationTokenSource cts = new CancellationTokenSource())
            {
                var wait = new WindowModalPleaseWait(Window.GetWindow(this), title, cts);
                int[] allPositionsAndMovements = new int[] { 2, 1, 3, 1, 4, 1, 5, 1, 6, 1, 2, 4, 2, 5, 2, 6, 2, 3, 5, 3, 6, 3, 4, 6, 4, 5, 6, 5, 4, 3 };

                wait.doAction(
                    () => 
                    {
                        Utils45.LogStartBackgroundTask(this, title);
                        try
                        {
                            int index = 0;
                            CancellationToken myCancellationToken = cts.Token;

                            // Do not call mu.SelectSensorByPosition() with a zero delay.
                            TimeSpan sensorSelectDelay = TimeSpan.FromSeconds(0.5);
                            while (!myCancellationToken.IsCancellationRequested)
                            {
                                mu.SelectSensorByPosition(allPositionsAndMovements[index] - 1);
                                myCancellationToken.WaitHandle.WaitOne(sensorSelectDelay);

                                myCancellationToken.ThrowIfCancellationRequested();

                                if (this.DurationTestHeadRotationIncludesMoveBetween2Sensors)
                                {
                                    myCancellationToken.ThrowIfCancellationRequested();

                                    // Move to mid position between 2 selected sensors
                                    mu.SendCommandMUMoveBetweenSensorsPositionSync();
                                    myCancellationToken.WaitHandle.WaitOne(sensorSelectDelay);

                                    myCancellationToken.ThrowIfCancellationRequested();

                                    mu.SendCommandMUMoveBackToSensorPositionSync();
                                    myCancellationToken.WaitHandle.WaitOne(sensorSelectDelay);

                                    myCancellationToken.ThrowIfCancellationRequested();
                                }

                                index = (index + 1) % allPositionsAndMovements.Length;  // Increment and wrap-around
                            }
                        }
                        catch (Exception exc)
                        {
                            Utils.HandleException(exc, false);
                        }
                    });
            }
        }

        private async void btnMoveBetweenTwoSensors_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(
                    () =>
                    {
                        Utils45.LogStartBackgroundTask(this, "Move between sensors");
                        try
                        {
                            mu.SendCommandMUMoveBetweenSensorsPositionSync();
                        }
                        catch (Exception exc)
                        {
                            Utils.HandleException(exc, false);
                        }
                    },
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                    TaskScheduler.Default)
                .ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void btnMoveBackToSensorPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(
                    () =>
                    {
                        Utils45.LogStartBackgroundTask(this, "Move back to sensor");
                        try
                        {
                            mu.SendCommandMUMoveBackToSensorPositionSync();
                        }
                        catch (Exception exc)
                        {
                            Utils.HandleException(exc, false);
                        }
                    },
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                    TaskScheduler.Default)
                .ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void btnCalibrateClampCurrent_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Calibrate shearheight clamp current
                UserControlShearHeightClampCurrentCalibration control = new UserControlShearHeightClampCurrentCalibration(
                    this.mu, this.sensorController, this.moveZWithTDDetection);

                Window win = Utils.GetSimpleWindowClose("Calibrate shearheight clamp current", control, Window.GetWindow(this));
                win.ShowDialog();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void btnRotationTest_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            var cancellationTokenSource = new CancellationTokenSource();
            try
            {
                CancellationTokenSourceAnyAction = cancellationTokenSource;
                CancellationToken token = cancellationTokenSource.Token;

                await Task.Factory.StartNew(
                    () =>
                    {
                        Utils45.LogStartBackgroundTask(this, "Test move p-axis");

                        const Double rotationVelocityDegreesPerSecond = 360;
                        for (int positionInDegrees = 0; positionInDegrees <= 360; positionInDegrees += 45)
                        {
                            if (token.IsCancellationRequested)
                                break;

                            this.mu.GotoAbsPositionRotational(RotationalAxis.Phi, positionInDegrees, rotationVelocityDegreesPerSecond);
                            this.DurationTestCounter++;

                            Task.Delay(TimeSpan.FromSeconds(1), token).Wait();

                            token.ThrowIfCancellationRequested();
                        }
                    },
                    token,
                    TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                    TaskScheduler.Default)
                .ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
            finally 
            {
                if (CancellationTokenSourceAnyAction == cancellationTokenSource)
                    CancellationTokenSourceAnyAction = null;
                cancellationTokenSource.Dispose();
            }
        }

        private async void btnDurationTestGetPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            var cancellationTokenSource = new CancellationTokenSource();
            CancellationTokenSourceAnyAction = cancellationTokenSource;
            CancellationToken token = cancellationTokenSource.Token;

            try
            {
                await Task.Run(
                    () =>
                    {
                        Utils45.LogStartBackgroundTask(this, "Duration test get position");

                        const Double rotationVelocityDegreesPerSecond = 360;
                        while (!token.IsCancellationRequested)
                        {
                            for (int positionInDegrees = 0; positionInDegrees <= 90; positionInDegrees++)
                            {
                                if (token.IsCancellationRequested)
                                    break;

                                mu.GotoAbsPositionRotational(RotationalAxis.Phi, positionInDegrees, rotationVelocityDegreesPerSecond);
                                mu.GetPositionRotational(RotationalAxis.Phi, true);

                                this.DurationTestCounter++;

                                Task.Delay(TimeSpan.FromSeconds(1), token).Wait();
                            }
                        }
                    },
                    token)
                    .ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
            finally
            {
                if (CancellationTokenSourceAnyAction == cancellationTokenSource)
                    CancellationTokenSourceAnyAction = null;
                cancellationTokenSource.Dispose();
            }
        }

        private void btnCancelDurationTest_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            CancellationTokenSourceAnyAction?.Cancel();
        }

        private void btnEnablePAxis_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.mu.SendCommandMUEnableAxis(MuMotionAxes.P, true);
        }

        private void btnDisablePAxis_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.mu.SendCommandMUEnableAxis(MuMotionAxes.P, false);
        }

        private async void btnSendSensorSpecificInformation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(
                    () =>
                    {
                        Utils45.LogStartBackgroundTask(this, null);
                        int index = this.mu.PositionIndexActiveSensor;
                        SensorAssembly sensorAssembly = mu.SensorAssemblies[index];
                        this.mu.SendSensorSpecificInitialization(sensorAssembly, index, true);
                    })
                .ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        #endregion ------------------------ E V E N T   H A N D L E R ------------------------------------
    }
}
