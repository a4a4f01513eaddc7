/*
 * Runs a force gauge calibration on a tester in two phases and stores its settings as XML. A
 * pre-lift run (Exec with prelift true) nulls the sensor and finds a start and an end position,
 * either by lift detection or by the operator jogging the tool there with joysticks. Those
 * positions stay in fields on the instance. A later measurement run (prelift false) moves a
 * setpoint percentage of the start-to-end distance along Z, or along Y for shear sensors. It takes
 * the reference force from a serial force gauge or from an operator dialog, and averages the
 * tester's own samples. The finally block of Exec restores joysticks and tool protection, and
 * usually the starting position. Settings round-trip through ReadXml and WriteXml and feed Equals,
 * GetHashCode and ToString.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.Measurements;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.Methods.Model;
using WELRORA.Methods.UIServices;
using WELRORA.Methods.View;
using WELRORA.Methods.Viewmodel;
using WELRORA.Methods.Services;
using System.IO.Ports;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WELRORA.Methods
{
    public partial class MethodForceGaugeCalibration : BaseCalibrationMethod, IMethodCalibration, IMethod, IMethodRequiringBondTester, IBasicMethod, IRequiresPrelift, IMethodForceGaugeCalibration, IMethodContainsCalibrationMeasurements, ISerialPortSettings, IXmlSerializable, IEquatable<MethodForceGaugeCalibration>
    {

        #region fields

        /// <summary>
        /// Fraction form of NullTolerance. PerformNulling overwrites it on every call, so
        /// NullTolerance 0.1 gives 0.001 and the initial 1.0 only holds until the first nulling.
        /// </summary>
        private double nullToleranceFraction = 1.0;
        /// <summary>
        /// Null tolerance in AD counts or sensor force units, computed in PerformNulling and
        /// written to the trace; NullSensorTimed receives the fraction instead.
        /// </summary>
        private double nullToleranceForce;

        /// <summary>
        /// Lift detection settings. ReadXml replaces this object as a whole and WriteXml writes it
        /// as a nested element.
        /// </summary>
        private LiftDetectionParameters _liftDetection = new LiftDetectionParameters();

        /// <summary>
        /// Pre-lift search defaults exposed through SearchDistanceDuringPrelift and
        /// SearchSpeedDuringPrelift. They are persisted by WriteXml and printed by ToString when
        /// lift detection is on.
        /// </summary>
        private double _searchDistanceDuringPrelift = 0.010;
        private double _searchSpeedDuringPrelift = 0.0001;
        /// <summary>
        /// Speed for the relative test move in the measurement run, and for the return to the
        /// determined start position in the finally block of Exec.
        /// </summary>
        private double _moveSpeed = 0.0001;
        /// <summary>
        /// Speed for moving the test axis to the calibration start, and for the two-stage return to
        /// the position where Exec began.
        /// </summary>
        private double _returnToStartSpeed = 0.001;
        /// <summary>
        /// Upper joystick speed while the operator sets the start and end positions by hand.
        /// </summary>
        private double _joystickSpeed = 0.001;
        /// <summary>
        /// Height the tool moves up to after touchdown and clamping. InitTouchdown sets it to this
        /// same value when it creates default touchdown parameters.
        /// </summary>
        private double _testHeight = 0.0001;

        /// <summary>
        /// Written by a pre-lift run and read by the following measurement run, so this state must
        /// survive between two Exec calls on the same instance. Null means not yet determined, and
        /// a measurement run then fails at once.
        /// </summary>
        private Position determinedMeasurementStartPosition;
        /// <summary>
        /// Paired with the start position. The vector from start to end is scaled by the setpoint
        /// percentage to get the length of the test move.
        /// </summary>
        private Position determinedMeasurementEndPosition;

        /// <summary>
        /// Defaults for the serial link to the force gauge. The port, baud rate, data bits and stop
        /// bits fields start from these values.
        /// </summary>
        private const ForceGaugeOutputType DefaultForceGaugeOutputType = ForceGaugeOutputType.Chatillon;
        private const string DefaultComPort = "COM3";
        private const int DefaultBaudRate = 9600;
        private const int DefaultDatabits = 8;
        private const Parity DefaultParity = Parity.None;
        private const StopBits DefaultStopBit = System.IO.Ports.StopBits.One;

        /// <summary>
        /// Monitor for force gauge readings. Init creates it, and Exec passes it to StartMonitoring
        /// and PerformForceGaugeMeasurements when read-out is enabled; the null-conditional call in
        /// Exec covers the case where it does not exist.
        /// </summary>
        private ForceGaugeMonitorService forcegaugemonitorservice = null;

        private bool _enableLiftDetection;
        /// <summary>
        /// Pause in milliseconds after the test move, passed straight to Thread.Sleep.
        /// </summary>
        private int _waitAfterMove;
        /// <summary>
        /// Cache for resourceDir, filled on first access.
        /// </summary>
        private string _resourceDir;
        private bool _enableForceGaugeReadOut;
        private ForceGaugeOutputType _forceGaugeOutputType;
        private string _comPort = DefaultComPort;
        private int _baudRate = DefaultBaudRate;
        private int _dataBits = DefaultDatabits;
        private Parity _parity;
        private StopBits _stopBits = DefaultStopBit;
        private bool _nullForceGauge;
        /// <summary>
        /// Unit in which the output service is asked to report gauge readings. ToString shows it
        /// only for gauge types other than Chatillon.
        /// </summary>
        private EnUnitQuantity _selectedForceUnit = EnUnitQuantity.Newton;
        /// <summary>
        /// Running number for progress messages. Exec resets it to 0 and every helper that reports
        /// a step pre-increments it, so steps are numbered 1, 2, 3 in call order across helpers.
        /// </summary>
        private int stepIndex;
        #endregion

        #region events

        #endregion events

        #region public properties


        /// <summary>
        /// Duration handed to NullSensorTimed; ToString labels it in seconds.
        /// </summary>
        public double NullTime { get; set; }

        /// <summary>
        /// Percentage of the sensor range, so 0.1 means 0.1 %. PerformNulling divides it by 100
        /// before use.
        /// </summary>
        public double NullTolerance { get; set; }

        /// <summary>
        /// Extra nulling attempts allowed after the first failure. With 5, the sensor is tried up
        /// to six times before the calibration aborts.
        /// </summary>
        public int NrOfRetriesForNull { get; set; }


        /// <summary>
        /// Setter pattern shared by the notifying properties below: the backing field changes and
        /// PropertyChanged is raised only when the new value differs. Repeated assignments of the
        /// same value therefore raise no event.
        /// </summary>
        public bool EnableLiftDetection
        {
            set
            {
                if (_enableLiftDetection != value)
                {
                    _enableLiftDetection = value;
                    OnPropertyChanged(nameof(EnableLiftDetection));
                }
            }
            get => _enableLiftDetection;
        }

        public LiftDetectionParameters LiftDetection
        {
            set
            {
                if (_liftDetection != null)
                {
                    _liftDetection = value;
                    OnPropertyChanged(nameof(LiftDetection));
                }
            }
            get => _liftDetection;
        }

        public double SearchDistanceDuringPrelift
        {
            get => _searchDistanceDuringPrelift;

            set
            {
                if (_searchDistanceDuringPrelift != value)
                {
                    _searchDistanceDuringPrelift = value;
                    OnPropertyChanged(nameof(SearchDistanceDuringPrelift));
                }
            }
        }

        public double SearchSpeedDuringPrelift
        {
            get => _searchSpeedDuringPrelift;

            set
            {
                if (_searchSpeedDuringPrelift != value)
                {
                    _searchSpeedDuringPrelift = value;
                    OnPropertyChanged(nameof(SearchSpeedDuringPrelift));
                }
            }
        }

        public double MoveSpeed
        {
            get => _moveSpeed; 

            set
            {
                if (_moveSpeed != value)
                {
                    _moveSpeed = value;
                    OnPropertyChanged(nameof(MoveSpeed));
                }
            }
        }

        public double ReturnToStartSpeed
        {
            get => _returnToStartSpeed;

            set
            {
                if (_returnToStartSpeed != value)
                {
                    _returnToStartSpeed = value;
                    OnPropertyChanged(nameof(ReturnToStartSpeed));
                }
            }
        }

        public int WaitAfterMove
        {
            set
            {
                if (_waitAfterMove != value)
                {
                    _waitAfterMove = value;
                    OnPropertyChanged(nameof(WaitAfterMove));
                }
            }
            get => _waitAfterMove;
        }

        public double JoystickSpeed
        {
            get => _joystickSpeed;

            set
            {
                if (_joystickSpeed != value)
                {
                    _joystickSpeed = value;
                    OnPropertyChanged(nameof(JoystickSpeed));
                }
            }
        }

        /// <summary>
        /// Duration passed to ForceOutputService.TesterCalibrationMeasurements while the tester
        /// records calibration samples; ToString labels it in seconds.
        /// </summary>
        public double MeasurementTime { get; set; }

        /// <summary>
        /// When true, PerformTouchdownAndClamping searches for the surface before clamping and then
        /// moves up to TestHeight.
        /// </summary>
        public bool EnableTouchdown { get; set; }

        /// <summary>
        /// May be null. The surface search is then skipped, but the move to test height still
        /// depends only on EnableTouchdown.
        /// </summary>
        public TouchdownParameters TouchdownParameters { get; set; }


        public double TestHeight
        {
            get => _testHeight;

            set
            {
                if (_testHeight != value)
                {
                    _testHeight = value;
                    OnPropertyChanged(nameof(TestHeight));
                }
            }
        }
        #endregion

        #region overriden property getters and setters

        public override String HelpText => "Force gauge calibration. Movement in Z-direction or Y-direction.";

        /// <summary>
        /// Computes the pack-notation resource directory once per instance and reuses it through
        /// the null-coalescing assignment.
        /// </summary>
        public override string resourceDir => _resourceDir ??
                                              (_resourceDir = Utils.TypeToResourceDirectoryInPackNotation(GetType()));

        /// <summary>
        /// Marks the comparison input as a force, which matches _comparer holding a gauge reading
        /// in newtons or an operator-entered force.
        /// </summary>
        public override bool? ComparisonInputIsForce => true;

        /// <summary>
        /// When true, Exec reads the reference force from the connected gauge through an output
        /// service. When false, the operator types the value into a dialog.
        /// </summary>
        public bool EnableForceGaugeReadOut
        {
            get => _enableForceGaugeReadOut;

            set
            {
                if (_enableForceGaugeReadOut != value)
                {
                    _enableForceGaugeReadOut = value;
                    OnPropertyChanged(nameof(EnableForceGaugeReadOut));
                }
            }
        }

        /// <summary>
        /// Selects which IForceGaugeOutputService implementation GetForceGaugeOutputService
        /// creates.
        /// </summary>
        public ForceGaugeOutputType ForceGaugeOutputType
        {
            get => _forceGaugeOutputType;

            set
            {
                if (_forceGaugeOutputType != value)
                {
                    _forceGaugeOutputType = value;
                    OnPropertyChanged(nameof(ForceGaugeOutputType));
                }
            }
        }
        /// <summary>
        /// Serial settings persisted with the method. ToString prints baud rate, data bits, stop
        /// bits and parity only for Chatillon gauges.
        /// </summary>
        public string ComPort
        {
            get => _comPort;

            set
            {
                if (_comPort != value)
                {
                    _comPort = value;
                    OnPropertyChanged(nameof(ComPort));
                }
            }
        }
        public int BaudRate
        {
            get => _baudRate;

            set
            {
                if (_baudRate != value)
                {
                    _baudRate = value;
                    OnPropertyChanged(nameof(BaudRate));
                }
            }
        }

        public int DataBits
        {
            get => _dataBits;

            set
            {
                if (_dataBits != value)
                {
                    _dataBits = value;
                    OnPropertyChanged(nameof(DataBits));
                }
            }
        }

        public Parity Parity
        {
            get => _parity;

            set
            {
                if (_parity != value)
                {
                    _parity = value;
                    OnPropertyChanged(nameof(Parity));
                }
            }
        }

        public StopBits StopBits
        {
            get => _stopBits;

            set
            {
                if (_stopBits != value)
                {
                    _stopBits = value;
                    OnPropertyChanged(nameof(StopBits));
                }
            }
        }

        /// <summary>
        /// When true together with EnableForceGaugeReadOut, PerformNulling first asks the gauge
        /// output service to null the gauge, and only then nulls the tester sensor.
        /// </summary>
        public bool NullForceGauge
        {
            get => _nullForceGauge;
            set
            {
                if (_nullForceGauge != value)
                {
                    _nullForceGauge = value;
                    OnPropertyChanged(nameof(NullForceGauge));
                }
            }
        }

        public EnUnitQuantity SelectedForceUnit
        {
            get => _selectedForceUnit;
            set
            {
                if (_selectedForceUnit != value)
                {
                    _selectedForceUnit = value;
                    OnPropertyChanged(nameof(SelectedForceUnit));
                }
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Creates a new output service on each call, chosen by ForceGaugeOutputType. Any type
        /// other than Chatillon and GSV throws NotSupportedException, which ends PerformNulling or
        /// Exec at the calling point.
        /// </summary>
        private IForceGaugeOutputService GetForceGaugeOutputService()
        {
            switch (ForceGaugeOutputType)
            {
                case ForceGaugeOutputType.Chatillon:
                    return new ForceGaugeOutputServiceChatillon();
                case ForceGaugeOutputType.GSV:
                    return new ForceGaugeOutputServiceGSV();
                default:
                    throw new NotSupportedException(string.Format("Force gauge output type {0} not supported", ForceGaugeOutputType));
            }
        }

        #endregion

        public override string pictogramLocation => "Resources/forcegauge.png";

        public override string pictogramForLightBackgroundLocation => "Resources/forcegauge_combo.png";

        /// <summary>
        /// Interface type that identifies this kind of method.
        /// </summary>
        public override Type MethodType => typeof(IMethodForceGaugeCalibration);

        #region constructor and object initialization

        /// <summary>
        /// Both positions start null, so a measurement run on a fresh instance fails until a
        /// pre-lift run has filled them.
        /// </summary>
        public MethodForceGaugeCalibration()
           
        {
            determinedMeasurementStartPosition = null;
            determinedMeasurementEndPosition = null;
        }

        #endregion

        /// <summary>
        /// Builds the editing view with a view model that wraps this instance.
        /// </summary>
        public override UIElement GetUserControlMethod(IUserRightsEvaluator userRightsEvaluator,
                                                        ITesterSupportForEditingMethods testerSupportForEditingMethods)
        {
            return new ViewMethodForceGaugeCalibration
            {
                DataContext
                    = new ViewModelMethodForceGaugeCalibration(this)
            };
        }

        #region Measurement Execution
        public override UIElement GetUserControlAutograding(ISPCResultcodeGroup resultcodeGroup, ISPCDataProviderInterface dataProviderInterface)
        {
            // never used for calibration methods
            return null;
        }

        /// <summary>
        /// Runs Exec in pre-lift mode: nulling and finding the start and end positions, with no
        /// setpoint move and no gauge reading.
        /// </summary>
        public IMeasurement ExecPrelift(ITester tester, IMeasurementUnit measurementUnit)
        {
            return Exec(tester, measurementUnit, true);
        }

        /// <summary>
        /// Runs the measurement phase synchronously and wraps the result in an already completed
        /// task. The Boolean in the tuple is always false.
        /// </summary>
        public override Task<Tuple<bool, IMeasurement>> ExecAsync(ITester tester, IMeasurementUnit measurementUnit, bool recordFullGraph = false)
        {
            ClearTestMessage();

            IMeasurement measurement = Exec(tester, measurementUnit, false);
            return Task.FromResult(new Tuple<bool, IMeasurement>(false, measurement));
        }
        /// <summary>
        /// With lift detection enabled, clears earlier positions so the next pre-lift determines
        /// them anew. Without lift detection, kept positions let a pre-lift skip the manual step
        /// (see Exec). With read-out enabled, an existing monitor service is stopped and dropped;
        /// if none exists, a new one is created.
        /// </summary>
        public void Init()
        {
            if (EnableLiftDetection)
            {
                determinedMeasurementStartPosition = null;
                determinedMeasurementEndPosition = null;
            }
            if (EnableForceGaugeReadOut)
            {
                if (forcegaugemonitorservice != null)                {
                    forcegaugemonitorservice.StopMonitoring();
                    forcegaugemonitorservice = null;
                }
                else
                {
                    forcegaugemonitorservice = new ForceGaugeMonitorService();
                }
            }
        }

        /// <summary>
        /// Switches touchdown on or off. When switching on with no parameters yet, builds defaults
        /// from the optimal landing force for forcerange, limits the surface search to 0.002 and
        /// sets TestHeight to 0.0001. Existing parameters and TestHeight are left untouched.
        /// </summary>
        public void InitTouchdown(bool touchdown, double forcerange)
        {
            if (touchdown)
            {
                EnableTouchdown = true;

                if (TouchdownParameters == null)
                {

                    // The next line replaces this instance with the result of GetDefault.
                    TouchdownParameters = new TouchdownParameters();
                    TouchdownParameters = TouchdownParameters.GetDefault(BaseTouchdownParameters.GetOptimalLandingForceForForceRange(forcerange, false));

                    TouchdownParameters.MaxDistanceFindSurface = 0.002; 
                    TestHeight = 0.0001;
                }

            }
            else
            {
                EnableTouchdown = false;
            }
        }
        /// <summary>
        /// Asks the operator for a weight set and a setpoint. Without a parent window or tester, it
        /// returns the stored weight set and factor with a null setpoint. Otherwise it shows a
        /// certificate dialog and, only if that is confirmed, a setpoint dialog seeded with the
        /// certificate number. The stored values change only when the setpoint dialog yields a
        /// non-null setpoint.
        /// </summary>
        public override void GetSetPointValue(ITester tester, out double? setpointvalue, out double factor, out string weightset)
        {
            weightset = _weighset;
            setpointvalue = null;
            factor = _factor;

            if (_parentwindow == null || tester == null)
            {
                return;
            }

            ViewModelCertificateNumber vmcertificatenumber = new ViewModelCertificateNumber();
            ViewModelSetpointDialog vmsetpoint = new ViewModelSetpointDialog();

            // Both dialogs run inside WrapAroundEnabledJoyStick. PerformInvokeDispatcherAction
            // places them on the dispatcher because they are WPF windows owned by _parentwindow.
            tester.WrapAroundEnabledJoyStick(() =>
            {
                TaskServices.PerformInvokeDispatcherAction(
                () =>
                {
                    ViewWindowCertificateNumber viewcert = new ViewWindowCertificateNumber()
                    { DataContext = vmcertificatenumber, Owner = _parentwindow };
                    viewcert.ShowDialog();

                    if (vmcertificatenumber.Confirmed)
                    {
                        vmsetpoint.WeightSet = vmcertificatenumber.CertificateNumber;
                        ViewSetPointDialog viewsetpoint = new ViewSetPointDialog()
                        { DataContext = vmsetpoint, Owner = _parentwindow };
                        viewsetpoint.ShowDialog();
                    }

                });
            });

            // The output comes from the setpoint view model even when the certificate dialog was
            // cancelled and the setpoint dialog never opened; in that case the view model's
            // initial state decides it.
            vmsetpoint.GetSetPoint(out setpointvalue, out factor, out weightset);

            // A setpoint entered as 50 is stored as 50 and later read by Exec as 50 % of the
            // start-to-end distance.
            if (setpointvalue != null)
            {
                _weighset = weightset;
                _factor = factor;
                _setpoint = (double)setpointvalue;
            }
        }

        /// <summary>
        /// Sets the setpoint percentage directly, without dialogs. Exec scales the start-to-end
        /// distance by it, so 50 moves half the way and 100 the full way.
        /// </summary>
        public void SetSetPointValue(double setpointvalue)
        {
            _setpoint = setpointvalue;
        }

        /// <summary>
        /// Acts only when the active assembly holds a shear sensor. The clamp or unclamp call is
        /// bracketed by ToolClampingStart and ToolClampingEnd events carrying the current sample
        /// indices, which puts the clamping interval into the measurement record.
        /// </summary>
        private void PerformClampingForShearSensor(ITester tester, MeasurementForce measurement, bool clamp)
        {
            if (tester.CurrentlyActiveSensorAssembly?.Sensor is IShearSensor)
            {
                tester.ReportProgressMethod(string.Format("{0} tool", clamp ? "Clamping" : "Unclamping"));

                AddMeasurementEvent(measurement, MeasurementEventType.ToolClampingStart, tester.GetCurrentIndex());
                tester.ClampTool(clamp);
                AddMeasurementEvent(measurement, MeasurementEventType.ToolClampingEnd, tester.GetCurrentIndex());
            }
        }
        /// <summary>
        /// Nulls the tester sensor and retries on NullingException. It converts NullTolerance to a
        /// fraction and optionally nulls the external gauge first. It derives a traced tolerance
        /// from the AD range in calibration mode or from the sensor maximum otherwise, and throws
        /// if neither sensor nor assembly is available outside calibration mode. An abort in
        /// progress ends the loop without nulling and without an exception.
        /// </summary>
        private void PerformNulling(ITester tester, ISensorAssembly sensorAssembly, string prefix)
        {

            int nrofretries = 0;

            nullToleranceFraction = NullTolerance * 0.01; // convert from percent in interval [0,100[ to fraction in interval [0, 1[

            if (EnableForceGaugeReadOut && NullForceGauge)
            {
                GetForceGaugeOutputService().PerformForceGaugeNulling(this);
            }

            // Calibration mode works in AD counts, so the range comes from the tester rather than
            // from a sensor, and no assembly is required.
            if (tester.CalibrationModeActive)         
            {
                // For example, NullTolerance 0.1 gives a fraction of 0.001; with a MaxADCount of
                // 10000 this is 0.001 × 0.45 × 10000 = 4.5 counts.
                nullToleranceForce = nullToleranceFraction * 0.45 * tester.MaxADCount;

                System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "AD mode: tolerances: Null : {0}", nullToleranceForce));
            }
            else if (sensorAssembly != null)
            {
                ISensor sensor = sensorAssembly.Sensor;


                if (sensor != null)
                {
                    // For example, a fraction of 0.001 and sensor.MaxValue 50 give 0.05 in the
                    // sensor's force units.
                    nullToleranceForce = nullToleranceFraction * sensor.MaxValue;
                    System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Force mode: tolerances: Null : {0}, sensor max: {1}",
                                                                  nullToleranceForce, sensor.MaxValue));
                }
                else
                {
                    throw new SensorNotAvailableException(string.Format("Sensor in sensor module '{0}' not defined", sensorAssembly.ToString()));
                }
            }
            else
            {
                throw new SensorAssemblyNotAvailableException("Sensor module not available");
            }

            // The progress text shows the tolerance divided by 100, that is as a fraction, while
            // the parameter itself is entered in percent.
            Utils.ReportProgress(prefix + string.Format(CultureInfo.InvariantCulture, "step {0}, null the sensor. Null time: {1}, Null tolerance: {2}",
                                                        ++stepIndex,
                                                        NullTime,
                                                        NullTolerance/ 100 ));

            while (true)
            {
                // Checked before each attempt, so an abort requested during retries stops the loop
                // at the next pass.
                if (tester.AbortInProgress)
                {
                    break;
                }


                try
                {
                    // Receives the fraction, not nullToleranceForce.
                    tester.NullSensorTimed(NullTime, nullToleranceFraction);

                    Utils.ReportProgress(prefix + string.Format("Nulling succeeded after {0} attempts", 1 + nrofretries));

                    break;
                }
                catch (NullingException e)
                {
                    // The pre-increment counts the current failure first. With NrOfRetriesForNull
                    // 2, failures 1 and 2 are retried, and failure 3 gives 3 > 2 and aborts with a
                    // message box and a CalibrationMethodExecutionException wrapping the nulling
                    // error.
                    if (++nrofretries > NrOfRetriesForNull)
                    {
                        Utils.MessageBoxImpl.MessageBoxShow(Resources.Error_nulling_problem_Calibration_will_be_aborted + Environment.NewLine + e.Message, false);
                        throw new CalibrationMethodExecutionException(Resources.Error_nulling_problem_Calibration_will_be_aborted, e);
                    }

                    // Reports the failed attempt without stopping, and the loop tries again.
                    Utils.HandleExpectedException(e, true, false);
                }
            }
        }

        /// <summary>
        /// Prepares the stages for a single axis: Z for pull sensors, Y for shear sensors. Without
        /// a sensor assembly, the max force passed is 0.
        /// </summary>
        private void PrepareStages(ITester tester, ISensorAssembly sensorAssembly, LinearAxis testAxis)
        {
            double maxforce = 0;

            if (sensorAssembly != null)
            {
                maxforce = sensorAssembly.MaxValue;
            }

            tester.PrepareStages(maxforce, // max force of the sensor,
                                 new LinearAxis[]
                                 {
                                     testAxis // direction Z or Y for shear sensor
                                 }, 
                                 false);
        }

        /// <summary>
        /// Performs the optional surface search, then clamping, then the move up to TestHeight. The
        /// Touchdown event is recorded before FindSurface starts. Shear parameters are checked
        /// against the assembly's max value when an assembly exists. An abort seen after
        /// FindSurface throws AbortedException, so no clamping follows. Clamping only happens for
        /// shear sensors. The HeightReached event is added whenever touchdown is enabled, even when
        /// TestHeight is 0 and no move takes place.
        /// </summary>
        private void PerformTouchdownAndClamping(ITester tester, ISensorAssembly sensorassembly, IMeasurement measurement, string prefix)
        {
            // Measure while moving down until sensor shows contact (activate touchdown and move with the given parameters)

            if (EnableTouchdown && TouchdownParameters != null)
            {
                Trace.WriteLine("Starting the touchdown for force gauge calibration.");

                // the touchdown signal is really the starting of the actual measurement
                measurement.AddMeasurementEvent(new MeasurementEvent
                {
                    SampleIndex = tester.GetCurrentIndex(),                  
                    Time = DateTime.Now,
                    MeasurementEventType = MeasurementEventType.Touchdown
                });

                if (sensorassembly != null)
                {
                    TouchdownParameters.AssertShearTouchdownParameters(sensorassembly.MaxValue, sensorassembly.Name);
                }

                tester.FindSurface(TouchdownParameters, CancellationToken.None);
                 
                if (tester.AbortInProgress)
                {
                    throw new AbortedException("Aborted", SharedClassesApplicationErrors.InternalErrorInvocationFailed);
                }
            }
            
            // If the currently active module contains a shear sensor, it needs to be clamped now
            PerformClampingForShearSensor(tester, measurement as MeasurementForce, true);
  
            // Move up to the configured test height with a correction for the clamp movement
            if (EnableTouchdown)
            {
                // A TestHeight of exactly 0 keeps the tool at the surface and skips the move and
                // its progress step.
                if (TestHeight != 0.0)
                {
                    Utils.ReportProgress(prefix + string.Format("step {0}, moving to test height", ++stepIndex));

                    tester.MoveToTestHeightWithClampDistanceCorrection(TestHeight, tester.SpeedToShearHeight); 
                }

                measurement.AddMeasurementEvent(new MeasurementEvent
                {
                    SampleIndex = tester.GetCurrentIndex(),
                    Time = DateTime.Now,
                    MeasurementEventType = MeasurementEventType.HeightReached
                });
            }

        }

        /// <summary>
        /// Reads the force sensor temperature and its AD value and stores both on the measurement,
        /// with a description and a sample index. A BogusTemperatureMeasurementException is handled
        /// as expected and adds no entry. SensorTemperature then keeps its earlier value, because
        /// the assignment never completes.
        /// </summary>
        public void AddSensorTemperatureToMeasurement(ITester tester, MeasurementForce measurement, string description)
        {
            try
            {
                measurement.SensorTemperature = tester.GetTemperatureOfForceSensor(out ushort temperatureAD, out uint sampleIndex);
                measurement.AddTemperatureEntry(new TemperatureEntry
                {
                    TemperatureInCelsius = measurement.SensorTemperature,
                    Time = DateTime.Now,     // This is not exact, because the temperature was not read exactly after the event was retrieved
                    Description = description,
                    TemperatureInADCounts = temperatureAD,
                    SampleIndex = sampleIndex
                });
            }
            catch (BogusTemperatureMeasurementException e)
            {
                Utils.HandleExpectedException(e, false, false);
            }
        }

        /// <summary>
        /// Lets the operator set the start and end positions with joysticks, after touchdown and
        /// clamping. Two OK/Cancel message boxes frame the steps, and after each OK the current raw
        /// position is stored. A Cancel sets exceptionmessage and skips the remaining steps; once
        /// both wrappers have returned, this leads to CalibrationMethodExecutionException. If a
        /// message box throws, the exception goes to Utils.HandleException and the step continues
        /// as if confirmed.
        /// </summary>
        private void DetermineStartAndEndPositionWithoutLiftDetection(ITester tester, IMeasurement measurement, ISensorAssembly sensorassembly, string prefix)
        {
            PerformTouchdownAndClamping(tester, sensorassembly, measurement, prefix);

            System.Diagnostics.Trace.WriteLine("Determine start and end position without lift detection, manual procedure.");
            FormatterForceToUserPreference formatforce = new FormatterForceToUserPreference();

            // Force range of the active assembly, shown in the end-position prompt in the user's
            // preferred unit.
            double maxforce = tester.CurrentlyActiveSensorAssembly.GetForceRange();

            string exceptionmessage = null; 

            // Joystick speed is capped at JoystickSpeed for the whole manual procedure, and
            // joysticks are enabled inside that cap.
            tester.WrapAroundSetMaxJoystickSpeed(JoystickSpeed, () =>
            {
            tester.WrapAroundEnabledJoyStick(() =>
            {
                {

                    // Marks in the sample stream where manual positioning begins;
                    // EndManualPosition closes the interval.
                    AddMeasurementEvent(measurement, MeasurementEventType.StartManualPosition, tester.GetCurrentIndex());

                    Utils.ReportProgress(prefix + string.Format(CultureInfo.InvariantCulture,
                                                             "step {0}, Manually use joysticks to set start position",
                                                             ++stepIndex));

                    // Runs on the UI thread. exceptionmessage is shared with the enclosing code
                    // through the closure, which is how a Cancel reaches the checks outside the
                    // dispatcher call.
                    WpfControlExtensions.Invoke( () => {
                        try
                        {
                            if (Utils.MessageBoxImpl.MessageBoxShow(_parentwindow, Resources.Determine_start_position_manually,
                                MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK) != MessageBoxResult.OK)
                            {
                                exceptionmessage = "Calibration canceled during pre-lift, start position not set";
                            }
                        }
                        catch (Exception e)
                        {
                            Utils.HandleException(e, false);
                        }
                    } );

                    // The start position is read only after OK, so it is wherever the operator
                    // left the tool.
                    if (exceptionmessage == null)
                    {
                        determinedMeasurementStartPosition = tester.GetPositionRaw(false, false);

                        Utils.ReportProgress(prefix + string.Format(CultureInfo.InvariantCulture,
                                                                         "step {0}, Start position set to: {1}",
                                                                         ++stepIndex,
                                                                         determinedMeasurementStartPosition));

                        // Records the sample index at which the start was fixed, before the
                        // operator moves on to the end position.
                        AddMeasurementEvent(measurement, MeasurementEventType.PrereturnPosition, tester.GetCurrentIndex());

                        Utils.ReportProgress(prefix + string.Format(CultureInfo.InvariantCulture,
                                                                        "step {0}, Manually use joysticks to set end position",
                                                                        ++stepIndex));

                        WpfControlExtensions.Invoke(() =>
                        {
                            try
                            {
                                if (Utils.MessageBoxImpl.MessageBoxShow(_parentwindow, String.Format(Resources.Determine_end_position_manually, formatforce.Convert(maxforce, typeof(string), null, UnitForcePreset.Culture), UnitForcePreset.UnitInBrackets),
                                    MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK) != MessageBoxResult.OK)
                                {
                                    exceptionmessage = "Calibration canceled during pre-lift, end position not set";
                                }
                            }
                            catch (Exception e)
                            {
                                Utils.HandleException(e, false);
                            }
                        } );
                
                         // Reached only when the start was set; a Cancel at the end prompt leaves
                         // the start stored but the end still unset.
                         if (exceptionmessage == null)
                        {
                            determinedMeasurementEndPosition = tester.GetPositionRaw(false, false);

                            Utils.ReportProgress(prefix + string.Format(CultureInfo.InvariantCulture,
                                                                        "step {0}, End positionset to: {1}",
                                                                        ++stepIndex,
                                                                        determinedMeasurementEndPosition));

                            AddMeasurementEvent(measurement, MeasurementEventType.EndManualPosition, tester.GetCurrentIndex());
                        }
                    }
                }
            });
            });

            // Thrown outside both wrappers, so both WrapAround calls complete before the error
            // propagates.
            if (exceptionmessage != null)
            {
                throw new CalibrationMethodExecutionException(exceptionmessage, SharedClassesApplicationErrors.CalibrationFailed);
            }
        }
        /// <summary>
        /// Runs one phase of the calibration. The common part logs the call, switches on
        /// calibration optimisation, disables tool protection outside calibration mode and records
        /// the start position. It then picks Z or Y, creates the measurement, disables null
        /// tracking, clears the graph, sets the sampling rate, prepares stages and nulls the sensor
        /// with a temperature entry before and after. A pre-lift then finds the start and end
        /// positions. A measurement run instead moves by the setpoint share of their distance,
        /// obtains the reference force and averages the tester samples.
        /// </summary>
        public IMeasurement Exec(ITester tester, IMeasurementUnit measurementUnit, bool prelift)
        {
            Utils45.LogFunctionCall(string.Format("{0}: {1}", nameof(prelift), prelift), GetType(), nameof(Exec));

            // Step numbers restart at 1 for every phase.
            stepIndex = 0;

            string prefix = "Force gauge calibration ";

            // Paired with OptimizeForCalibration(false) in the finally block.
            measurementUnit.OptimizeForCalibration(true);

            // Disable tool protection. Otherwise, movement is not possible at all. Only when calibration via AD-counts, no movement will take place.
            if (!tester.CalibrationModeActive)
            {
                // Outside calibration mode the tool moves, so protection is disabled here and its
                // limits are restored in the finally block.
                Utils.ReportProgress(prefix + string.Format(
                    "step {0}, Increase the tool protection limits appropriately", ++stepIndex));

                tester.DisableToolProtection();
            }

            // Stays true except when a pre-lift without lift detection reuses positions that are
            // already known. In that case the tool is not moved back at the end.
            bool resetfreelift = true;
            MeasurementForce measurement = null;

            Utils.ReportProgress(prefix + string.Format("step {0}, retrieve current position", ++stepIndex));
            // Read before the try block so the finally block can return here; the finally block
            // checks it for null before using it.
            Position startpos = tester.GetPositionRaw(false, false);

            try
            {
                if (tester.AbortInProgress)
                {
                    throw new AbortedException("Aborted", SharedClassesApplicationErrors.InternalErrorInvocationFailed);
                }

                Trace.WriteLine(string.Format("startPos = {0}", startpos));

                // Default axis for pull sensors; shear sensors switch to Y just below.
                var testAxis = LinearAxis.Z;

                // Determine test direction
                if (tester.CurrentlyActiveSensorAssembly?.Sensor is IShearSensor)
                {
                    testAxis = LinearAxis.Y;
                    Utils.ReportProgress(string.Format("Current sensor assembly contains a shear sensor. Test axis used is: {0}", testAxis));
                }
                else
                {
                    Utils.ReportProgress(string.Format("Current sensor assembly contains a pull sensor. Test axis used is: {0}", testAxis));
                }

                // The measurement records only the chosen test axis and starts at the position
                // read above.
                measurement = new MeasurementForce(tester, this, new List<LinearAxis> { testAxis }, DateTimeOffset.Now)
                {
                    StartPosition = startpos
                };

                Utils.ReportProgress(prefix + string.Format("step {0}, disable null tracking and clear force graph",
                                                             ++stepIndex));
                // Null tracking is switched off so it does not change the zero during calibration,
                // and the graph is cleared so the new measurement starts without earlier samples.
                tester.EnableNullTracking(false);
                tester.ForceGraphDataClear();

                Utils.ReportProgress(prefix + string.Format(
                    "step {0}, optimize sample frequency", ++stepIndex));
                var sensorAssembly = tester.CurrentlyActiveSensorAssembly;
                SetCalibrationSamplingRate(tester, sensorAssembly);

                if (tester.AbortInProgress)
                {
                    throw new AbortedException("Aborted", SharedClassesApplicationErrors.InternalErrorInvocationFailed);
                }
 
                // Runs after the sampling rate is set and before nulling, with the same axis that
                // the measurement records.
                PrepareStages(tester, sensorAssembly, testAxis);

                // Two temperature entries bracket the nulling step, labelled Before nulling and
                // After nulling.
                AddSensorTemperatureToMeasurement(tester, measurement, "Before nulling");

                PerformNulling(tester, sensorAssembly, prefix);

                AddSensorTemperatureToMeasurement(tester, measurement, "After nulling");


                if (prelift)
                {
                    if (EnableLiftDetection)
                    {
                        Trace.WriteLine("Lift detection enabled.");

                        try
                        {
                            // A first NoLiftDetectedException is handled and the search is
                            // repeated once; a second one leaves Exec through the finally block.
                            DetermineStartAndEndPositionDuringPreliftWithLiftDetection(tester,sensorAssembly, measurement, testAxis, startpos, prefix); 
                        }
                        catch (NoLiftDetectedException e)
                        {
                            Utils.HandleExpectedException(e, false, false);
                            DetermineStartAndEndPositionDuringPreliftWithLiftDetection(tester, sensorAssembly, measurement, testAxis, startpos, prefix);
                        }
                    }
                    else
                    {
                        Trace.WriteLine("Lift detection not enabled.");

                        // Manual positioning runs only if either position is missing. Otherwise
                        // the known positions are kept and the return moves in the finally block
                        // are skipped.
                        if (determinedMeasurementStartPosition == null || determinedMeasurementEndPosition == null)
                        {
                            DetermineStartAndEndPositionWithoutLiftDetection(tester, measurement, sensorAssembly, prefix);
                        }
                        else
                        {
                            resetfreelift = false;
                        }

                    }
                }
                else // Only when pre-lift is disabled
                {
                    // Require start and end position to be set
                    if (determinedMeasurementStartPosition == null || determinedMeasurementEndPosition == null)
                    {
                        // A measurement run needs both positions from an earlier pre-lift on this
                        // instance.
                        throw new CalibrationMethodExecutionException("No start or end position determined during pre-lift. Further calibration not possible");
                    }

                    FormatterLengthToUserPreference formatlength = new FormatterLengthToUserPreference();

                    Trace.WriteLine(string.Format("Determined start position: {0}, determined end position {1}.", determinedMeasurementStartPosition, determinedMeasurementEndPosition));

                    tester.EnableJoysticks(false, true); // disable manual joystick movement after prelift

                    tester.ForceGraphDataClear();

                    // Distance is end minus start, so its sign follows the direction of the
                    // detected or manual travel.
                    Position distance = Position.Subtract(determinedMeasurementEndPosition, determinedMeasurementStartPosition);
                    Trace.WriteLine(string.Format("Determined distance vector: {0}.", distance));

                    double MoveRelative=0.0;
                    double relativeStart = 0.0;

                    if (sensorAssembly?.Sensor is IShearSensor)
                    {
                        // For example, start y 0.010 and end y 0.016 give distance.y 0.006; with
                        // _setpoint 50 the move is 0.006 × 0.5 = 0.003 from the start y.
                        MoveRelative = distance.y * (_setpoint / 100);
                        relativeStart = determinedMeasurementStartPosition.y;

                        Trace.WriteLine(string.Format("Setpoint: {0} [%], Shear sensor, calculated relative start position (Y-axis): {1} {2}.", _setpoint, formatlength.Convert(relativeStart, typeof(string), null, UnitLengthPreset.Culture), 
                                                                                                                       UnitLengthPreset.UnitInBrackets));
                        Trace.WriteLine(string.Format("Setpoint: {0} [%], Shear sensor, relative test distance (Y-axis): {1} {2}.", _setpoint, formatlength.Convert(MoveRelative, typeof(string), null, UnitLengthPreset.Culture),
                                                                                                               UnitLengthPreset.UnitInBrackets));
                    }
                    else
                    {
                        // Same on Z for pull sensors: start z 0.020, end z 0.021 and setpoint 100
                        // give a move of 0.001, the full distance.
                        MoveRelative = distance.z * (_setpoint / 100);
                        relativeStart = determinedMeasurementStartPosition.z;

                        Trace.WriteLine(string.Format("Setpoint: {0} [%], Pull sensor, calculated relative start position (Z-axis): {1} {2}.", _setpoint, formatlength.Convert(relativeStart, typeof(string), null, UnitLengthPreset.Culture), 
                                                                                                                       UnitLengthPreset.UnitInBrackets));
                        Trace.WriteLine(string.Format("Setpoint: {0} [%], Pull sensor, relative test distance (Z-axis): {1} {2}.", _setpoint, formatlength.Convert(MoveRelative, typeof(string), null, UnitLengthPreset.Culture), 
                                                                                                                UnitLengthPreset.UnitInBrackets));
                    }
                    // Clamps again, because this run does not pass through
                    // PerformTouchdownAndClamping.
                    PerformClampingForShearSensor(tester, measurement, true);

                    // Z moves to the start height first, then the test axis moves to its start at
                    // ReturnToStartSpeed. For pull sensors, both moves target the same Z.
                    tester.LinearAxisMoveAbsolute(LinearAxis.Z, determinedMeasurementStartPosition.z);
                    Trace.WriteLine(string.Format("Tool free position: {0}", tester.GetPositionRaw(false, false)));

                    tester.LinearAxisMoveAbsolute(testAxis, relativeStart, ReturnToStartSpeed); // move to calibration start position
                    Trace.WriteLine(string.Format("Calibration start position: {0}", tester.GetPositionRaw(false, false)));

                    // The relative move at _moveSpeed covers the setpoint share of the distance,
                    // and WaitAfterMove milliseconds follow before any reading.
                    tester.LinearAxisMoveRelative(testAxis, MoveRelative, _moveSpeed);
                    Trace.WriteLine(string.Format("Calibration end position: {0}", tester.GetPositionRaw(false, false)));
                    System.Threading.Thread.Sleep(_waitAfterMove);
                    if (EnableForceGaugeReadOut)
                    {
                        // Gauge path: monitoring starts if a monitor exists, and the output
                        // service collects gauge readings into the list.
                        // TesterCalibrationMeasurements records tester samples for MeasurementTime
                        // and receives the same token source. After a 100 ms pause the readings,
                        // in newtons, are averaged into _comparer; with no readings, _comparer
                        // keeps its previous value.
                        forcegaugemonitorservice?.StartMonitoring(tester, _parentwindow, _weighset);
                        IForceGaugeOutputService forcegaugeoutputservice = GetForceGaugeOutputService();
                        using (CancellationTokenSource cts = new CancellationTokenSource())
                        {
                            CancellationToken forcegaugetoken = cts.Token;
                            List<ForceGaugeMeasurements> forcegaugemeasurements = new List<ForceGaugeMeasurements>();
                            forcegaugeoutputservice.PerformForceGaugeMeasurements(this, forcegaugemonitorservice, forcegaugetoken, forcegaugemeasurements, SelectedForceUnit);
                            new ForceOutputService().TesterCalibrationMeasurements(measurement, tester, MeasurementTime, cts);
                            Thread.Sleep(100);
                            if (forcegaugemeasurements.Count > 0)
                            {
                                _comparer = forcegaugemeasurements.Average(f => f.MeasurementInNewton);
                            }
                        }
                    }
                   else
                    {
                        // Manual path: the operator enters the gauge value and certificate in a
                        // dialog on the dispatcher. A null value or a cancel throws and ends the
                        // run through the finally block.
                        ViewModelForceGaugeInput vm
                            = new ViewModelForceGaugeInput(tester, this,measurement) { GaugeCertificateNr = this._weighset };
                        TaskServices.PerformInvokeDispatcherAction(
                            () =>
                            {
                                ViewForceGageInput dlg
                                            = new ViewForceGageInput() 
                                                { DataContext = vm, Owner = _parentwindow };

                                dlg.ShowDialog();
                            });

                        if (vm.Confirmed)
                        {
                            // The certificate entered in the dialog replaces the stored weight
                            // set, seeded from it just above.
                            vm.GetForceGaugeInput(out double? forcegaugevalue, out string weightset);

                            if (forcegaugevalue == null)
                            {
                                throw new CalibrationMethodExecutionException("Force gauge value input not correct. Calibration not possible", SharedClassesApplicationErrors.CalibrationFailed);
                            }
                            this._comparer = (double)forcegaugevalue;
                            _weighset = weightset;

                        }
                        else
                        {
                            throw new CalibrationMethodExecutionException("Force gauge value input canceled. Calibration will also be canceled", SharedClassesApplicationErrors.CalibrationFailed);
                        }
                    }
                    // Must precede the event searches below, which look for the TestEnd event in
                    // the finished measurement.
                    measurement.FinishMeasurement(tester);

                    // Samples between the Prelift and TestEnd events are averaged. If either event
                    // is missing, or no sample lies between them, MeasurementValue and the AD
                    // values stay as they were.
                    IMeasurementEvent strtmeasurement = measurement.MeasurementEvents.Find(e => e.MeasurementEventType == MeasurementEventType.Prelift);
                    IMeasurementEvent lastmeasurement = measurement.MeasurementEvents.Find(e => e.MeasurementEventType == MeasurementEventType.TestEnd);

                    if (strtmeasurement != null && lastmeasurement != null)
                    {
                        // Both bounds are inclusive, so samples at exactly the Prelift and TestEnd
                        // indices are part of the average.
                        List<ForceGraphData> forcegraphdata = measurement.MeasurementSamples.FindAll(f => f.Index >= strtmeasurement.SampleIndex && f.Index <= lastmeasurement.SampleIndex);

                        if (forcegraphdata?.Count > 0)
                        {
                            // In calibration mode the raw AD average is also the measurement
                            // value; otherwise the averaged force is used.
                            MeasurementADCValue = forcegraphdata.Average(g => g.RawForceCounts);
                            TemperatureADCValue = measurement.SensorTemperatureADC;
                            if (tester.CalibrationModeActive)
                            {
                                MeasurementValue = MeasurementADCValue;
                            }
                            else
                            {
                                MeasurementValue = forcegraphdata.Average(g => g.Force);
                            }
                        }
                    }

            
                }
            }
            finally
            {
                // Cleanup order: joysticks off during the return moves, then the return moves,
                // calibration optimisation off, tool protection limits restored outside
                // calibration mode, and joysticks back on.
                tester.EnableJoysticks(false, true);

                if (resetfreelift)
                {
                    // Returns to the determined start at MoveSpeed without P motion or
                    // concentricity correction.
                    if (determinedMeasurementStartPosition != null)
                    {
                        tester.GotoPosition(new PositionWithEnabledAxes(determinedMeasurementStartPosition)
                        {
                            MoveP = false,
                            ApplyConcentricityCorrection = false
                        },
                                    new Velocity { x = MoveSpeed, y = MoveSpeed, z = MoveSpeed });

                    }

                    // Then X and Y go back to the original position, and only after that Z, so
                    // lateral travel happens at the current height before the final vertical move.
                    if (startpos != null)
                    {
                        tester.GotoPosition(new PositionWithEnabledAxes(startpos)
                        {
                            MoveX = true,
                            MoveY = true,
                            MoveZ = false,
                            MoveP = false,
                            ApplyConcentricityCorrection = false
                        },
                                    new Velocity { x = ReturnToStartSpeed, y = ReturnToStartSpeed, z = ReturnToStartSpeed });

                        tester.GotoPosition(new PositionWithEnabledAxes(startpos)
                        {
                            MoveX = false,
                            MoveY = false,
                            MoveZ = true,
                            MoveP = false,
                            ApplyConcentricityCorrection = false
                        },
                                    new Velocity { x = ReturnToStartSpeed, y = ReturnToStartSpeed, z = ReturnToStartSpeed }); 
                    }
                }

                // Undoes the calibration optimisation switched on at the start of Exec.
                if (measurementUnit != null)
                {
                    measurementUnit.OptimizeForCalibration(false);
                }

                // Reset the tool protection
                if (!tester.CalibrationModeActive) 
                {
                    tester.SetToolProtectionLimits(false, true, null);
                }

                // Joysticks end up enabled whether the phase finished, failed or was cancelled.
                tester.EnableJoysticks(true, true);
            }

            return measurement;
        }


        #endregion

        /// <summary>
        /// Left empty; nothing in this method depends on the force range.
        /// </summary>
        public override void InitializeForceRangeDependenciesToDefault(double forceRange)
        {
        }

        /// <summary>
        /// Left empty; no parameter is reset here.
        /// </summary>
        public override void ResetParameters()
        {
        }

        /// <summary>
        /// Sample with zero force, converted from gram-force.
        /// </summary>
        public override IMethod GetSampleMethod()
        {
            return GetSampleMethod("Force gauge calibration", SiUnitsBase.FromGramForce(0));
        }

        /// <summary>
        /// Sample with nulling over 1.0 at 0.1 % tolerance, five retries, a 1.0 measurement time
        /// and lift detection off, but with default lift detection parameters for the given force.
        /// Speeds, heights and serial settings keep their field defaults.
        /// </summary>
        public IMethod GetSampleMethod(string name, double force)
        {
            return  new MethodForceGaugeCalibration
            {
                Name = name,
                LimitForce = 0,
                Destructive = false,
                EnableReturnToStartPosition = false,
                NullTime = 1.0,
                NullTolerance = 0.1,
                NrOfRetriesForNull = 5,
                MeasurementTime = 1.0,
                EnableLiftDetection = false,
                LiftDetection = LiftDetectionParameters.GetDefaultLiftDetectionParameters(force)
            };
        }

        /// <summary>
        /// Returns an empty list, so no ready-made variants are offered.
        /// </summary>
        public override List<IMethod> GetSampleMethods()
        {
            return new List<IMethod>();
        }

        /// <summary>
        /// Accepts every sensor.
        /// </summary>
        public override bool IsSensorSuitable(ISensor sensor)
        {
            return true; 
        }

        public override bool HasPositiveTestDirection()
        {
            // Always true, matching the single test direction used by Exec.
            return true; // force gauge calibration has a positive test direction only
        }

        #region IRequiresPrelift
        /// <summary>
        /// These explicit interface members forward unchanged to the base class.
        /// </summary>
        void IMethodCalibration.SetParentWindow(Window parent)
        {
            base.SetParentWindow(parent);
        } 

        void IMethodCalibration.Prepare(string weightset, double setpoint, double factor)
        {
            base.Prepare(weightset, setpoint, factor);
        }

        void IMethodCalibration.GetComparerAndWeighset(out double comparer, out string weighset, out double factor)
        {
            base.GetComparerAndWeighset(out comparer, out weighset, out factor);
        }
        #endregion

        #region XML parsing methods
        /// <summary>
        /// Reads child elements until the closing Method element, then verifies the result
        /// definitions and returns. Doubles are parsed with the invariant culture, matching
        /// WriteXml. Unknown element names are handed to ReadXMLElement, and the old names
        /// NrofRetriesforNull and SearchDistance map to current properties.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                        case nameof(NullTime):
                            NullTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;

                        case nameof(NullTolerance):
                            NullTolerance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;

                        case nameof(NrOfRetriesForNull):
                        case "NrofRetriesforNull": // for backwards compatibility
                            NrOfRetriesForNull = int.Parse(reader.ReadString());
                            break;

                            case nameof(MeasurementTime):
                                MeasurementTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            // Old values are parsed and dropped; a malformed value still throws.
                            case "EnableMove": // for backwards compatibility, don't use anymore
                                bool.Parse(reader.ReadString());
                                break;

                            case "MoveDistance": // for backwards compatibility, don't use anymore
                                double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case "SearchDistance": // for backwards compatibility, don't use anymore
                            case nameof(SearchDistanceDuringPrelift):
                                SearchDistanceDuringPrelift = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case nameof(SearchSpeedDuringPrelift):
                                SearchSpeedDuringPrelift = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case nameof(MoveSpeed):
                                MoveSpeed = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case nameof(JoystickSpeed):
                                JoystickSpeed = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case nameof(ReturnToStartSpeed):
                                ReturnToStartSpeed = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case nameof(WaitAfterMove):
                                WaitAfterMove = int.Parse(reader.ReadString());
                                break;

                            case nameof(EnableLiftDetection):
                                EnableLiftDetection = bool.Parse(reader.ReadString());
                                break;

                            // LiftDetection reads its own nested content from the same reader.
                            case nameof(LiftDetection):
                                LiftDetection = new LiftDetectionParameters();
                                LiftDetection.ReadXml(reader);
                                break;

                        case nameof(EnableTouchdown):
                            EnableTouchdown = bool.Parse(reader.ReadString());
                            break;

                        case nameof(TouchdownParameters):
                            // Reads with type information, as written by XmlWriteWithTypeInfo. Any
                            // other ITouchdownParameters implementation becomes null through the
                            // as cast.
                            var touchdownParameter = reader.Read<ITouchdownParameters>();
                            TouchdownParameters = touchdownParameter as TouchdownParameters;
                            break;

                        case nameof(TestHeight):
                            TestHeight = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;
                        case nameof(EnableForceGaugeReadOut):
                            EnableForceGaugeReadOut = bool.Parse(reader.ReadString());
                            break;
                        case nameof(ForceGaugeOutputType):
                            // The enum name must match a member exactly, as written by ToString in
                            // WriteXml; otherwise Enum.Parse throws.
                            ForceGaugeOutputType = (ForceGaugeOutputType)Enum.Parse(typeof(ForceGaugeOutputType), reader.ReadString());
                            break;
                        case nameof(ComPort):
                            ComPort = reader.ReadString();
                            break;
                        case nameof(BaudRate):
                            BaudRate = int.Parse(reader.ReadString());
                            break;
                        case nameof(StopBits):
                            StopBits = (StopBits)Enum.Parse(typeof(StopBits), reader.ReadString());
                            break;
                        case nameof(Parity):
                            Parity = (Parity)Enum.Parse(typeof(Parity), reader.ReadString());
                            break;
                        case nameof(DataBits):
                            DataBits = int.Parse(reader.ReadString());
                            break;
                        case nameof(NullForceGauge):
                            NullForceGauge = bool.Parse(reader.ReadString());
                            break;

                        case nameof(SelectedForceUnit):
                            SelectedForceUnit = (EnUnitQuantity)Enum.Parse(typeof(EnUnitQuantity), reader.ReadString());
                            break;
                        default:
                                ReadXMLElement(reader.Name, reader);
                                break;
                        }

                        break;

                    // Only the Method end tag stops the loop; other end tags are passed over.
                    case XmlNodeType.EndElement:
                        switch (reader.Name)
                        {
                            case "Method":
                                this.VerifyTestResultDefinitions();
                                return;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Writes the base settings first, then this class's fields. Doubles use the round-trip R
        /// format with the invariant culture, so ReadXml restores the same values.
        /// TouchdownParameters and LiftDetection are written only when present.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            writer.WriteElementString(nameof(NullTime), NullTime.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(NullTolerance), NullTolerance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(NrOfRetriesForNull), NrOfRetriesForNull.ToString());
            writer.WriteElementString(nameof(MeasurementTime), MeasurementTime.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(SearchDistanceDuringPrelift), SearchDistanceDuringPrelift.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(SearchSpeedDuringPrelift), SearchSpeedDuringPrelift.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(WaitAfterMove), WaitAfterMove.ToString());
            writer.WriteElementString(nameof(MoveSpeed), MoveSpeed.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(JoystickSpeed), JoystickSpeed.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(ReturnToStartSpeed), ReturnToStartSpeed.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(EnableLiftDetection), EnableLiftDetection.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(EnableTouchdown), EnableTouchdown.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(EnableForceGaugeReadOut), EnableForceGaugeReadOut.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(ForceGaugeOutputType), ForceGaugeOutputType.ToString());
            writer.WriteElementString(nameof(ComPort), ComPort);
            writer.WriteElementString(nameof(BaudRate), BaudRate.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(StopBits), StopBits.ToString());
            writer.WriteElementString(nameof(Parity), Parity.ToString());
            writer.WriteElementString(nameof(DataBits), DataBits.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(NullForceGauge), NullForceGauge.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(SelectedForceUnit), SelectedForceUnit.ToString());

            // Absent parameters write no element, so ReadXml leaves TouchdownParameters as it was.
            if (TouchdownParameters != null)
            {
                XmlUtils.XmlWriteWithTypeInfo(writer, nameof(TouchdownParameters), TouchdownParameters);
            }

            writer.WriteElementString(nameof(TestHeight), TestHeight.ToString("R", CultureInfo.InvariantCulture));

            // Write lift detection parameters
            if (LiftDetection != null)
            {
                // The nested element name matches the ReadXml case that hands the reader to
                // LiftDetection.ReadXml.
                writer.WriteStartElement(nameof(LiftDetection));
                LiftDetection.WriteXml(writer);
                writer.WriteEndElement();
            }
                
        }
        #endregion XML parsing methods

        #region equality methods
        /// <summary>
        /// Compares the base part first, then each setting in turn. LiftDetection null on both
        /// sides counts as equal. TouchdownParameters goes through the static object.Equals, which
        /// also treats two nulls as equal.
        /// </summary>
        public bool Equals(MethodForceGaugeCalibration other)
        {
            if (!base.Equals(other)) { return false; }

            if (EnableLiftDetection != other.EnableLiftDetection) { return false; }

            if (SearchDistanceDuringPrelift != other.SearchDistanceDuringPrelift) { return false; }

            if (SearchSpeedDuringPrelift != other.SearchSpeedDuringPrelift) { return false; }

            // Exactly one side null means not equal; two non-null objects are compared by their
            // own Equals.
            if ((LiftDetection == null && other.LiftDetection != null))
            { return false; }

            if ((LiftDetection != null && other.LiftDetection == null))
            { return false; }

            if ((LiftDetection != null && other.LiftDetection != null))
            {
                if (!LiftDetection.Equals(other.LiftDetection))
                { return false; }
            }

            if (NullTime != other.NullTime)
            { return false; }

            if (NullTolerance != other.NullTolerance)
            { return false; }

            if (NrOfRetriesForNull != other.NrOfRetriesForNull)
            { return false; }

            if (MoveSpeed != other.MoveSpeed)
            { return false; }

            if (JoystickSpeed != other.JoystickSpeed)
            { return false; }

            if (ReturnToStartSpeed != other.ReturnToStartSpeed)
            { return false; }

            if (WaitAfterMove != other.WaitAfterMove)
            { return false; }

            if (MeasurementTime != other.MeasurementTime)
            { return false; }

            if (EnableTouchdown != other.EnableTouchdown)
            { return false; }

            if (TestHeight != other.TestHeight)
            { return false; }

            if (EnableForceGaugeReadOut != other.EnableForceGaugeReadOut)
            { return false; }

            if (ForceGaugeOutputType != other.ForceGaugeOutputType)
            { return false; }

            if (ComPort != other.ComPort)
            { return false; }

            if (BaudRate != other.BaudRate)
            { return false; }

            if (StopBits != other.StopBits)
            { return false; }

            if (Parity != other.Parity)
            { return false; }

            if (DataBits != other.DataBits)
            { return false; }
            if (NullForceGauge != other.NullForceGauge)
            { return false; }

            if (!Equals(TouchdownParameters, other.TouchdownParameters))
            { return false; }

            if (SelectedForceUnit != other.SelectedForceUnit)
            { return false; }

            return true;
        }

        /// <summary>
        /// Checks the type, then runs the typed comparison; a null argument returns false through
        /// the is test.
        /// </summary>
        public override bool Equals(object other)
        {
            if (!(other is MethodForceGaugeCalibration))
            { return false; }

            return Equals((MethodForceGaugeCalibration)other);
        }

        /// <summary>
        /// XORs the base hash with the hash of each compared setting, so equal objects produce
        /// equal hashes. TouchdownParameters contributes only when present.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode() ^
                       EnableLiftDetection.GetHashCode() ^
                       SearchDistanceDuringPrelift.GetHashCode() ^
                       SearchSpeedDuringPrelift.GetHashCode() ^
                       LiftDetection.GetHashCode() ^
                       NullTime.GetHashCode() ^
                       NullTolerance.GetHashCode() ^
                       NrOfRetriesForNull.GetHashCode() ^
                       MoveSpeed.GetHashCode() ^
                       JoystickSpeed.GetHashCode() ^
                       ReturnToStartSpeed.GetHashCode() ^
                       WaitAfterMove.GetHashCode() ^
                       MeasurementTime.GetHashCode() ^
                       EnableTouchdown.GetHashCode() ^
                       TestHeight.GetHashCode() ^
                       EnableForceGaugeReadOut.GetHashCode() ^
                       ForceGaugeOutputType.GetHashCode() ^
                       ComPort.GetHashCode() ^
                       BaudRate.GetHashCode() ^
                       DataBits.GetHashCode() ^
                       Parity.GetHashCode() ^
                       StopBits.GetHashCode() ^
                       NullForceGauge.GetHashCode() ^
                       SelectedForceUnit.GetHashCode();

            if (TouchdownParameters != null)
            {
                hash ^= TouchdownParameters.GetHashCode();
            }


            return hash;
        }
        #endregion

        #region ToString()

        /// <summary>
        /// Builds a multi-line summary with non-breaking spaces after the colons. Touchdown details
        /// appear only when touchdown is enabled and parameters exist. Lift detection details
        /// appear only when lift detection is enabled. Serial details appear only when read-out is
        /// enabled: Chatillon shows the port settings, and other types show the force unit.
        /// </summary>
        public override string ToString()
        {
            FormatterLengthToUserPreference formatlength = new FormatterLengthToUserPreference();
            FormatterForceToUserPreference formatforce = new FormatterForceToUserPreference();

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Return to start position speed  :\u00A0{0} {1}",
                                        formatlength.Convert(ReturnToStartSpeed, typeof(string), null, UnitLengthPreset.Culture).ToString(),
                                       UnitLengthPreset.UnitInBrackets + "/" + UnitTimePreset.UnitInBrackets));

            sb.AppendLine("Pre-lift settings");

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Enable touchdown                :\u00A0{0}", EnableTouchdown));

            // The test height is listed whenever touchdown is enabled, even if no parameters
            // exist.
            if (EnableTouchdown)
            {
                if (TouchdownParameters != null)
                {
                       sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Landing force                   :\u00A0{0} {1}",
                                                      formatforce.Convert(TouchdownParameters.LandingForce, typeof(string), null, UnitForcePreset.Culture),
                                                      UnitForcePreset.UnitInBrackets));

                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Max. landing distance           :\u00A0{0} {1}",
                                                    formatlength.Convert(TouchdownParameters.MaxDistanceFindSurface, typeof(string), null, UnitLengthPreset.Culture),
                                                    UnitLengthPreset.UnitInBrackets));

                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Landing speed                   :\u00A0{0} [{1}/{2}]",
                                                    formatlength.Convert(TouchdownParameters.LandingSpeed, typeof(string), null, UnitLengthPreset.Culture),
                                                    UnitLengthPreset.Unit, UnitTimePreset.Unit));
                    
                }

                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Test height                     :\u00A0{0} {1}",
                                            formatlength.Convert(TestHeight, typeof(string), null, UnitLengthPreset.Culture).ToString(),
                                           UnitLengthPreset.UnitInBrackets));
            }

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Enable lift detection           :\u00A0{0}", EnableLiftDetection));
            if (EnableLiftDetection)
            {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Search distance                 :\u00A0{0} {1}",
                                            formatlength.Convert(SearchDistanceDuringPrelift, typeof(string), null, UnitLengthPreset.Culture).ToString(),
                                           UnitLengthPreset.UnitInBrackets));

                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Search speed                    :\u00A0{0} {1}",
                                            formatlength.Convert(SearchSpeedDuringPrelift, typeof(string), null, UnitLengthPreset.Culture).ToString(),
                                           UnitLengthPreset.UnitInBrackets + "/" + UnitTimePreset.UnitInBrackets));

                // Append the lift detection parameters
                if (LiftDetection != null)
                {
                    sb.AppendLine(LiftDetection.ToString());
                }
            }
            else
            {
                sb.AppendLine();    // because this would have been the lift settings header
            }
            // Append the common parameters

            sb.AppendLine("Lift settings");

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Null\u00A0time\u00A0                      :\u00A0{0} [s]", NullTime));

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Null\u00A0tolerance\u00A0[of\u00A0range]       :\u00A0{0} [%]", NullTolerance));

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Nr.\u00A0of\u00A0retries\u00A0for\u00A0null         :\u00A0{0}",
                                        NrOfRetriesForNull));

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Movement speed                  :\u00A0{0} {1}",
                                       formatlength.Convert(MoveSpeed, typeof(string), null, UnitLengthPreset.Culture).ToString(),
                                       UnitLengthPreset.UnitInBrackets + "/" + UnitTimePreset.UnitInBrackets));

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Joystick speed                  :\u00A0{0} {1}",
                                       formatlength.Convert(JoystickSpeed, typeof(string), null, UnitLengthPreset.Culture).ToString(),
                                       UnitLengthPreset.UnitInBrackets + "/" + UnitTimePreset.UnitInBrackets));

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Wait after move                 :\u00A0{0} [ms]",
                                       WaitAfterMove));

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Measurement\u00A0Time                :\u00A0{0} [s]", MeasurementTime));



            sb.AppendLine();    // empty line
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Enable force gauge read out     :\u00A0{0}", EnableForceGaugeReadOut));
            // Read-out settings are listed only when read-out is on, since Exec uses them only
            // then.
            if (EnableForceGaugeReadOut)
            {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Comport  \u00A0                      :\u00A0{0}", ComPort));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Force gauge type                :\u00A0{0}", ForceGaugeOutputType));

                if (ForceGaugeOutputType == ForceGaugeOutputType.Chatillon)
                {
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Baudrate \u00A0                      :\u00A0{0} [baud]", BaudRate));
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Databits \u00A0                      :\u00A0{0} [bits]", DataBits));
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Stopbits \u00A0                      :\u00A0{0} [bits]", StopBits));
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Parity   \u00A0                      :\u00A0{0}", Parity));
                }
                else
                {
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "SelectedForceUnit   \u00A0           :\u00A0{0}", SelectedForceUnit));
                }
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Null force gauge                :\u00A0{0}", NullForceGauge));
            }
            return sb.ToString();
        }

        #endregion

        #region IMethodContainsCalibrationMeasurements

        /// <summary>
        /// Creates the measurement type that Exec also builds for this method.
        /// </summary>
        public override IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset startdatetime)
        {
            return new MeasurementForce(tester, method, axes, startdatetime);
        }

        /// <summary>
        /// Values filled at the end of a measurement run; they keep their previous values when no
        /// samples were averaged.
        /// </summary>
        double? IMethodContainsCalibrationMeasurements.MeasurementValue => base.MeasurementValue;

        double? IMethodContainsCalibrationMeasurements.MeasurementADCValue => base.MeasurementADCValue;

        double? IMethodContainsCalibrationMeasurements.TemperatureADCValue => base.TemperatureADCValue;

     
        
        #endregion
      
    }

}
