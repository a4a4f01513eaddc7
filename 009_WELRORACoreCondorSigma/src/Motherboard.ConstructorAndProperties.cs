/*
 * Sets up Motherboard's static state, default data and bindable properties. The static constructor
 * creates trace switches, upgrades user settings and warns when factory-only settings are on.
 * InitDataStructs fills in instance defaults: motion control, light channels, PID parameters,
 * image stores, named stage positions and camera offsets. It then tries to load a tool-to-camera
 * offset map from the XY table map directory and falls back to a freshly initialised map.
 * Properties with a backing field or setting raise PropertyChanged only on a real change; numbers
 * and strings compare by value, lists and objects by reference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WELRORA.UtilsManaged45;
using WELRORA.MoveApi;
using System.Xml.Serialization;
using System.Xml;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.ImageStoreImpl;
using WELRORA.MeasurementUnitInterface;
using System.Security.Cryptography;
using System.Windows;
using System.Linq;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Class for communication with motherboard for testerl.
    /// </summary>
    public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, WELRORA.UtilsManaged.IDataSender, WELRORA.PluggableDeviceFactory.IPluggableDevice, WELRORA.SigmaInterfaces.IBasicPluggableDeviceClass, WELRORA.SigmaInterfaces.IDeviceWithCommandsForFlashingEeprom, WELRORA.UtilsManaged.IXmlSerializableConfiguration, WELRORA.SigmaInterfaces.INameProvider, System.Xml.Serialization.IXmlSerializable, IEquatable<Motherboard>, WELRORA.SigmaInterfaces.ISensorController, System.ComponentModel.INotifyPropertyChanged, WELRORA.SigmaInterfaces.IClampingProvider, IDisposable
    {
        #region public constructors

        /// <summary>
        /// Runs once per process, before the first Motherboard is created or any static member is
        /// used. Any exception escaping here would make the type unusable
        /// (TypeInitializationException), so failures are handled inside.
        /// </summary>
        static Motherboard()
        {
            // The first switch's display name keeps the "ts" prefix while the others drop it.
            // Configuration files must use these exact strings to turn a switch on.
            tsLogThreads = new TraceSwitch("tsLogThreads", "");
            tslogDumpOfIncomingData = new TraceSwitch("logDumpOfIncomingData", string.Empty);
            tsLogTesterCommandsAndEvents = new TraceSwitch("logTesterCommandsAndEvents", string.Empty);
            tsTesterConfiguration = new TraceSwitch("logTesterConfiguration", string.Empty);
            tsTesterPositioningCommands = new TraceSwitch("logTesterPositioningCommands", string.Empty);
            try
            {
                // Errors from upgrading user settings are logged and swallowed, so the settings
                // checks below still run on whatever values Settings.Default then holds.
                UpgradeUserSettings();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            // When FactoryMode is set, only its warning is reported and the method returns early.
            // The ProgramAll3ImagesWhenRunningFromBootloaderLocation check is then skipped, so a
            // maintainer sees at most one of the two warnings per start.
            if (Settings.Default.FactoryMode)
            {
                // Reported with Warning severity, so startup is not stopped; the message embeds
                // the current value through string interpolation.
                Utils.ReportError(new CoreCondorSigmaException($"FactoryMode = {Settings.Default.FactoryMode}, please change this", ApplicationErrors.FactoryModeIsSet) { ErrorSeverity = WELRORA.UtilsManaged.ErrorSeverity.Warning });
                return;
            }

            if (Settings.Default.ProgramAll3ImagesWhenRunningFromBootloaderLocation)
            {
                Utils.ReportError(new CoreCondorSigmaException($"ProgramAll3ImagesWhenRunningFromBootloaderLocation = {Settings.Default.ProgramAll3ImagesWhenRunningFromBootloaderLocation}, please change this", ApplicationErrors.FactoryModeIsSet) { ErrorSeverity = WELRORA.UtilsManaged.ErrorSeverity.Warning });
            }
        }
        #endregion

        #region private members
        /// <summary>
        /// Instance stopwatch, created stopped; each Motherboard has its own timer.
        /// </summary>
        private readonly Stopwatch stopWatch = new Stopwatch();
        /// <summary>
        /// Starts at 1.0, a neutral value for a multiplication factor.
        /// </summary>
        private double positionTimeoutMultiplicatonFactorDueToPid = 1.0;
        internal readonly DateTime minimumBuildTime4ZeroPoint = new DateTime(2012, 6, 18);
        private readonly DateTime minimumBuildTime4SeparatedStopCriteria = new DateTime(2012, 9, 11, 15, 0, 0);
        private readonly DateTime minimumBuildTimeMultiSegmentedCalibration = new DateTime(2012, 8, 6, 0, 0, 0);
        /// <summary>
        /// Firmware thresholds: System.Version compares Major, then Minor, then Build. A threshold
        /// built with only two parts, such as version_5_1, version_5_3 or version_5_4, has Build
        /// -1. It therefore ranks below 5.x.0 and below every 5.x build, so new Version(5, 4) &lt;
        /// new Version(5, 4, 5255) holds.
        /// </summary>
        private readonly Version minimumVersionRecommended = new Version(5, 2, 4910);
        private readonly Version minimumVersionForTemperatureCompensation = new Version(5, 2, 4857);
        private readonly Version version_5_1 = new Version(5, 1);
        private readonly Version version_5_3 = new Version(5, 3);
        private readonly Version version_5_3_stopMotion = new Version(5, 3, 4990);
        protected readonly Version version_5_4 = new Version(5, 4);
        private readonly Version minimumVersionAutoResetIndex = new Version(5, 4, 5255);
        private readonly Version minimumVersionJoystickWorkArea = new Version(5, 4, 5328);
        /// <summary>
        /// This threshold and the next two share the same value, so a firmware build either passes
        /// all three checks or none.
        /// </summary>
        private readonly Version minimumVersionOneComport = new Version(5, 4, 5360);
        private readonly Version minimumVersionFallbackDetectionPushTest = new Version(5, 4, 5360);
        private readonly Version minimumVersionReportUsbDriver = new Version(5, 4, 5360);
        private readonly Version minimumVersionGetTimeSinceStartEtc = new Version(5, 4, 5443);
        private readonly Version minimumVersionGetSigmaConfigurationFlags = new Version(5, 4, 5505);
        private readonly Version minimumVersionEmergencySwitchEvents = new Version(5, 5, 5655);
        private readonly Version minimumVersionSupportingAutomaticClearSensorOverload = new Version(5, 6, 5662);
        private readonly Version minimumVersionSupportingCalibrationOfPositionEncoder = new Version(5, 6, 5670);
        private readonly Version minimumVersionMultipleAxisXYTableMap = new Version(5, 7, 5831);
        private readonly Version minimumVersionEnableDebugLoggingToPc = new Version(5, 7, 5892);
        private readonly Version minimumVersionHookConcentricyCorrection = new Version(5, 8, 6000);
        private readonly Version minimumVersionEnableSafetySwitches = new Version(5, 8, 6103);
        /// <summary>
        /// Unlike the minimum thresholds around it, this field is named as a last supported
        /// version, so comparisons against it run the other way.
        /// </summary>
        private readonly Version lastVersionSupportingMultipleMotionControlAlgorithms = new Version(5, 8, 6136);
        private readonly Version minimumVersionMultipleAxisXYTableMapEx = new Version(5, 9, 6232);
        private readonly Version minimumVersionTesterConfigInFlash = new Version(5, 10, 6403);
        private readonly Version minimumVersionSupportingLinearScalingOfStages = new Version(5, 10, 6403);
        private readonly Version minimumVersionSupportingStopMeasurementGracefully = new Version(5, 11, 6618);
        private readonly Version minimumVersionEnableSensorOverHeatedProtection = new Version(5, 11, 6668);
        private readonly Version minimumVersionPidFeedForwardParameters = new Version(5, 11, 6981);
        private readonly Version minimumVersionExternalPAxis = new Version(5, 12, 7017);
        private readonly Version minimumVersionMotionControlExternalMotionPlatform = new Version(5, 12, 7017);
        private readonly Version minimumVersionHomePositionOffset = new Version(5, 12, 7079);
        private readonly Version minimumVersionPositionMonitoring = new Version(5, 14, 7289);
        private readonly Version minimumVersionDisableExternalServoAxis = new Version(5, 12, 7200);
        protected readonly Version minimumVersionEMPv2AxisBlockedEvent = new Version(5, 15, 7352);
        private readonly Version minimumVersionInverseHomingDirection = new Version(5, 15, 7872);
        private readonly Version minimumVersionSetCustomHomingCurrent = new Version(5, 15, 7872);
        private readonly Version minimumVersionNonDestructivePidWithADCCounts = new Version(5, 15, 7933);
        private readonly Version minimumVersionTemperatureCorrection = new Version(5, 17, 0);

        private DateTime lastSent = new DateTime(2011, 1, 1, 0, 0, 0);

        /// <summary>
        /// Default set to 3; internal, so other code in the same assembly can change it at runtime.
        /// </summary>
        internal double timeOutForSimpleCommands = 3;

        //sync objects to avoid parallel read/writes to director
        private readonly object syncObjectWriteDataToDsp = new LockClass();
        private readonly object syncObjectWriteDataToDspSync = new LockClass();
        private readonly object syncObjectReadDataFromDsp = new LockClass();
        private readonly object syncObjectNullSensor = new LockClass();
        private readonly object syncObjectCommunicationErrorNoDataFromDsp = new LockClass();
        /// <summary>
        /// Protected, unlike its neighbours, so derived classes can take the same lock when writing
        /// XML.
        /// </summary>
        protected readonly object syncObjectWriteXml = new LockClass();
        private readonly object syncObjectCalibrationMode = new LockClass();

        //cancellationtokensources to stop running tasks during shutdown
        private readonly List<CancellationTokenSource> cancellationTokenSources = new List<CancellationTokenSource>();

        /// <summary>
        /// Both start true, so downward moves are allowed until something clears them.
        /// </summary>
        private bool sensorMayMoveDown = true;
        private bool tweezerMayMoveDown = true;

        /// <summary>
        /// Both factors start at 1.0 and leave a value unchanged until a unit or sensor range sets
        /// them.
        /// </summary>
        private double divideRoundMultiplyFactor = 1.0;
        private double forceStringFactor = 1.0;

        /// <summary>
        /// Composite format "n1" gives group separators and one decimal, depending on the current
        /// culture; for example 1234.56 becomes "1,234.6" under an English culture.
        /// </summary>
        private string forceFormat = "{0:n1}";

        /// <summary>
        /// Stage starts in the Middle position.
        /// </summary>
        private StagePosition _currentStagePosition = StagePosition.Middle;

        /// <summary>
        /// Multi-segmented calibration is on by default
        /// </summary>
        private bool _useMultipleXYTableMapValues = true;
        #endregion
        #region public properties

        /// <summary>
        /// ProtocolVersion, ProtocolVersionAsString and SoftwareVersion have private setters. They
        /// are set only from inside Motherboard, and each raises PropertyChanged only when the
        /// stored value differs.
        /// </summary>
        public int ProtocolVersion
        {
            get { return _protocolVersion; }
            private set
            {
                if (_protocolVersion != value)
                {
                    _protocolVersion = value;
                    OnPropertyChanged(nameof(ProtocolVersion));
                }
            }
        }

        public string ProtocolVersionAsString
        {
            get { return _protocolVersionAsString; }
            private set
            {
                if (_protocolVersionAsString != value)
                {
                    _protocolVersionAsString = value;
                    OnPropertyChanged(nameof(ProtocolVersionAsString));
                }
            }
        }

        public int SoftwareVersion
        {
            get { return _softwareVersion; }
            private set
            {
                if (_softwareVersion != value)
                {
                    _softwareVersion = value;
                    OnPropertyChanged(nameof(SoftwareVersion));
                }
            }
        }

        /// <summary>
        /// No instance field backs this property: it reads and writes Settings.Default, which all
        /// Motherboard instances share. Setting it on one instance changes what every instance
        /// returns, but only the instance whose setter ran raises PropertyChanged.
        /// </summary>
        public double LightIntensity
        {
            get { return Settings.Default.LightIntensity; }
            set
            {
                if (Settings.Default.LightIntensity != value)
                {
                    Settings.Default.LightIntensity = value;
                    OnPropertyChanged(nameof(LightIntensity));
                }
            }
        }

        /// <summary>
        /// Same shared-settings pattern as LightIntensity, once for each of the three light
        /// channels.
        /// </summary>
        public double LightIntensityChannel0
        {
            get { return Settings.Default.LightIntensityChannel0; }
            set
            {
                if (Settings.Default.LightIntensityChannel0 != value)
                {
                    Settings.Default.LightIntensityChannel0 = value;
                    OnPropertyChanged(nameof(LightIntensityChannel0));
                }
            }
        }

        public double LightIntensityChannel1
        {
            get { return Settings.Default.LightIntensityChannel1; }
            set
            {
                if (Settings.Default.LightIntensityChannel1 != value)
                {
                    Settings.Default.LightIntensityChannel1 = value;
                    OnPropertyChanged(nameof(LightIntensityChannel1));
                }
            }
        }

        public double LightIntensityChannel2
        {
            get { return Settings.Default.LightIntensityChannel2; }
            set
            {
                if (Settings.Default.LightIntensityChannel2 != value)
                {
                    Settings.Default.LightIntensityChannel2 = value;
                    OnPropertyChanged(nameof(LightIntensityChannel2));
                }
            }
        }

        /// <summary>
        /// The getter never creates anything: a null or empty LightChannels yields null rather than
        /// an exception.
        /// </summary>
        public string NameLightChannel0
        {
            get
            {
                if (LightChannels == null)
                {
                    return null;
                }
                if (LightChannels.Count < 1)
                {
                    return null;
                }
                return LightChannels[0].Name;
            }
            // The setter creates the list and a first channel when missing, so assigning a name
            // always succeeds. PropertyChanged is raised only if the name at index 0 actually
            // changes.
            set
            {
                if (LightChannels == null)
                {
                    LightChannels = new List<LightChannelClass>();
                }
                if (LightChannels.Count < 1)
                {
                    LightChannels.Add(new LightChannelClass());
                }
                if (LightChannels[0].Name != value)
                {
                    LightChannels[0].Name = value;
                    OnPropertyChanged(nameof(NameLightChannel0));
                }
            }
        }

        /// <summary>
        /// Returns null unless at least two channels exist; index 1 is the second channel.
        /// </summary>
        public string NameLightChannel1
        {
            get
            {
                if (LightChannels == null)
                {
                    return null;
                }
                if (LightChannels.Count < 2)
                {
                    return null;
                }
                return LightChannels[1].Name;
            }
            set
            {
                if (LightChannels == null)
                {
                    LightChannels = new List<LightChannelClass>();
                }
                // Pads the list with unnamed channels up to index 1. From an empty list, setting
                // "A" here adds two new channels and names only the second one, leaving index 0
                // with whatever name LightChannelClass gives by default.
                while (LightChannels.Count < 2)
                {
                    LightChannels.Add(new LightChannelClass());
                }
                if (LightChannels[1].Name != value)
                {
                    LightChannels[1].Name = value;
                    OnPropertyChanged(nameof(NameLightChannel1));
                }
            }
        }

        public string NameLightChannel2
        {
            get
            {
                if (LightChannels == null)
                {
                    return null;
                }
                if (LightChannels.Count < 3)
                {
                    return null;
                }
                return LightChannels[2].Name;
            }
            set
            {
                if (LightChannels == null)
                {
                    LightChannels = new List<LightChannelClass>();
                }
                // Pads up to three entries. From a null list the setter creates the list, adds
                // three channels and names only index 2.
                while (LightChannels.Count < 3)
                {
                    LightChannels.Add(new LightChannelClass());
                }
                if (LightChannels[2].Name != value)
                {
                    LightChannels[2].Name = value;
                    OnPropertyChanged(nameof(NameLightChannel2));
                }
            }
        }

        /// <summary>
        /// Private setter: Temperature changes only from inside the class and notifies only on a
        /// real change, so repeated identical readings raise no events.
        /// </summary>
        public double Temperature
        {
            get { return _temperature; }
            private set
            {
                if (_temperature != value)
                {
                    _temperature = value;
                    OnPropertyChanged(nameof(Temperature));
                }
            }
        }

        /// <summary>
        /// Plain auto-properties in this block raise no PropertyChanged, so bindings do not see
        /// their updates.
        /// </summary>
        public double SpeedToShearHeight { get; set; }

        public PositionWithEnabledAxes AbsPositionPark { get; set; }

        public PositionWithEnabledAxes AbsPositionRmuRotation { get; set; }

        /// <summary>
        /// Clamps to a non-negative height: a null position gives 0.0, and z = -0.002 also gives
        /// 0.0. A positive z such as 0.015 is returned unchanged.
        /// </summary>
        public double AbsPositionRmuRotationZ
        {
            get
            {
                if (AbsPositionRmuRotation == null)
                {
                    return 0.0;
                }
                if (AbsPositionRmuRotation.z < 0.0)
                {
                    return 0.0;
                }
                return AbsPositionRmuRotation.z;
            }
        }

        /// <summary>
        /// Same clamping as AbsPositionRmuRotationZ, applied to the park position.
        /// </summary>
        public double AbsPositionParkZ
        {
            get
            {
                if (AbsPositionPark == null)
                {
                    return 0.0;
                }
                if (AbsPositionPark.z < 0.0)
                {
                    return 0.0;
                }
                return AbsPositionPark.z;
            }
        }

        public PositionWithEnabledAxes AbsPositionRobotLoadUnload { get; set; }

        public PositionWithEnabledAxes AbsPositionWaferCleanerStart { get; set; }

        public PositionWithEnabledAxes AbsPositionWaferCleanerEnd { get; set; }

        public PositionWithEnabledAxes AbsPositionWaferPusher { get; set; }

        public PositionWithEnabledAxes AbsPositionRotationTableSafe { get; set; }

        public Position ReferencePoint { get; set; }

        public BaseXYZPVector DefaultOffsetFromToolToCameraLeft { get; set; }

        public BaseXYZPVector DefaultOffsetFromToolToCameraRight { get; set; }

        public BaseXYZPVector DefaultOffsetFromToolToCameraLeftLeft { get; set; }

        public BaseXYZPVector DefaultOffsetFromToolToCameraRightRight { get; set; }

        public BaseXYZPVector OffsetFromMuCameraToCameraLeft { get; set; }

        public BaseXYZPVector OffsetFromMuCameraToCameraRight { get; set; }

        public BaseXYZPVector OffsetFromMuCameraToCameraLeftLeft { get; set; }

        public BaseXYZPVector OffsetFromMuCameraToCameraRightRight { get; set; }

        /// <summary>
        /// Object-valued properties here compare by reference. Assigning a new instance raises
        /// PropertyChanged; mutating the current one in place raises nothing.
        /// </summary>
        public MapOfCameraOffsets MapOfCameraOffsets
        {
            get { return _mapOfCameraOffsets; }
            set
            {
                if (!ReferenceEquals(_mapOfCameraOffsets, value))
                {
                    _mapOfCameraOffsets = value;
                    OnPropertyChanged(nameof(MapOfCameraOffsets));
                }
            }
        }

        /// <summary>
        /// The private setter keeps the list reference under class control, but callers can still
        /// add to or remove from the returned list without any notification.
        /// </summary>
        public List<BaseAxisLinear> LinearAxes
        {
            get { return _linearAxes; }
            private set
            {
                if (!ReferenceEquals(_linearAxes, value))
                {
                    _linearAxes = value;
                    OnPropertyChanged(nameof(LinearAxes));
                }
            }
        }

        public BaseAxisLinear LinearAxisY
        {
            get { return _linearAxisY; }
            // Protected setter so derived motherboard types can supply their own Y axis.
            protected set
            {
                if (!ReferenceEquals(_linearAxisY, value))
                {
                    _linearAxisY = value;
                    OnPropertyChanged(nameof(LinearAxisY));
                }
            }
        }

        public List<JoystickButtonMapping> JoystickButtonMappings { get; set; }

        /// <summary>
        /// Starts true through its backing field, so consumers see joysticks as connected until
        /// told otherwise.
        /// </summary>
        public bool JoysticksConnected
        {
            get { return _joysticksConnected; }
            set
            {
                if (_joysticksConnected != value)
                {
                    _joysticksConnected = value;
                    OnPropertyChanged(nameof(JoysticksConnected));
                }
            }
        }

        public List<JoystickParameters> JoystickParametersList
        {
            get { return _joystickParametersList; }
            set
            {
                if (!ReferenceEquals(_joystickParametersList, value))
                {
                    _joystickParametersList = value;
                    OnPropertyChanged(nameof(JoystickParametersList));
                }
            }
        }

        public bool EnableNonDestructivePID { get; set; }

        /// <summary>
        /// Backed by a field named for the pull test, while NonDestructParametersOtherTests holds
        /// the set used for every other test type.
        /// </summary>
        public NonDestructParameters NonDestructParameters
        {
            get { return _nonDestructParametersPullTest; }
            set
            {
                if (!ReferenceEquals(_nonDestructParametersPullTest, value))
                {
                    _nonDestructParametersPullTest = value;
                    OnPropertyChanged(nameof(NonDestructParameters));
                }
            }
        }

        public NonDestructParameters NonDestructParametersOtherTests
        {
            get { return _nonDestructParametersOtherTests; }
            set
            {
                if (!ReferenceEquals(_nonDestructParametersOtherTests, value))
                {
                    _nonDestructParametersOtherTests = value;
                    OnPropertyChanged(nameof(NonDestructParametersOtherTests));
                }
            }
        }

        public WELRORA.UtilsManaged.PIDParameters MotionPidParameters
        {
            get { return _motionPidParameters; }
            set
            {
                if (!ReferenceEquals(_motionPidParameters, value))
                {
                    _motionPidParameters = value;
                    OnPropertyChanged(nameof(MotionPidParameters));
                }
            }
        }

        public List<DigitalInputProviderPin> DigitalInputs
        {
            get { return _digitalInputs; }
            set
            {
                if (!ReferenceEquals(_digitalInputs, value))
                {
                    _digitalInputs = value;
                    OnPropertyChanged(nameof(DigitalInputs));
                }
            }
        }

        public List<DigitalOutputProviderPin> DigitalOutputs
        {
            get { return _digitalOutputs; }
            set
            {
                if (!ReferenceEquals(_digitalOutputs, value))
                {
                    _digitalOutputs = value;
                    OnPropertyChanged(nameof(DigitalOutputs));
                }
            }
        }

        public double TemperatureCorrectionT0 { get; set; }

        public double TemperatureCorrectionH0 { get; set; }

        /// <summary>
        /// Default true, from the auto-property initialiser.
        /// </summary>
        public bool SkipResonatingSpeeds { get; set; } = true;

        #region properties for Monitoring IsAxisPositionValid
        /// <summary>
        /// Margin starts at 0.0005 in the same units as the axis positions it is compared with.
        /// </summary>
        private double _positionMonitoringMargin = 0.0005;

        #endregion
        /// <summary>
        /// Only a file name. InitDataStructs joins it to MachineParameters.XYTableMapDataDir to
        /// build the full path.
        /// </summary>
        public string FileToolToCameraOffsetMap
        {
            get;
            private set;
        } = "ToolToCameraOffsets.xml";

        /// <summary>
        /// new Version() is 0.0, which compares below every firmware threshold above until a real
        /// version is assigned.
        /// </summary>
        private Version _versionFirmware = new Version();

        #endregion
        #region public functions

        readonly object syncObjectSetup = new LockClass();
        readonly object syncObjectForceGraphData = new LockClass();
        readonly object syncObjectMachineMoving = new LockClass();
        /// <summary>
        /// Unit label starts as "[N]"; UnitForcePreset_UnitChanged recomputes the force string
        /// properties when the unit preset changes.
        /// </summary>
        private string _currentForceStringUnit = "[N]";
        private bool _joysticksConnected = true;

        /// <summary>
        /// The configuration EEPROM area covers addresses 0 to 12288. The next three areas follow
        /// it in 1024-byte blocks: 12288–13312, 13312–14336 and 14336–15360. Moving or resizing one
        /// requires shifting the ones after it.
        /// </summary>
        internal readonly MemoryArea memoryAreaConfigEeprom = new MemoryArea { address = 0, size = 12288, description = "Sigma configuration Eeprom" };
        /// <summary>
        /// Flash area of 32768 bytes starting at address 0; its size also caps the flash image
        /// store built in InitDataStructs.
        /// </summary>
        internal readonly MemoryArea memoryAreaConfigFlash = new MemoryArea { address = 0, size = 32768, description = "Sigma configuration Flash" };
        internal readonly MemoryArea memoryAreaFunctionalitySw = new MemoryArea { address = 12288, size = 1024, description = "Software options" };
        internal readonly MemoryArea memoryAreaFunctionalityHw = new MemoryArea { address = 13312, size = 1024, description = "Hardware options" };
        internal readonly MemoryArea memoryAreaLockDown = new MemoryArea { address = 14336, size = 1024, description = "Lockdown data" };

        /// <summary>
        /// Lower-cased once when the field is initialised, so any comparison against it must use
        /// lower-case text.
        /// </summary>
        private string resourceNameFilterBuildActionResource = "Resources/LP80Hz-60dBDFI%20SOS2DPCheb2.fcf".ToLower();
        private string resourceNameFilterBuildActionContent = "pelvilia_sigmatest_v2.Resources.LP80Hz-60dBDFI SOS2DPCheb2.fcf";

        /// <summary>
        /// Three flags, all false at construction.
        /// </summary>
        private bool[] versionConfigurationHasBeenChecked = new bool[3];

        /// <summary>
        /// Does no setup beyond the field initialisers. Defaults such as stage positions, image
        /// stores and camera offsets stay null until InitDataStructs runs.
        /// </summary>
        public Motherboard()
        {
        }

        /// <summary>
        /// Handler for the force-unit preset's UnitChanged event. It recomputes force display
        /// properties from the active sensor assembly's MaxValue and does nothing when no assembly
        /// is active. Any exception is logged rather than thrown back into the event source.
        /// </summary>
        private void UnitForcePreset_UnitChanged(object sender, EventArgs e)
        {
            // Logs the start of a background task on this instance before doing any work.
            Utils45.LogStartBackgroundTask(this);
            try
            {
                if (CurrentlyActiveSensorAssembly != null)
                {
                    double maxValue = CurrentlyActiveSensorAssembly.MaxValue;
                    SetCurrentForceStringProperties(maxValue);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        public void TestAlreadyRunning()
        {
            // testerClaimed ends up with the claim on the tester; a claim held elsewhere throws
            // ApplicationAlreadyRunningException. It does not keep an earlier value.
            Mutex condorClaimed = WELRORA.UtilsManaged.Utils.TestAndSetControlToCondor("CondorSigma");
            testerClaimed = condorClaimed;
        }

        /// <summary>
        /// No Inputs or outputs are defined
        /// </summary>
        public virtual void InitializeDigitalIO()
        {
        }

        #endregion //public functions

        #region private/protected functions

        /// <summary>
        /// Fills in every default the instance needs before use. Order matters: the offset vectors
        /// are derived from DefaultOffsetFromToolToCameraLeft, so that one must be set first. The
        /// map loading at the end falls back to a fresh MapOfCameraOffsets, so MapOfCameraOffsets
        /// is never null after this method returns normally.
        /// </summary>
        private void InitDataStructs()
        {

            MotionControl = MotionControl.ClosedLoopSpeedControl;

            // Three named channels, so NameLightChannel0 to NameLightChannel2 return "Channel 0"
            // to "Channel 2" right after initialisation.
            LightChannels = GetDefaultLightChannels();

            IfZaxisInSpeedLimitZoneLimitXYaxesMovesAsWell = true;

            // Two separate default instances: pull tests get stronger proportional gain than other
            // tests, and the two never share one object.
            NonDestructParameters = GetDefaultPidParameters(true);
            NonDestructParametersOtherTests = GetDefaultPidParameters(false);

            MotionPidParameters = new WELRORA.UtilsManaged.PIDParameters()
            {
                pGain = 10.0,
                iGain = 0.0,
                dGain = 0.0
            };

            EnableNonDestructivePID = true;

            // Both configuration stores get a capacity taken from the memory areas above: 12288
            // bytes for EEPROM and 32768 for flash. Changing an area size changes the store limit
            // too.
            imageStoreConfigImageEeprom = new ImageStoreForConfigurationDataLimitedCapacity("TesterEeprom",
                0,
                this,
                memoryAreaConfigEeprom.size);

            imageStoreConfigImageFlash = new ImageStoreForConfigurationDataLimitedCapacity("TesterFlash",
                4,
                this,
                memoryAreaConfigFlash.size);

            imageStoreDspFirmwareImage = new ImageStoreForRawData(deviceName: "DspFirmwareImage",
                idInDevice: 2,
                device: this);

            imageStoreMotorDriverConfiguration = new ImageStoreForRawData(deviceName: "MotorDriverFirmwareImage",
                idInDevice: 3,
                device: this);

            // The array holds five stores. The first four are also kept in fields; the fifth,
            // "TesterConfigInFlash", can only be reached through this array.
            imageStores = new WELRORA.ImageStoreImpl.ImageStoreImpl[] { imageStoreConfigImageEeprom, imageStoreConfigImageFlash, imageStoreDspFirmwareImage, imageStoreMotorDriverConfiguration, new ImageStoreForRawData(deviceName: "TesterConfigInFlash",
                idInDevice: 4,
                device: this) };

            SampleFrequency = 1.0;

            // Park and RMU rotation move only Z, and only when the target is lower. Every named
            // position here turns off concentricity correction and the virtual P axis.
            AbsPositionPark = new PositionWithEnabledAxes
            {
                MoveZ = true,
                MoveZOnlyIfLower = true,

                ApplyConcentricityCorrection = false,
                SwitchOffVirtualPAxis = true,
            };

            AbsPositionRmuRotation = new PositionWithEnabledAxes
            {
                MoveZ = true,
                MoveZOnlyIfLower = true,

                ApplyConcentricityCorrection = false,
                SwitchOffVirtualPAxis = true,
            };

            // Robot load/unload, both wafer cleaner positions and the wafer pusher enable all of
            // X, Y and Z.
            AbsPositionRobotLoadUnload = new PositionWithEnabledAxes
            {
                MoveX = true,
                MoveY = true,
                MoveZ = true,

                ApplyConcentricityCorrection = false,
                SwitchOffVirtualPAxis = true,
            };

            AbsPositionWaferCleanerStart = new PositionWithEnabledAxes
            {
                MoveX = true,
                MoveY = true,
                MoveZ = true,

                ApplyConcentricityCorrection = false,
                SwitchOffVirtualPAxis = true,
            };

            AbsPositionWaferCleanerEnd = new PositionWithEnabledAxes
            {
                MoveX = true,
                MoveY = true,
                MoveZ = true,

                ApplyConcentricityCorrection = false,
                SwitchOffVirtualPAxis = true,
            };

            AbsPositionWaferPusher = new PositionWithEnabledAxes
            {
                MoveX = true,
                MoveY = true,
                MoveZ = true,

                ApplyConcentricityCorrection = false,
                SwitchOffVirtualPAxis = true,
            };

            // The only preset with a coordinate set here: it moves Y alone, to 0.150.
            AbsPositionRotationTableSafe = new PositionWithEnabledAxes
            {
                MoveY = true,
                y = 0.150,

                ApplyConcentricityCorrection = false,
                SwitchOffVirtualPAxis = true,
            };


            ReferencePoint = new Position();

            // Base offset from which the other three default camera offsets are derived.
            DefaultOffsetFromToolToCameraLeft = new BaseXYZPVector
            {
                x = -0.084214,
                y = +0.045023,
                z = -0.007640,
            };

            // Outer-left camera sits 1.5 times as far out in x: 1.5 × -0.084214 = -0.126321, with
            // the same y and z.
            DefaultOffsetFromToolToCameraLeftLeft = new BaseXYZPVector
            {
                x = 1.5 * DefaultOffsetFromToolToCameraLeft.x,
                y = DefaultOffsetFromToolToCameraLeft.y,
                z = DefaultOffsetFromToolToCameraLeft.z,
            };

            // Right camera mirrors the left one in x only, giving x = +0.084214.
            DefaultOffsetFromToolToCameraRight = new BaseXYZPVector
            {
                x = -DefaultOffsetFromToolToCameraLeft.x,
                y = DefaultOffsetFromToolToCameraLeft.y,
                z = DefaultOffsetFromToolToCameraLeft.z,
            };

            // Outer-right mirrors the outer-left: -1.5 × -0.084214 = +0.126321.
            DefaultOffsetFromToolToCameraRightRight = new BaseXYZPVector
            {
                x = -1.5 * DefaultOffsetFromToolToCameraLeft.x,
                y = DefaultOffsetFromToolToCameraLeft.y,
                z = DefaultOffsetFromToolToCameraLeft.z,
            };

            // The four camera-to-camera offsets copy x and y from the matching default tool
            // offsets and force z to zero, so they carry no height difference.
            OffsetFromMuCameraToCameraLeft = new BaseXYZPVector
            {
                x = DefaultOffsetFromToolToCameraLeft.x,
                y = DefaultOffsetFromToolToCameraLeft.y,
                z = 0.0
            };

            OffsetFromMuCameraToCameraRight = new BaseXYZPVector
            {
                x = DefaultOffsetFromToolToCameraRight.x,
                y = DefaultOffsetFromToolToCameraRight.y,
                z = 0.0,
            };

            OffsetFromMuCameraToCameraLeftLeft = new BaseXYZPVector
            {
                x = DefaultOffsetFromToolToCameraLeftLeft.x,
                y = DefaultOffsetFromToolToCameraLeftLeft.y,
                z = 0.0
            };

            OffsetFromMuCameraToCameraRightRight = new BaseXYZPVector
            {
                x = DefaultOffsetFromToolToCameraRightRight.x,
                y = DefaultOffsetFromToolToCameraRightRight.y,
                z = 0.0,
            };

            // 200 × 0.000001 = 0.0002 per second in metres.
            SpeedToShearHeight = 200.0 * 0.000001;
            // 200 um/s for 10 um shear height during lifting of shearing unit

            InitializeWaitHandles();

            // Removing before adding keeps the handler attached only once even if InitDataStructs
            // runs again. Removing a handler that is not attached does nothing.
            UnitForcePreset.UnitChanged -= UnitForcePreset_UnitChanged;
            UnitForcePreset.UnitChanged += UnitForcePreset_UnitChanged;

            // Sampling limits and the sample-data byte budget come from application settings, so
            // changing them needs no code change.
            var settings = Settings.Default;
            MaxSampleFrequency = settings.MaxSampleFrequency;
            SampleFrequencyScreenUpdate = settings.SampleFrequencyScreenUpdate;

            maxBytesReservedForSampleData = settings.maxBytesReservedForSampleData;

            JoystickButtonMappings = GetJoystickMappingDefault();

            JoystickParametersList = GetDefaultJoystickAxisParameters();

            try
            {
                // The file is only looked for when both the file name and the map directory are
                // non-empty. The null-conditional operator turns a null MachineParameters into a
                // skipped load instead of an exception.
                if (!string.IsNullOrEmpty(FileToolToCameraOffsetMap))
                {
                    if (!string.IsNullOrEmpty(MachineParameters?.XYTableMapDataDir))
                    {
                        // get path to directories of XYtable and Camera maps
                        string mapOfCameraOffsetsFileName = Path.Combine(MachineParameters.XYTableMapDataDir, FileToolToCameraOffsetMap);

                        // option 1: Get map of camera offsets from file
                        if (File.Exists(mapOfCameraOffsetsFileName))
                        {
                            // A loaded map replaces the default map and is split into per-camera
                            // segments right away.
                            MapOfCameraOffsets = MapOfCameraOffsets.FromFile(mapOfCameraOffsetsFileName);
                            AssignSegments(MapOfCameraOffsets);
                        }
                        else
                        {
                            // A missing map file is reported only when the tool-camera offset map
                            // feature is enabled; otherwise it passes silently and the fallback
                            // below is used.
                            if (EnableToolCameraOffsetMap)
                            {
                                Utils.ReportError(new CoreCondorSigmaException($"Cannot open file with tool to camera offsets '{mapOfCameraOffsetsFileName}'", ApplicationErrors.CameraToolMapFileNotFound));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading, such as a parse error, is logged without rethrowing,
                // so initialisation continues to the fallback.
                Utils.HandleException(ex, false);
            }

            // If we do not have a camera map, we generate one based on the camera offsets
            if (this.MapOfCameraOffsets == null)
            {
                // Fallback map created and initialised by its own InitDataStructs. AssignSegments
                // is not called here, so the camera segment fields keep whatever they held before.
                this.MapOfCameraOffsets = new MapOfCameraOffsets();
                this.MapOfCameraOffsets.InitDataStructs();
            }
        }

        /// <summary>
        /// Builds and initialises one segment per camera: left, right, outer-left and outer-right.
        /// Each has its own try block, so a TableMapException on one camera is logged and the
        /// remaining cameras are still processed. A field is assigned only after Initialise
        /// succeeds, so a failed camera keeps its previous segment. Other exception types are not
        /// caught here and reach the caller's handler.
        /// </summary>
        private void AssignSegments(MapOfCameraOffsets mapOfCameraOffsets)
        {
            try
            {
                Segment segmentLeftCamera = mapOfCameraOffsets.ToSegment(mapOfCameraOffsets.ToolToCameraOffsetsLeft);
                segmentLeftCamera.Initialise();
                this.segmentLeftCamera = segmentLeftCamera;
            }
            catch (TableMapException ex)
            {
                Utils.HandleException(ex, false);
            }

            try
            {
                Segment segmentRightCamera = mapOfCameraOffsets.ToSegment(mapOfCameraOffsets.ToolToCameraOffsetsRight);
                segmentRightCamera.Initialise();
                this.segmentRightCamera = segmentRightCamera;
            }
            catch (TableMapException ex)
            {
                Utils.HandleException(ex, false);
            }

            try
            {
                Segment segmentLeftLeftCamera = mapOfCameraOffsets.ToSegment(mapOfCameraOffsets.ToolToCameraOffsetsLeftLeft);
                segmentLeftLeftCamera.Initialise();
                this.segmentLeftLeftCamera = segmentLeftLeftCamera;
            }
            catch (TableMapException ex)
            {
                Utils.HandleException(ex, false);
            }

            try
            {
                Segment segmentRightRightCamera = mapOfCameraOffsets.ToSegment(mapOfCameraOffsets.ToolToCameraOffsetsRightRight);
                segmentRightRightCamera.Initialise();
                this.segmentRightRightCamera = segmentRightRightCamera;
            }
            catch (TableMapException ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Returns a new object on every call, so callers can change the result without affecting
        /// other users. Both variants share ErrorThreshold = 1e-2 × 5 = 0.05 and ForceMarginFactor
        /// 0.001. They differ only in gains: pull test P 0.5, I 0.01, D 0.01; other tests P 0.1, I
        /// 0.01, D 0.001.
        /// </summary>
        internal static NonDestructParameters GetDefaultPidParameters(bool pullTest)
        {
            if (pullTest)
            {
                return new NonDestructParameters
                {
                    PidParameters = new WELRORA.UtilsManaged.PIDParameters
                    {
                        pGain = 0.5,
                        iGain = 0.01,
                        dGain = 0.01
                    },
                    ErrorThreshold = 1e-2 * 5,
                    ForceMarginFactor = 1e-3
                };
            }
            return new NonDestructParameters
            {
                PidParameters = new WELRORA.UtilsManaged.PIDParameters
                {
                    pGain = 0.1,
                    iGain = 0.01,
                    dGain = 0.001
                },
                ErrorThreshold = 1e-2 * 5,
                ForceMarginFactor = 1e-3
            };
        }

        /// <summary>
        /// Builds a new list of three channels named "Channel 0" to "Channel 2" on each call, so
        /// the defaults are never shared between instances.
        /// </summary>
        private static List<LightChannelClass> GetDefaultLightChannels()
        {
            return new List<LightChannelClass>
            {
                new LightChannelClass
                {
                    Name = "Channel 0"
                },
                new LightChannelClass
                {
                    Name = "Channel 1"
                },
                new LightChannelClass
                {
                    Name = "Channel 2"
                }
            };
        }
        #endregion //private functions
    }
}
