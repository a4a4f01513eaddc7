/*
 * Holds the observable state of a measurement unit. Nearly every property stores a new value only
 * when it differs from the current one and then raises a named property-changed notification, so
 * bound views refresh once per real change. Some properties bypass their backing field: they read
 * from an external touchdown provider, the persisted application settings, or the rotational axis.
 * Version and build-time thresholds and a set of EventWaitHandle fields are held here as instance
 * state. Both constructors funnel into DeferredCtor, and the static constructor calls
 * UpgradeUserSettings once before any instance or static member is used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SigmaInterfaces;
using System.Threading;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;
using System.Xml.Schema;
using WELRORA.CondorSigma;
using WELRORA.TesterInterface;
using WELRORA.ImageStoreImpl;
using WELRORA.UtilsManaged45;
using System.Linq;
using WELRORA.SensorAssemblies;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// handles the measurement unit
    /// </summary>
    public sealed partial class MU : BaseMU, IHasMaintenanceTasks, ILightController, IMeasurementUnit, IMuCommandParser, ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView, IRotatingAxisControl, IXmlSerializable, IEquatable<MU>, IFrontEndCommunicator, ISelfStorable, ISanityCheckTemperature, IAngleProvider
    {
        #region data

        /// <summary>
        /// Build-time thresholds kept as fixed dates. They are readonly, so each instance gets them
        /// at construction and they cannot be reassigned later.
        /// </summary>
        readonly System.DateTime minimumBuildTimeClampCurrent = new System.DateTime(2012, 3, 16);
        readonly System.DateTime minimumBuildTimeForAllDigital = new System.DateTime(2012, 5, 14);
        readonly System.DateTime minimumBuildTimeLightChannels = new System.DateTime(2013, 2, 28);
        readonly System.DateTime minimumBuildHysterisCompensation = new System.DateTime(2013, 3, 25);
        readonly System.DateTime minimumBuildTimeGetShearHeightClampEncoderCounter = new System.DateTime(2013, 3, 25);
        /// <summary>
        /// Version thresholds. System.Version treats unspecified components as -1, so new
        /// Version(5, 3) compares less than new Version(5, 3, 0) and less than new Version(5, 3,
        /// 5008). Keep the number of components in mind when comparing against a firmware version
        /// that reports a build number.
        /// </summary>
        readonly System.Version version_5_3 = new System.Version(5, 3);
        readonly System.Version minimumVersionMoveBetweenSensors = new System.Version(5, 3);
        readonly System.Version minimumVersionMoveAbsPositionExtended = new System.Version(5, 3, 5008);
        readonly System.Version minimumVersionEnableAxis = new System.Version(5, 4, 5199);
        /// <summary>
        /// Same value as minimumVersionRecommended but public. Readers outside the class can see
        /// the bearing threshold, while only this class can replace it.
        /// </summary>
        public System.Version MinimumVersionRotationBearing { get; private set; } = new System.Version(5, 5, 5553);
        readonly System.Version minimumVersionSetTouchdownTestPin = new System.Version(5, 9, 6255);
        readonly System.Version minimumVersionSetTouchdownAvgShearHeightClampCurrent = new System.Version(5, 9, 6255);
        readonly System.DateTime BuildTimeGetTestPin = new System.DateTime(2012, 8, 28);
        readonly System.Version minimumVersionRecommended = new System.Version(5, 5, 5553);
        readonly System.Version minimumVersionSolvedRmuReadPositioningTwice = new System.Version(5, 12, 7185);

        /// <summary>
        /// Orchestrates temperature monitoring
        /// </summary>
        public IMonitorTemperature MonitorTemperatureImpl { get; private set; } = new WELRORA.BaseClasses.MonitorTemperature();

        /// <summary>
        /// Events start out null until a handler subscribes, so any code that raises them must
        /// tolerate having no subscribers.
        /// </summary>
        public event EventHandler<ActiveSensorAssemblyChangedEventArgs> ActiveSensorAssemblyChanged;
        public event System.EventHandler<TouchdownSensorFiredEventArgs> TouchdownOccurred;
        public event EventHandler<MuStateChangedChangedEventArgs> StateChanged;

        public bool TouchdownProviderMeasuresClampDistance
        {
            // Evaluated on every read rather than cached, so it follows whatever
            // UseExternalTouchdownProvider currently decides.
            get { return this.UseExternalTouchdownProvider(); }
        }

        /// <summary>
        /// Semaphores
        /// </summary>
        EventWaitHandle eventMotionAborted;
        /// <summary>
        /// These wait handles start as null references. Each one must be created before any thread
        /// waits on it or signals it.
        /// </summary>
        EventWaitHandle waitReadyReceivedPositionIndexActiveSensor;
        EventWaitHandle waitReadyInitialize;
        EventWaitHandle waitReadyToolProtectUpperLimit;
        EventWaitHandle waitReadyBuildTimeEventReceived;
        EventWaitHandle waitReadyToolClamped;
        EventWaitHandle waitReadyHoming;
        EventWaitHandle waitReadyMoveAbsPositionRotational;
        EventWaitHandle waitReadyReceivedSensorState;
        EventWaitHandle waitReadyReceivedEepromState;
        EventWaitHandle waitReadyPushEepromData;
        EventWaitHandle waitReadyRebuildCache;
        EventWaitHandle waitReadyReceivedFrontEndRegisterValue;
        EventWaitHandle waitReadyReceivedSensorTemperature;
        EventWaitHandle waitReadyCalibrationRun;
        EventWaitHandle waitReadyTouchdownSensorADC;
        EventWaitHandle waitReadySensorOutputAnalog;
        EventWaitHandle waitReadySensorOutputDigital;
        EventWaitHandle waitReadyGetTestPin;
        EventWaitHandle waitReadyGetShearHeightClampEncoderCounter;
        EventWaitHandle waitReadyGetTouchdownSensorRange;
        EventWaitHandle waitReadyGeneric;
        EventWaitHandle waitReadyGetPosition;

        /// <summary>
        /// Image store tied to the configuration image. It is held for the lifetime of the
        /// instance.
        /// </summary>
        private ImageStoreImpl.ImageStoreImpl imageStoreConfigImage;
        private bool initializing;
        private bool configurationRead;
        /// <summary>
        /// Internal rather than private, so other types in the same assembly can read or set the
        /// shipped version.
        /// </summary>
        internal System.Version versionShipped;

        /// <summary>
        /// Fixed tolerance of 0.25. Being const, its value is compiled directly into every use site
        /// in this assembly.
        /// </summary>
        private const double maxDifferenceTouchdownSensorLimit = 0.25;
        private bool tooBusy;
        internal string pathNewestFirmware;
        /// <summary>
        /// Starts false for every new instance. It is internal, so other types in the assembly can
        /// set it once a touchdown test has run.
        /// </summary>
        internal bool TouchdownFunctionalityTested = false;

        /// <summary>
        /// Last raw A/D count and analog value of the sensor output, kept between readings.
        /// </summary>
        private ushort _lastSensorOutputADCount;
        private double _lastSensorOutputAnalog;

        private bool _disposed;
        private bool monitorTouchdownSensorOutput;
        private bool inProductionMode;
        /// <summary>
        /// Starts at -1, which no array index can equal. Any first real position index, including
        /// 0, therefore compares as different from the last reported one.
        /// </summary>
        private int _lastSensorPositionIndexReportedToUpperLayers = -1;
        /// <summary>
        /// Starts as SensorId.UnKnown until a real position is known.
        /// </summary>
        internal SensorId sensorPosition = SensorId.UnKnown;

        #endregion

        #region temperature

        /// <summary>
        /// cache the previous TemperatureState to determine the warming direction (towards operating or back to standby)
        /// </summary>
        private TemperatureState previousTemperatureState;

        #endregion

        /// <summary>
        /// Optional collaborators. While null, members that check them, such as ToolClamped, fall
        /// back to the MU's own fields.
        /// </summary>
        private IExternalTouchdownProvider externalTouchdownProvider;

        private IClampingProvider externalClampingProvider;

        private ISlowSpeedModeProvider slowSpeedModeProvider;

        #region ITooManyTemperatureChangesDetector

        private TemperatureState _temperatureState;
        public TemperatureState TemperatureState
        {
            get { return _temperatureState; }
            private set
            {
                // Only a real change stores the value and raises the notification. Assigning the
                // same state twice raises nothing.
                if (_temperatureState != value)
                {
                    _temperatureState = value;
                    OnPropertyChanged("TemperatureState");
                }
            }
        }

        /// <summary>
        /// Unlike TemperatureState, this has a public setter, so callers outside the class can
        /// switch temperature monitoring support on or off for the selected sensor.
        /// </summary>
        private bool _selectedSensorSupportsMonitoringTemperature;
        /// <summary>
        /// whether the selected sensor has an nvm at all, so the <see cref="MU"/> can monitor temperature at all
        /// </summary>
        public bool SelectedSensorSupportsMonitoringTemperature
        {
            get
            {
                return _selectedSensorSupportsMonitoringTemperature;
            }
            set
            {
                if (_selectedSensorSupportsMonitoringTemperature != value)
                {
                    _selectedSensorSupportsMonitoringTemperature = value;
                    OnPropertyChanged("SelectedSensorSupportsMonitoringTemperature");
                }
            }
        }

        private bool _monitorTemperature;
        /// <summary>
        /// Only the in-memory flag lives here. It raises its own change notification and is
        /// independent of the MonitorTemperatureImpl object.
        /// </summary>
        [XmlIgnore]
        public bool MonitorTemperature
        {
            get
            {
                return _monitorTemperature;

            }
            set
            {
                if (_monitorTemperature != value)
                {
                    _monitorTemperature = value;
                    OnPropertyChanged("MonitorTemperature");
                }
            }
        }

        /// <summary>
        /// A System.Threading.Timer, so its callback runs on a thread-pool thread rather than the
        /// UI thread.
        /// </summary>
        private Timer monitorTemperatureTimer;

        /// <summary>
        /// fires when <see cref="MaySensorMoveDown"/> changes.
        /// </summary>
        public event EventHandler<SensorMayMoveDownEventArgs> SensorMayMoveDownStateChanged;

        #endregion

        #region misc properties

        /// <summary>
        /// Reports 0 when no rotational axis has been assigned, instead of throwing.
        /// </summary>
        public double Angle => AxisP?.Angle ?? 0;

        public string Type
        {
            get
            {
                // The class is sealed, so this returns the same type name for every instance.
                return this.GetType().Name;
            }
        }
        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            // There is no equality check here. Every assignment raises the notification, even when
            // the same name is assigned again.
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        private System.DateTime _buildTime;
        public System.DateTime BuildTime
        {
            get
            {
                return _buildTime;
            }
            set
            {
                if (_buildTime != value)
                {
                    _buildTime = value;
                    OnPropertyChanged("BuildTime");
                }
            }
        }

        private bool _continuouslyUpdateSensorOutputs;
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

        private bool _headRotationChecked;
        [XmlIgnore]
        public bool HeadRotationChecked
        {
            get
            {
                return _headRotationChecked;
            }
            set
            {
                if (_headRotationChecked != value)
                {
                    _headRotationChecked = value;
                    OnPropertyChanged("HeadRotationChecked");
                }
            }
        }

        private System.DateTime _manufacturingDate;
        public System.DateTime ManufacturingDate
        {
            get
            {
                return _manufacturingDate;
            }
            set
            {
                if (_manufacturingDate != value)
                {
                    _manufacturingDate = value;
                    OnPropertyChanged("ManufacturingDate");
                }
            }
        }

        private EnRmuUserData _userdata;
        public EnRmuUserData UserData
        {
            get
            {
                return _userdata;
            }
            private set
            {
                if (_userdata != value)
                {
                    _userdata = value;
                    OnPropertyChanged("UserData");
                }
            }
        }

        /// <summary>
        /// 0 is the sentinel for an uninitialized hysteresis compensation, so a stored value of 0
        /// cannot be told apart from never having been set.
        /// </summary>
        private const ushort hysteresisCompensationNotInitialized = 0;
        private ushort _hysteresisCompensation = hysteresisCompensationNotInitialized;
        public ushort HysteresisCompensation
        {
            get
            {
                return _hysteresisCompensation;
            }
            set
            {
                if (_hysteresisCompensation != value)
                {
                    _hysteresisCompensation = value;
                    OnPropertyChanged("HysteresisCompensation");
                }
            }
        }


        private ushort _clampEncoderCounter;
        public ushort ClampEncoderCounter
        {
            get
            {
                return _clampEncoderCounter;
            }
            // Private setter: only this class updates the encoder counter, while outside code can
            // only read and observe it.
            private set
            {
                if (_clampEncoderCounter != value)
                {
                    _clampEncoderCounter = value;
                    OnPropertyChanged("ClampEncoderCounter");
                }
            }
        }
        #endregion

        #region refrence stuff

        private ObservableCollection<MuReferenceSegment> _referenceSegments;
        public ObservableCollection<MuReferenceSegment> ReferenceSegments
        {
            get
            {
                return _referenceSegments;
            }
            set
            {
                // This compares references. Replacing the whole collection notifies, but adding or
                // removing segments only raises the collection's own change events.
                if (_referenceSegments != value)
                {
                    _referenceSegments = value;
                    OnPropertyChanged("ReferenceSegments");
                }
            }
        }

        #endregion

        #region head rotation related

        private HeadRotationPositionDetectFlag _headRotationPositionDetectFlag;
        public HeadRotationPositionDetectFlag HeadRotationPositionDetectFlag
        {
            get
            {
                return _headRotationPositionDetectFlag;
            }
            set
            {
                if (_headRotationPositionDetectFlag != value)
                {
                    _headRotationPositionDetectFlag = value;
                    OnPropertyChanged("HeadRotationPositionDetectFlag");
                }
            }
        }

        private HeadRotationBearing _headRotationBearing;
        public HeadRotationBearing HeadRotationBearing
        {
            get
            {
                return _headRotationBearing;
            }
            set
            {
                if (_headRotationBearing != value)
                {
                    _headRotationBearing = value;
                    OnPropertyChanged("HeadRotationBearing");
                }
            }
        }

        #endregion

        #region clamping current check

        /// <summary>
        /// Starts at the same value as the constant maxMaxI2tClampCurrent. The public setter can
        /// later change it to any double.
        /// </summary>
        private double _maxI2tClampCurrent = 2.64;
        private const double maxMaxI2tClampCurrent = 2.64;

        public double MaxI2tClampCurrent
        {
            get
            {
                return _maxI2tClampCurrent;
            }
            set
            {
                if (_maxI2tClampCurrent != value)
                {
                    _maxI2tClampCurrent = value;
                    OnPropertyChanged("MaxI2tClampCurrent");
                }
            }
        }

        #endregion

        #region sensor assembly support

        public WELRORA.CondorSigma.SensorAssembly[] SensorAssemblies
        {
            get
            {
                return _sensorAssemblies;
            }
            set
            {
                // Reference comparison on the array. Swapping an element inside the same array
                // raises no notification; only assigning a new array does.
                if (_sensorAssemblies != value)
                {
                    _sensorAssemblies = value;
                    OnPropertyChanged("SensorAssemblies");
                }
            }
        }

        /// <summary>
        /// Explicit interface view that builds a new array on each access, so changes to the
        /// returned array do not affect SensorAssemblies.
        /// </summary>
        ISensorAssembly[] IMeasurementUnit.SensorAssemblies => SensorAssemblies.Cast<ISensorAssembly>()?.ToArray();

        public ISensorAssembly ActiveSensorAssembly
        {
            get
            {
                // Returns the assembly only for an index inside the array. For example, with three
                // assemblies, index 2 returns the third one, while index 3 or -1 returns null; a
                // null array also returns null.
                if (PositionIndexActiveSensor >= 0 && SensorAssemblies != null && PositionIndexActiveSensor < SensorAssemblies.Length)
                {
                    return SensorAssemblies[PositionIndexActiveSensor];
                }
                return null;
            }
        }

        /// <summary>
        /// Defaults to false, so sensor selection includes rotation unless a caller sets this flag.
        /// </summary>
        private bool _selectSensorWithoutRotation;
        /// <summary>
        /// if selecting a sensor, this flag indicates whether to select a sensor assembly with(false) or without (true) rotation
        /// </summary>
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

        private WELRORA.CondorSigma.SensorAssembly[] _sensorAssemblies;
        private ImageStoreForSensorAssembly[] imageStoreSensorAssemblies;

        #endregion

        private bool _rotationalFlagPositionChecked;
        /// <summary>
        /// whether the head-rotation-to-head-use-sensor check was already done
        /// </summary>
        [XmlIgnore]
        public bool RotationalFlagPositionChecked
        {
            get
            {
                return _rotationalFlagPositionChecked;
            }
            set
            {
                if (_rotationalFlagPositionChecked != value)
                {
                    _rotationalFlagPositionChecked = value;
                    OnPropertyChanged("RotationalFlagPositionChecked");
                }
            }
        }

        private string _activeSensorName;
        [XmlIgnore]
        public string ActiveSensorName
        {
            get
            {
                return _activeSensorName;
            }
            set
            {
                if (_activeSensorName != value)
                {
                    _activeSensorName = value;
                    OnPropertyChanged("ActiveSensorName");
                }
            }
        }

        [XmlIgnore]
        public double LightIntensity
        {
            get
            {
                // Backed by Settings.Default rather than a field. The value is shared by every MU
                // instance in the process and survives only if the settings are saved.
                return Settings.Default.LightIntensity;
            }
            set
            {
                if (Settings.Default.LightIntensity != value)
                {
                    Settings.Default.LightIntensity = value;
                    OnPropertyChanged("LightIntensity");
                }
            }
        }

        [XmlIgnore]
        public bool AskConfirmationPriorToSensorSelection { get; set; }

        [XmlIgnore]
        public bool WhenOptimizingForCalibrationSwitchOffPAxis
        {
            get
            {
                // Also stored in Settings.Default. The equality check keeps repeated assignments
                // of the same value from raising notifications.
                return Settings.Default.WhenOptimizingForCalibrationSwitchOffPAxis;
            }
            set
            {
                if (Settings.Default.WhenOptimizingForCalibrationSwitchOffPAxis != value)
                {
                    Settings.Default.WhenOptimizingForCalibrationSwitchOffPAxis = value;
                    OnPropertyChanged("WhenOptimizingForCalibrationSwitchOffPAxis");
                }
            }
        }

        private bool _testPin;
        [XmlIgnore]
        public bool TestPin
        {
            get
            {
                return _testPin;
            }
            set
            {
                if (_testPin != value)
                {
                    _testPin = value;
                    OnPropertyChanged("TestPin");
                }
            }
        }

        /// <summary>
        /// Measured value kept alongside touchdownLimitSollWert. The comparison result is published
        /// separately through TouchdownLimitIstWertDiffersTooMuchFromSollWert.
        /// </summary>
        private double _touchdownLimitIstWert;
        [XmlIgnore]
        public double TouchdownLimitIstWert
        {
            get
            {
                return _touchdownLimitIstWert;
            }
            set
            {
                if (_touchdownLimitIstWert != value)
                {
                    _touchdownLimitIstWert = value;
                    OnPropertyChanged("TouchdownLimitIstWert");
                }
            }
        }

        /// <summary>
        /// Private with no property or notification, so only this class sets or reads the reference
        /// value.
        /// </summary>
        private double touchdownLimitSollWert;

        private bool _touchdownLimitIstWertDiffersTooMuchFromSollWert;
        /// <summary>
        /// The setter is public here, whereas the matching tool-protect flag below has a private
        /// setter.
        /// </summary>
        public bool TouchdownLimitIstWertDiffersTooMuchFromSollWert
        {
            get
            {
                return _touchdownLimitIstWertDiffersTooMuchFromSollWert;
            }
            set
            {
                if (_touchdownLimitIstWertDiffersTooMuchFromSollWert != value)
                {
                    _touchdownLimitIstWertDiffersTooMuchFromSollWert = value;
                    OnPropertyChanged("TouchdownLimitIstWertDiffersTooMuchFromSollWert");
                }
            }
        }

        private double _toolProtectUpperLimitIstWert;
        public double ToolProtectUpperLimitIstWert
        {
            get
            {
                return _toolProtectUpperLimitIstWert;
            }
            set
            {
                if (_toolProtectUpperLimitIstWert != value)
                {
                    _toolProtectUpperLimitIstWert = value;
                    OnPropertyChanged("ToolProtectUpperLimitIstWert");
                }
            }
        }

        private double toolProtectUpperLimitSollWert;

        /// <summary>
        /// Private setter: only this class can decide that the tool-protect limits differ too much.
        /// </summary>
        private bool _toolProtectUpperLimitIstWertDiffersTooMuchFromSollWert;
        public bool ToolProtectUpperLimitIstWertDiffersTooMuchFromSollWert
        {
            get
            {
                return _toolProtectUpperLimitIstWertDiffersTooMuchFromSollWert;
            }
            private set
            {
                if (_toolProtectUpperLimitIstWertDiffersTooMuchFromSollWert != value)
                {
                    _toolProtectUpperLimitIstWertDiffersTooMuchFromSollWert = value;
                    OnPropertyChanged("ToolProtectUpperLimitIstWertDiffersTooMuchFromSollWert");
                }
            }
        }

        private bool _tpDetectionEnabled;
        [XmlIgnore]
        public bool TPDetectionEnabled
        {
            get
            {
                return _tpDetectionEnabled;
            }
            set
            {
                if (_tpDetectionEnabled != value)
                {
                    _tpDetectionEnabled = value;
                    OnPropertyChanged("TPDetectionEnabled");
                }
            }
        }

        private bool _tdDetectionEnabled;
        [XmlIgnore]
        public bool TDDetectionEnabled
        {
            get
            {
                return _tdDetectionEnabled;
            }
            set
            {
                if (_tdDetectionEnabled != value)
                {
                    _tdDetectionEnabled = value;
                    OnPropertyChanged("TDDetectionEnabled");
                }
            }
        }

        /// <summary>
        /// Nullable so that null can mean no clamp command sent yet, which is distinct from an
        /// unclamp (false) having been sent.
        /// </summary>
        private bool? _lastClampSent = null;
        private bool _toolClamped;

        [XmlIgnore]
        public bool ToolClamped
        {
            get
            {
                // When an external touchdown provider is in use and present, the clamp state comes
                // from that provider and the local field is ignored.
                if (UseExternalTouchdownProvider() && externalTouchdownProvider != null)
                {
                    return externalTouchdownProvider.ToolClamped;
                }
                return _toolClamped;
            }
            set
            {
                // Assigning while an external provider is active throws
                // TouchdownCircuitRelatedException, with the calling member's name in the message.
                // The check applies only when the provider reference is non-null.
                if (UseExternalTouchdownProvider() && externalTouchdownProvider != null)
                {
                    var msg = Utils45.GetNameOfCallingFunction() + " should not be - SET - when using an externalTouchdownProvider.";
                    throw new TouchdownCircuitRelatedException(msg);
                }
                if (_toolClamped != value)
                {
                    _toolClamped = value;
                    OnPropertyChanged("ToolClamped");
                }
            }
        }

        private bool _headClamped;

        /// <summary>
        /// Head rotation clamp as the MU last reported it (HeadRotationClamped event).
        /// </summary>
        [XmlIgnore]
        public bool HeadClamped
        {
            get
            {
                return _headClamped;
            }
            set
            {
                if (_headClamped != value)
                {
                    _headClamped = value;
                    OnPropertyChanged("HeadClamped");
                }
            }
        }

        private int _positionIndexActiveSensor;

        [XmlIgnore]
        public int PositionIndexActiveSensor
        {
            // Zero-based index into SensorAssemblies, which ActiveSensorAssembly uses for its
            // lookup.
            get
            {
                return _positionIndexActiveSensor;
            }
            set
            {
                if (_positionIndexActiveSensor != value)
                {
                    _positionIndexActiveSensor = value;
                    OnPropertyChanged("PositionIndexActiveSensor");
                }
            }
        }

        [XmlIgnore]
        public int HumanPositionIndexActiveSensor
        {
            get
            {
                // One-based form for display. Index 0 shows as 1 and index 2 as 3. It raises no
                // notification of its own when the index changes.
                return 1 + PositionIndexActiveSensor;
            }
        }

        private bool _mustBeHomed;
        [XmlIgnore]
        public bool MustBeHomed
        {
            get
            {
                return _mustBeHomed;
            }
            // Private setter, so only this class can demand or clear homing.
            private set
            {
                if (_mustBeHomed != value)
                {
                    _mustBeHomed = value;
                    OnPropertyChanged("MustBeHomed");
                    // A real change raises both the property notification and the state-changed
                    // event, passing the new MustBeHomed value.
                    FireStateChangedEvent(MustBeHomed);
                }
            }
        }

        private bool _surfaceDetectedLatch;
        [XmlIgnore]
        public bool SurfaceDetectedLatch
        {
            get
            {
                return _surfaceDetectedLatch;
            }
            // A public setter, so callers can reset the latch as well as set it.
            set
            {
                if (_surfaceDetectedLatch != value)
                {
                    _surfaceDetectedLatch = value;
                    OnPropertyChanged("SurfaceDetectedLatch");
                }
            }
        }

        private bool referenced;

        /// <summary>
        /// The backing field is public. Writing to it directly skips the change notification that
        /// the property setter raises.
        /// </summary>
        public SensorStateClass[] _sensorStateClasses;
        [XmlIgnore]
        public SensorStateClass[] SensorStateClasses
        {
            get
            {
                return _sensorStateClasses;
            }
            private set
            {
                if (_sensorStateClasses != value)
                {
                    _sensorStateClasses = value;
                    OnPropertyChanged("SensorStateClasses");
                }
            }
        }

        [XmlIgnore]
        public IAxisRotational AxisP { get; private set; }

        private bool _hasPAxis;
        public bool HasPAxis
        {
            get
            {
                return _hasPAxis;
            }
            // Private setter: the presence of the P axis is decided only inside this class.
            private set
            {
                if (_hasPAxis != value)
                {
                    _hasPAxis = value;
                    OnPropertyChanged("HasPAxis");
                }
            }
        }

        private bool _hasTDSensor;
        public bool HasTDSensor
        {
            get
            {
                return _hasTDSensor;
            }

            // Private setter: only this class records whether a touchdown sensor is present.
            private set
            {
                if (_hasTDSensor != value)
                {
                    _hasTDSensor = value;
                    OnPropertyChanged("HasTDSensor");
                }
            }
        }

        public int MaxNrOfSensorAssemblies
        {
            get
            {
                // Forwards to MaxNrOfAssemblies and adds no logic of its own.
                return MaxNrOfAssemblies;
            }
        }

        /// <summary>
        /// new Version() yields 0.0, which compares lower than any of the thresholds above until a
        /// real firmware version is assigned. != on Version compares values, not references.
        /// </summary>
        private Version _versionFirmware = new System.Version();
        [XmlIgnore]
        public Version VersionFirmware
        {
            get
            {
                return _versionFirmware;
            }
            set
            {
                if (_versionFirmware != value)
                {
                    _versionFirmware = value;
                    OnPropertyChanged("VersionFirmware");
                }
            }
        }

        private double _touchdownSensorForceMin;
        /// <summary>
        /// Lower bound of the touchdown sensor force range, paired with TouchdownSensorForceMax.
        /// The setter does not check that min stays below max.
        /// </summary>
        public double TouchdownSensorForceMin
        {
            get
            {
                return _touchdownSensorForceMin;
            }
            set
            {
                if (_touchdownSensorForceMin != value)
                {
                    _touchdownSensorForceMin = value;
                    OnPropertyChanged("TouchdownSensorForceMin");
                }
            }
        }

        private double _touchdownSensorForceMax;
        public double TouchdownSensorForceMax
        {
            get
            {
                return _touchdownSensorForceMax;
            }
            set
            {
                if (_touchdownSensorForceMax != value)
                {
                    _touchdownSensorForceMax = value;
                    OnPropertyChanged("TouchdownSensorForceMax");
                }
            }
        }

        private RMUState _rmuState;
        [XmlIgnore]
        public RMUState RMUState
        {
            get
            {
                return _rmuState;
            }
            // Only a changed state raises the notification, so watchers see each transition once.
            set
            {
                if (_rmuState != value)
                {
                    _rmuState = value;
                    OnPropertyChanged("RMUState");
                }
            }

        }

        private MUerrorEnums _lastError;
        [XmlIgnore]
        public MUerrorEnums LastError
        {
            get
            {
                return _lastError;
            }
            // Stores the last error code; LastErrorMsg holds the matching text separately. The two
            // are set independently, so they can briefly disagree.
            set
            {
                if (_lastError != value)
                {
                    _lastError = value;
                    OnPropertyChanged("LastError");
                }
            }
        }

        private string _lastErrorMsg;
        [XmlIgnore]
        public string LastErrorMsg
        {
            get
            {
                return _lastErrorMsg;
            }
            set
            {
                if (_lastErrorMsg != value)
                {
                    _lastErrorMsg = value;
                    OnPropertyChanged("LastErrorMsg");
                }
            }
        }

        private bool _headRotationClampOpto;
        [XmlIgnore]
        public bool HeadRotationClampOpto
        {
            get
            {
                return _headRotationClampOpto;
            }
            set
            {
                if (_headRotationClampOpto != value)
                {
                    _headRotationClampOpto = value;
                    OnPropertyChanged("HeadRotationClampOpto");
                }
            }
        }

        private bool _shearHeightClampOpto;
        [XmlIgnore]
        public bool ShearHeightClampOpto
        {
            get
            {
                return _shearHeightClampOpto;
            }
            set
            {
                if (_shearHeightClampOpto != value)
                {
                    _shearHeightClampOpto = value;
                    OnPropertyChanged("ShearHeightClampOpto");
                }
            }
        }

        /// <summary>
        /// Shear height clamp current, with a change notification on each new value.
        /// </summary>
        private double _shearHeightClampCurrent;
        [XmlIgnore]
        public double ShearHeightClampCurrent
        {
            get
            {
                return _shearHeightClampCurrent;
            }
            set
            {
                if (_shearHeightClampCurrent != value)
                {
                    _shearHeightClampCurrent = value;
                    OnPropertyChanged("ShearHeightClampCurrent");
                }
            }
        }

        /// <summary>
        /// Supply voltage readings. The double comparison in each setter is exact, so any tiny
        /// change in a reading raises a notification.
        /// </summary>
        private double _powerSupply12V;
        [XmlIgnore]
        public double PowerSupply12V
        {
            get
            {
                return _powerSupply12V;
            }
            set
            {
                if (_powerSupply12V != value)
                {
                    _powerSupply12V = value;
                    OnPropertyChanged("PowerSupply12V");
                }
            }
        }

        private double _powerSupply48V;
        [XmlIgnore]
        public double PowerSupply48V
        {
            get
            {
                return _powerSupply48V;
            }
            set
            {
                if (_powerSupply48V != value)
                {
                    _powerSupply48V = value;
                    OnPropertyChanged("PowerSupply48V");
                }
            }
        }

        private double _touchdownSensorOutputVoltage;
        /// <summary>
        /// Property name differs from its backing field name, so look up the field by the
        /// property's own code rather than by name.
        /// </summary>
        [XmlIgnore]
        public double TouchdownSensorVoltage
        {
            get
            {
                return _touchdownSensorOutputVoltage;
            }
            set
            {
                if (_touchdownSensorOutputVoltage != value)
                {
                    _touchdownSensorOutputVoltage = value;
                    OnPropertyChanged("TouchdownSensorVoltage");
                }
            }
        }

        /// <summary>
        /// Raw A/D count of the touchdown sensor, kept next to the converted voltage.
        /// </summary>
        private ushort _touchdownSensorADCount;
        [XmlIgnore]
        public ushort TouchdownSensorADCount
        {
            get
            {
                return _touchdownSensorADCount;
            }
            set
            {
                if (_touchdownSensorADCount != value)
                {
                    _touchdownSensorADCount = value;
                    OnPropertyChanged("TouchdownSensorADCount");
                }
            }
        }

        /// <summary>
        /// One enable flag per light channel, each with its own notification.
        /// </summary>
        private bool _lightChannel0Enabled;
        [XmlIgnore]
        public bool LightChannel0Enabled
        {
            get
            {
                return _lightChannel0Enabled;
            }
            set
            {
                if (_lightChannel0Enabled != value)
                {
                    _lightChannel0Enabled = value;
                    OnPropertyChanged("LightChannel0Enabled");
                }
            }
        }

        private bool _lightChannel1Enabled;
        [XmlIgnore]
        public bool LightChannel1Enabled
        {
            get
            {
                return _lightChannel1Enabled;
            }
            set
            {
                if (_lightChannel1Enabled != value)
                {
                    _lightChannel1Enabled = value;
                    OnPropertyChanged("LightChannel1Enabled");
                }
            }
        }

        private bool _inBetween2Sensors;
        public bool InBetween2Sensors
        {
            get
            {
                return _inBetween2Sensors;
            }
            // Private setter: only this class decides whether the head rests between two sensors.
            private set
            {
                if (_inBetween2Sensors != value)
                {
                    _inBetween2Sensors = value;
                    OnPropertyChanged("InBetween2Sensors");
                }
            }
        }

        #region move to default sensor position behavior

        private bool _enableRotateToSetSensorPositionAfterPark;
        /// <summary>
        /// Together with SensorPositionAfterPark, this holds the rotate-after-park choice and the
        /// target position. Both are plain notifying properties with no range check on the
        /// position.
        /// </summary>
        public bool EnableRotateToSetSensorPositionAfterPark
        {
            get
            {
                return _enableRotateToSetSensorPositionAfterPark;
            }
            set
            {
                if (_enableRotateToSetSensorPositionAfterPark != value)
                {
                    _enableRotateToSetSensorPositionAfterPark = value;
                    OnPropertyChanged("EnableRotateToSetSensorPositionAfterPark");
                }
            }
        }

        private int _sensorPositionAfterPark;
        public int SensorPositionAfterPark
        {
            get
            {
                return _sensorPositionAfterPark;
            }
            set
            {
                if (_sensorPositionAfterPark != value)
                {
                    _sensorPositionAfterPark = value;
                    OnPropertyChanged("SensorPositionAfterPark");
                }
            }
        }

        #endregion

        public bool OptimizedForCameraPosition
        {
            get
            {
                // Mirrors InBetween2Sensors and raises no notification of its own, so bind to
                // InBetween2Sensors to see changes.
                return InBetween2Sensors;
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification.
        /// </summary>
        public bool RunningInAutomation { get; set; }

        /// <summary>
        /// Each maintenance test object has a private setter, so only this class can replace it.
        /// </summary>
        private MaintenanceTouchdownSensorElectricalTest1 _maintenanceTouchdownSensorElectricalTest1;
        [XmlIgnore]
        public MaintenanceTouchdownSensorElectricalTest1 MaintenanceTouchdownSensorElectricalTest1
        {
            get
            {
                return _maintenanceTouchdownSensorElectricalTest1;
            }
            private set
            {
                if (_maintenanceTouchdownSensorElectricalTest1 != value)
                {
                    _maintenanceTouchdownSensorElectricalTest1 = value;
                    OnPropertyChanged("MaintenanceTouchdownSensorElectricalTest1");
                }
            }
        }

        private MaintenanceTouchdownSensorElectricalTest2 _maintenanceTouchdownSensorElectricalTest2;
        [XmlIgnore]
        public MaintenanceTouchdownSensorElectricalTest2 MaintenanceTouchdownSensorElectricalTest2
        {
            get
            {
                return _maintenanceTouchdownSensorElectricalTest2;
            }
            private set
            {
                if (_maintenanceTouchdownSensorElectricalTest2 != value)
                {
                    _maintenanceTouchdownSensorElectricalTest2 = value;
                    OnPropertyChanged("MaintenanceTouchdownSensorElectricalTest2");
                }
            }
        }

        private MaintenanceTouchdownSensorMechanicalTest1 _maintenanceTouchdownSensorMechanicalTest1;
        [XmlIgnore]
        public MaintenanceTouchdownSensorMechanicalTest1 MaintenanceTouchdownSensorMechanicalTest1
        {
            get
            {
                return _maintenanceTouchdownSensorMechanicalTest1;
            }
            private set
            {
                if (_maintenanceTouchdownSensorMechanicalTest1 != value)
                {
                    _maintenanceTouchdownSensorMechanicalTest1 = value;
                    OnPropertyChanged("MaintenanceTouchdownSensorMechanicalTest1");
                }
            }
        }

        private MaintenanceTouchdownSensorMechanicalTest2 _maintenanceTouchdownSensorMechanicalTest2;

        [XmlIgnore]
        public MaintenanceTouchdownSensorMechanicalTest2 MaintenanceTouchdownSensorMechanicalTest2
        {
            get
            {
                return _maintenanceTouchdownSensorMechanicalTest2;
            }
            private set
            {
                if (_maintenanceTouchdownSensorMechanicalTest2 != value)
                {
                    _maintenanceTouchdownSensorMechanicalTest2 = value;
                    OnPropertyChanged("MaintenanceTouchdownSensorMechanicalTest2");
                }
            }
        }

        private MaintenanceTouchdownSensorMechanicalTest3 _maintenanceTouchdownSensorMechanicalTest3;

        [XmlIgnore]
        public MaintenanceTouchdownSensorMechanicalTest3 MaintenanceTouchdownSensorMechanicalTest3
        {
            get
            {
                return _maintenanceTouchdownSensorMechanicalTest3;
            }
            private set
            {
                if (_maintenanceTouchdownSensorMechanicalTest3 != value)
                {
                    _maintenanceTouchdownSensorMechanicalTest3 = value;
                    OnPropertyChanged("MaintenanceTouchdownSensorMechanicalTest3");
                }
            }
        }

        [XmlIgnore]
        public List<MaintenanceTaskWithDuration> MaintenanceTasksWithDuration
        {
            get
            {
                // Builds a new list on every read, containing exactly ElectricalTest2,
                // MechanicalTest1 and MechanicalTest2. ElectricalTest1 and MechanicalTest3 are not
                // included, and a test that has not been assigned appears as a null entry.
                return new List<MaintenanceTaskWithDuration>()
                {
                    MaintenanceTouchdownSensorElectricalTest2
                    , MaintenanceTouchdownSensorMechanicalTest1
                    , MaintenanceTouchdownSensorMechanicalTest2
                };
            }
        }

        /// <summary>
        /// Converts the three duration tasks to IMaintenanceTask on each read; the result is a
        /// fresh list every time.
        /// </summary>
        [XmlIgnore]
        public List<IMaintenanceTask> MaintenanceTasks => MaintenanceTasksWithDuration.ConvertAll(x => (IMaintenanceTask)x);

        private double _temperature;
        [XmlIgnore]
        public double Temperature
        {
            get
            {
                return _temperature;
            }
            // Private setter: only this class updates the temperature reading.
            private set
            {
                if (_temperature != value)
                {
                    _temperature = value;
                    OnPropertyChanged("Temperature");
                }
            }
        }

        static MU()
        {
            // Runs once per application domain, before the first MU is created or any static
            // member is used, so the user settings are upgraded before any instance reads
            // Settings.Default.
            UpgradeUserSettings();
        }


        #region version specific behavior

        /// <summary>
        /// Internal flag that other types in the assembly can set to mark the active assembly's
        /// settings as changed.
        /// </summary>
        internal bool activeSensorAssemblySettingsDirty;

        #endregion

        /// <summary>
        /// Timeout in seconds for rotating between two sensors, as the trailing unit comment
        /// states.
        /// </summary>
        private const double timeoutTimeRotationBetweenToSensors = 30; //[s]

        /// <summary>
        /// Converter for the external diode temperature. It stays null until it is assigned.
        /// </summary>
        private WELRORA.SigmaInterfaces.ITemperatureConverter temperatureConverterExternalDiode;

        #region received data

        /// <summary>
        /// Last values read back from the front-end registers. It stays null until a reply has been
        /// stored.
        /// </summary>
        private ushort[] _lastFrontEndRegisterValuesReceived;
        #endregion

        #region public methods

        public MU()
        {
            // Both constructors end in DeferredCtor, so setup lives in one place whether or not a
            // data sender is given.
            DeferredCtor();
        }

        /// <summary>
        /// Passes the data sender to BaseMU first; DeferredCtor runs only after the base
        /// constructor has finished.
        /// </summary>
        public MU(IDataSender dataSender) : base(dataSender)
        {
            DeferredCtor();
        }

        #endregion
    }
}
