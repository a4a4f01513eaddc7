/*
 * Drives a four-axis motion platform (linear X, Y, Z and rotational P) through a PLC and exposes
 * it to the host application through the platform interfaces listed on the class. The constructor
 * builds every server object once: axis, servo, joystick converter, distance sensor, system
 * master, stacklight and analogue inputs. Initialize connects, initialises those servers in list
 * order, and registers a refresh list whose callback routes PLC updates back to them before
 * powering the axes. Child objects report back through the Handle* and *Changed methods, which
 * filter the reports and forward them to the host handler set by SetEventHandler. Touchdown
 * detection and tool clamping start only once initialisation, the clamping provider and the
 * handler have all arrived; values set before that wait in deferred fields. Positions cross the
 * boundary in SI units and are converted to internal PLC units with the constants below.
 */
using OnlineSigmatek;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using WELRORA.SigmaInterfaces;
using WELRORA.SigmaTek.Base;
using WELRORA.SigmaTek.ControlHighForceEngine.Properties;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    public partial class ExternalMotionPlatformGen2 : SigmaTekBase, ILaunchableAssembly, ILaunchableAssemblyBase, IExternalMotionPlatform, IMotionPart, IJoystickPart, IStacklightMef, IStacklight, IExternalTouchdownProvider, ITouchdownProvider, IExternalProgressIndicator, IProgressIndicator, IHasUIElementForStatusbar, IPeripheral, ISupportsSanityCheck, ISupportsReportConfiguration, ISupportsGetOverView, IRotatingAxisControl, IServoControllerStatusEventHandler, ITouchdownDetectedEventHandler, ISlowSpeedModeProvider, ISavesConfigurationExternally, IBackup, IRestore, IPositionEventHandler2
    {
        /// <summary>
        /// One internal linear position unit is 1/100,000,000 m, that is 10 nm; this copy is
        /// visible to the rest of the assembly.
        /// </summary>
        internal const double TensOfNanoMeterPerMeter = 100000000.0;
        /// <summary>
        /// Multiplies metres into internal linear units, e.g. 0.0125 m × 100,000,000 = 1,250,000
        /// units; speeds use the same factor, so 0.01 m/s becomes 1,000,000 units/s.
        /// </summary>
        const double LinearAxisSIUnitsToInternalPositionUnits = 100000000.0;   // 100,000,000
        /// <summary>
        /// Inverse factor, 1e-8 m per unit, given to the X, Y and Z axis and joystick objects so
        /// they can report in metres.
        /// </summary>
        const double LinearAxisInternalPositionUnitsToSIUnits = 1.0 / LinearAxisSIUnitsToInternalPositionUnits;
        /// <summary>
        /// Rotational P axis resolution: one internal unit is a thousandth of a degree, so 90° is
        /// 90,000 units.
        /// </summary>
        const double RotationalAxisInternalPositionUnitsToDegrees = 0.001;     // SIUnit;    0.001 [°]
        const double MilliDegreesPerDegree = 1000.0;
        /// <summary>
        /// Given to the P servo controller as its SI-to-internal factor; it is the reciprocal of
        /// the 0.001° unit above.
        /// </summary>
        const double RotationalAxisDegreesToInternalPositionUnits = 1000.0;      // With this we scale down for the bit representation
        /// <summary>
        /// Also used below as the metres-to-micrometres multiplier when clamp distances are
        /// printed, since both are 1,000,000.
        /// </summary>
        const double DefaultSpringConstant = 1000000.0;     // 1 [N/µm] = 1,000,000 [N/m]

        /// <summary>
        /// Host callback target, null until SetEventHandler runs; until then forwards go through
        /// null checks or are deferred.
        /// </summary>
        private IExternalMotionPlatformEventHandler _motionPlatformEventHandler = null;
        /// <summary>
        /// Every PLC-facing server, built in the constructor; its order drives initialisation and
        /// the index space of the refresh list.
        /// </summary>
        private List<SigmaTekServer> _allServers = null;
        /// <summary>
        /// Flattened monitored objects from all servers; the refresh-list callback indexes straight
        /// into this list, so it must stay unchanged while callbacks can arrive.
        /// </summary>
        private List<SigmaTekObject> _objectsToMonitor = null;
        /// <summary>
        /// Signed change in the sensor reading caused by the last ClampTool actuation, in metres:
        /// positive after a correct clamp, negative after a correct unclamp.
        /// </summary>
        private double _lastMeasuredClampDistance = 0.0;
        /// <summary>
        /// Commanded clamp state; ClampTool sets it before its distance checks, so it holds the
        /// requested state even when those checks throw.
        /// </summary>
        private bool _isToolClamped = false;
        /// <summary>
        /// True only after all of ClampTool's distance checks pass; while false, IsTouchdownSafe
        /// returns false.
        /// </summary>
        private bool _isClampingDistanceCheckedOk = false;
        private double _deferredlandingForce = 0.0;     // The touchdown force can can be set before the mehanism to deferr is available
        /// <summary>
        /// Detection on/off requested before touchdown initialisation;
        /// InitialiseTouchdownAndClamping applies it.
        /// </summary>
        private bool _deferredTouchdownStateEnabled = false;
        /// <summary>
        /// Last touchdown state raised while no handler existed; null means there is nothing to
        /// replay. SetEventHandler replays it.
        /// </summary>
        private bool? _deferredTouchdownEvent = null;
        /// <summary>
        /// Set once touchdown-active has been sent to the host; it blocks a second active event
        /// from either the latch or the sensor path until an inactive event is sent.
        /// </summary>
        private bool _isTouchdownActiveSent = false;
        /// <summary>
        /// Global joystick switch for all allowed axes; EnableJoystickAxis and
        /// AxisJoystickStatusChanged consult it, and disabling touchdown detection while it is set
        /// marks touchdown unsafe.
        /// </summary>
        private bool _isJoystickMappingForAllAxesEnabled = false;
        /// <summary>
        /// Written only by EnableTouchdownDetection after touchdown initialisation;
        /// touchdown-active events are forwarded only while it is true.
        /// </summary>
        private bool _touchdownDetectionEnabled = false;
        /// <summary>
        /// Backing field; write it through the touchdownUnsafe property so that changes reach the
        /// host.
        /// </summary>
        private bool _touchdownUnsafe = false;
        private bool _initialized = false;
        /// <summary>
        /// Shared by Initialize and SetEventHandler so the two cannot interleave when deciding
        /// which one sends the ready-initializing event.
        /// </summary>
        private readonly object _syncObjectCallingHandleEventReadyInitializing = new LockClass();
        private string _firmwareVersion = null;
        /// <summary>
        /// Starts from the stored user setting; ReadXml can replace it.
        /// </summary>
        private String _ipAdressAsString = Settings.Default.IPAddress;
        private bool _enableKeyence = Settings.Default.EnableKeyence;
        private bool isTouchdownActiveWhenAbortStatusHandled = false; // We have to remember that we got the Touchdown active event, but did not act on it
        private bool isTouchdownInitialized = false;   // prevent from using the touchdown sensor without it being configured/ready. If it is, the laser-output will be set to 'Focus signal', user will get 'ghost' status-aborts with stay-up

        /// <summary>
        /// Internal units in one full P turn: 360 / 0.001 = 360,000. It reads _LMCAxis_P, so it
        /// relies on the constructor having run.
        /// </summary>
        private double OneRotationInInternalPositionUnits => 360.0 / _LMCAxis_P.LMCPositionUnitsToSIUnits;

        /// <summary>
        /// Set when a hardware joystick release switched global mapping off; cleared the next time
        /// mapping is enabled.
        /// </summary>
        public bool WasJoystickMappingDisabledByHardwareInterrupt { get; private set; } = false;

        /// <summary>
        /// Get/set the IP-address used to initialize the machine communication
        /// </summary>
        /// <value>IP-address as string</value>
        public override string IPAddressAsString

        {
            // Raises a change notification only when the value actually changes.
            set
            {
                if (_ipAdressAsString != value)
                {
                    _ipAdressAsString = value;
                    this.OnPropertyChanged("IPAddressAsString");
                }
            }
            get
            {
                return _ipAdressAsString;
            }
        }


        /// <summary>
        /// Persisted together with IPAddressAsString by WriteXml; notifies only on an actual
        /// change.
        /// </summary>
        public bool EnableKeyence
        {
            set
            {
                if (_enableKeyence != value)
                {
                    _enableKeyence = value;
                    this.OnPropertyChanged("EnableKeyence");
                }
            }
            get
            {
                return _enableKeyence;
            }
        }

        /// <summary>
        /// Setting this property is how the host learns about touchdown safety: each change is
        /// forwarded at once when a handler exists. Without a handler, a change to true is reported
        /// as an initialisation error and a change to false is silent. The stored value changes
        /// either way, and nothing replays it to a handler attached later.
        /// </summary>
        private bool touchdownUnsafe
        {
            set
            {
                if (_touchdownUnsafe != value)
                {
                    _touchdownUnsafe = value;

                    // Is set at startup/configuration time, while we are not initialized
                    if (_motionPlatformEventHandler != null)
                    {
                        _motionPlatformEventHandler.HandleEventTouchdownUnsafe(_touchdownUnsafe);
                    }
                    else
                    {
                        if (_touchdownUnsafe)
                        {
                            string callingFunctionName = Utils45.GetNameOfCallingFunction();
                            Utils.HandleException(new ExternalMotionPlatformGen2Exception(string.Format("{0}: Touchdown unsafe, application not informed: motionPlatformEventHandler not yet available", callingFunctionName), ApplicationErrors.InitializationError));
                        }
                    }
                }
            }
            get
            {
                return _touchdownUnsafe;
            }
        }

        /// <summary>
        /// AxisOnStatusChanged and InitialiseTouchdownAndClamping both wait for this flag;
        /// Initialize sets it true once the servers and axes are up.
        /// </summary>
        public bool Initialized
        {
            get
            {
                return _initialized;
            }
            set
            {
                if (_initialized != value)
                {
                    _initialized = value;
                    this.OnPropertyChanged("Initialized");
                }
            }
        }

        /// <summary>
        /// Runtime type name, used as the key when saving and loading configuration.
        /// </summary>
        public string Name
        {
            get
            {
                return GetType().Name;
            }
        }

        public PLC_Info PLC_Info1 { get; private set; } = null;

        public BalluffStacklight BalluffStacklight { get; private set; } = null;

        public AI075_Server AIO75_Server { get; private set; } = null;
        
        /// <summary>
        /// Filled during Initialize from the PLC firmware register; notifies only on change.
        /// </summary>
        public String FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
            private set
            {
                if (_firmwareVersion != value)
                {
                    _firmwareVersion = value;
                    this.OnPropertyChanged("FirmwareVersion");
                }
            }
        }

        public ServoController ServoController_Xaxis { get; private set; } = null;
        public LMCAxis _LMCAxis_X { get; private set; } = null;       
        public JoystickConverter JoystickConverter_X { get; private set; } = null;       

        public ServoController ServoController_Yaxis { get; private set; } = null;
        public LMCAxis _LMCAxis_Y { get; private set; } = null;
        public JoystickConverter JoystickConverter_Y { get; private set; } = null;

        public ServoController ServoController_Zaxis { get; private set; } = null;
        public LMCAxis _LMCAxis_Z { get; private set; } = null;
        public JoystickConverter JoystickConverter_Z { get; private set; } = null;

        public ServoController ServoController_Paxis { get; private set; } = null;
        public LMCAxis _LMCAxis_P { get; private set; } = null;                       
        public JoystickConverter JoystickConverter_P { get; private set; } = null;

        public KeyenceData KeyenceDistanceSensor { get; private set; } = null;
        public SystemMaster SystemMaster { get; private set; } = null;

        /// <summary>
        /// Null until Initialize fills it, so the joystick methods that iterate it need Initialize
        /// to have run first.
        /// </summary>
        public List<Axis> Axes { get; private set; } = null;
        /// <summary>
        /// Assigning this directly skips the touchdown set-up retry that SetClampingProvider
        /// performs.
        /// </summary>
        public IClampingProvider ClampingProvider { get; set; } = null;
        /// <summary>
        /// In N/m. It is 0 until Initialize sets the default, and afterwards only
        /// SetTouchdownCalibrationData changes it.
        /// </summary>
        public double SpringConstant { private set; get; }

        /// <summary>
        /// Built fresh on each read in the fixed order X, Y, Z, P, so callers may iterate it
        /// freely; the elements are the controllers created in the constructor.
        /// </summary>
        public List<ServoController> ServoControllers
        {
            get { return new List<ServoController> { ServoController_Xaxis, ServoController_Yaxis, ServoController_Zaxis, ServoController_Paxis }; }
        }

        /// <summary>
        /// Progress-interface setters that discard the value, here and on the next property.
        /// </summary>
        public int MaxProgressIndex { set { } }

        public int CurrentProgressIndex { set { } }

        /// <summary>
        /// Runs once per process before the type is first used, so upgrading and logging the stored
        /// settings happens only once.
        /// </summary>
        static ExternalMotionPlatformGen2()
        {
            UpgradeUserSettings(); // only do this once when the type is created
        }

        /// <summary>
        /// Only builds the object graph; no PLC communication happens until Initialize.
        /// </summary>
        public ExternalMotionPlatformGen2()
        {
            _allServers = CreateAllServers();
        }

        /// <summary>
        /// We should create all Servers in a dedicated top level list. This list is complete and is the place to grep for startup-Initialization
        /// </summary>
        private List<SigmaTekServer> CreateAllServers()
        {
            // Every server is also kept in a named property, so later code reaches each one
            // directly while the list serves bulk initialisation, monitoring and disposal.
            List<SigmaTekServer> allServers = new List<SigmaTekServer>();
            // List order matters: InitializeAllServers walks it in order, and the refresh-list
            // indexes are derived from it.
            PLC_Info1 = new PLC_Info(this) { ServerName = "PLC_Info" };
            allServers.Add(PLC_Info1);

            // Each linear axis gets an LMC axis with the metres factor, then a servo controller
            // bound to that axis (non-rotational, metres-to-internal factor), then a joystick
            // converter reporting in metres; the same triple repeats for Y and Z.
            _LMCAxis_X = new LMCAxis(this, ExternalMotionPlatformMotionAxes.X) { ServerName = "_LMCAxis_X", LMCPositionUnitsToSIUnits = LinearAxisInternalPositionUnitsToSIUnits };
            allServers.Add(_LMCAxis_X);
            ServoController_Xaxis = new ServoController(this, this, this, ExternalMotionPlatformMotionAxes.X, _LMCAxis_X, false, LinearAxisSIUnitsToInternalPositionUnits) { ServerName = "ServoController_Xaxis" };
            allServers.Add(ServoController_Xaxis);
            JoystickConverter_X = new JoystickConverter(this, ExternalMotionPlatformMotionAxes.X, true) { ServerName = "JoystickConverter_Xaxis", JoystickConverterInternalUnitsToSIUnits = LinearAxisInternalPositionUnitsToSIUnits };
            allServers.Add(JoystickConverter_X);

            _LMCAxis_Y = new LMCAxis(this, ExternalMotionPlatformMotionAxes.Y) { ServerName = "_LMCAxis_Y", LMCPositionUnitsToSIUnits = LinearAxisInternalPositionUnitsToSIUnits };
            allServers.Add(_LMCAxis_Y);
            ServoController_Yaxis = new ServoController(this, this, this, ExternalMotionPlatformMotionAxes.Y, _LMCAxis_Y, false, LinearAxisSIUnitsToInternalPositionUnits) { ServerName = "ServoController_Yaxis" };
            allServers.Add(ServoController_Yaxis);
            JoystickConverter_Y = new JoystickConverter(this, ExternalMotionPlatformMotionAxes.Y, true) { ServerName = "JoystickConverter_Yaxis", JoystickConverterInternalUnitsToSIUnits = LinearAxisInternalPositionUnitsToSIUnits };
            allServers.Add(JoystickConverter_Y);

            _LMCAxis_Z = new LMCAxis(this, ExternalMotionPlatformMotionAxes.Z) { ServerName = "_LMCAxis_Z", LMCPositionUnitsToSIUnits = LinearAxisInternalPositionUnitsToSIUnits };
            allServers.Add(_LMCAxis_Z);
            ServoController_Zaxis = new ServoController(this, this, this, ExternalMotionPlatformMotionAxes.Z, _LMCAxis_Z, false, LinearAxisSIUnitsToInternalPositionUnits) { ServerName = "ServoController_Zaxis" };
            allServers.Add(ServoController_Zaxis);
            JoystickConverter_Z = new JoystickConverter(this, ExternalMotionPlatformMotionAxes.Z, true) { ServerName = "JoystickConverter_Zaxis", JoystickConverterInternalUnitsToSIUnits = LinearAxisInternalPositionUnitsToSIUnits };
            allServers.Add(JoystickConverter_Z);

            // The P axis repeats the pattern in degrees: 0.001° per unit for reading back, and
            // 1000 units per degree plus the rotational flag for the servo controller.
            _LMCAxis_P = new LMCAxis(this, ExternalMotionPlatformMotionAxes.P) { ServerName = "_LMCAxis_P", LMCPositionUnitsToSIUnits = RotationalAxisInternalPositionUnitsToDegrees    // 0.001 [°]
            };
            allServers.Add(_LMCAxis_P);
            ServoController_Paxis = new ServoController(this, this, this, ExternalMotionPlatformMotionAxes.P, _LMCAxis_P, true, RotationalAxisDegreesToInternalPositionUnits) { ServerName = "ServoController_Paxis" };
            allServers.Add(ServoController_Paxis);
            JoystickConverter_P = new JoystickConverter(this, ExternalMotionPlatformMotionAxes.P, true) { ServerName = "JoystickConverter_Paxis", JoystickConverterInternalUnitsToSIUnits = RotationalAxisInternalPositionUnitsToDegrees };
            allServers.Add(JoystickConverter_P);

            // The remaining servers are the distance sensor, system master, stacklight and
            // analogue input module, appended after the four axis groups.
            KeyenceDistanceSensor = new KeyenceData(this, this) { ServerName = "KeyenceData" };
            allServers.Add(KeyenceDistanceSensor);

            SystemMaster = new SystemMaster(this) { ServerName = "SystemMaster" };
            allServers.Add(SystemMaster);
            
            BalluffStacklight = new BalluffStacklight(this) { ServerName = "BalluffStackLight" };
            allServers.Add(BalluffStacklight);

            AIO75_Server = new AI075_Server(this) { ServerName = "AI0751" };
            allServers.Add(AIO75_Server);

            return allServers;
        }

        /// <summary>
        /// Rebuilds the monitored-object list from all servers and registers it with the base
        /// refresh list, so that updates arrive in RefreshListCallback.
        /// </summary>
        private void CreateRefreshList(bool create)
        {
            _objectsToMonitor = SigmaTekServer.GetObjectsToMonitor(_allServers);
            CreateRefreshList(create, _objectsToMonitor, 20, RefreshListCallback);
        }

        /// <summary>
        /// Callback function from dataLayer10 Sigma refreshlist. It gives the intex in the variablereference to tell which variable must be processed.
        /// In this case it belongs to the _things_to_monitor array, that belongs to a given Server, thus handle it.
        /// </summary>
        /// <param name="variableReference">Index to _things_to_monitor. Is ReadList or WriteList</param>
        private void RefreshListCallback(uint pCallbackData, uint dwAddr, uint variableReference, int nData)
        {
            try
            {
                // An out-of-range variableReference makes the list indexer throw
                // ArgumentOutOfRangeException; the catch below hands it to Utils.HandleException
                // just like the null case, so no exception leaves the callback.
                SigmaTekObject sigmaObject = _objectsToMonitor[(int)variableReference];  // variableReference is the index in the array
                if (sigmaObject == null)
                {
                    string callingFunctionName = Utils45.GetNameOfCallingFunction();
                    throw new ExternalMotionPlatformGen2Exception(string.Format("{0}: Object at index '{1}' is not found", callingFunctionName, (int)variableReference), ApplicationErrors.SigmaTekCommunicationError);
                }
                // The raw value is passed on as uint for the object to decode itself.
                sigmaObject.Update((uint)nData);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Part of the dataLayer10 API.
        /// </summary>
        /// <param name="variableName">variableName is ignored</param>
        public override void ParseIncomingmessage(String variableName, uint nData)
        {
            // The RefreshList-callback has to be done by the specific object (it is not a general thing), so no Parsing is needed. Controller objects require the refreshlist-callback.
            // Also, no variables are defined in the Control.XML that are 'directly' handled here.
            throw new ExternalMotionPlatformGen2Exception(string.Format("{0}: should not be called. Not implemented", Utils45.GetNameOfCallingFunction()), ApplicationErrors.SigmaCommunicationError);
        }

        /// <summary>
        /// Ignored until Initialize finishes, so the power changes caused by enabling the axes
        /// produce no events; Initialize calls UpdateAllAxesPoweredOnState itself at the end.
        /// </summary>
        public void AxisOnStatusChanged(ExternalMotionPlatformMotionAxes motionAxis, bool on)
        {
            if (!Initialized) return;    // do not send events (that will all come to pass during startup)

            Utils45.LogFunctionCall(string.Format("{0}, {1}: {2}", motionAxis, nameof(on), on));

            UpdateAllAxesPoweredOnState();
        }

        /// <summary>
        /// Recomputes from every servo rather than from the axis that reported, so the host always
        /// gets the state of all axes.
        /// </summary>
        private void UpdateAllAxesPoweredOnState()
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1}", Utils.Timestamp, Utils45.GetNameOfCallingFunction()));

            List<string> unpoweredAxes = new List<string>();
            // Servos reporting unavailable are left out, so an absent axis never prevents the
            // all-powered event.
            foreach (ServoController servoController in ServoControllers)
            {
                if (servoController.IsServoAvailable())
                {
                    if (!servoController.IsAxisPoweredOn)
                    {
                        unpoweredAxes.Add(servoController.MotionAxis.ToString());
                    }
                }
            }

            if (unpoweredAxes.Count > 0)
            {
                // E.g. X and Z off gives "X, Z axes are unpowered"; only Y off gives "Y axis is
                // unpowered".
                string unpoweredAxesAsString = string.Join(", ", unpoweredAxes) + (unpoweredAxes.Count == 1 ? " axis is unpowered" : " axes are unpowered");
                _motionPlatformEventHandler?.HandleEventAxisPowered(false, unpoweredAxesAsString);
            }
            else
            {
                _motionPlatformEventHandler?.HandleEventAxisPowered(allAxesPowered: true, msg: null);
            }
        }

        /// <summary>
        /// Init your software-things here. The machine state is in the PLC and is already out of emergency stop state. At this time, there is no EventHandler for the machine state updates.
        /// </summary>
        public void Initialize(CancellationToken cancellatioToken)
        {
            // Fails before any PLC call if the constructor did not produce the server list.
            if (_allServers == null) throw new ExternalMotionPlatformGen2Exception($"{Utils45.GetNameOfCallingFunction()}: 'allServers' cannot be null", ApplicationErrors.InitializationError);

            // All of start-up runs under the lock shared with SetEventHandler; a handler arriving
            // meanwhile waits, then sends ready-initializing itself if Initialize found no handler
            // to send it to.
            lock (_syncObjectCallingHandleEventReadyInitializing)
            {
                // Base connection set-up; the firmware register is then read and formatted with
                // X4, which gives at least four upper-case hex digits (0x12 becomes "0012",
                // 0x1A2B3 stays "1A2B3").
                Initialize("Sigma_HF_V2_0", "PLC_Info", "Empg2");

                // Read the (Plain) FirmwareVersion
                uint firmWareVersionHexString = ServerRead("SdiasPLC1.FirmwareVersion");

                // Format the 4-byte integer variable firmwareVersionHexString as hex, looks like 0x0000ABCD
                FirmwareVersion = String.Format("{0:X4}", firmWareVersionHexString);

                // Default, can only be changed by event HandleEventSpringConstantChanged
                SpringConstant = DefaultSpringConstant;

                // Initialize the axes and its servo
                Axes = new List<Axis>
                {
                    new Axis { MotionAxis = ExternalMotionPlatformMotionAxes.X},
                    new Axis { MotionAxis = ExternalMotionPlatformMotionAxes.Y},
                    new Axis { MotionAxis = ExternalMotionPlatformMotionAxes.Z},
                    new Axis { MotionAxis = ExternalMotionPlatformMotionAxes.P},
                };

                // Configuration info is passed only when the base has both a project revision and
                // an application name; otherwise null is passed on.
                SigmaTecServerConfigurationInfoEMPv2 sigmaTecServerConfigurationInfo = null;
                if (ProjectRevision != null && AppliName != null)
                {
                    sigmaTecServerConfigurationInfo = new SigmaTecServerConfigurationInfoEMPv2()
                    {
                        ApplicationName = AppliName,
                        ProjectRevision = ProjectRevision,
                        ProjectRevisionNumber = ProjectRevisionNumber,
                    };
                }

                // Servers are initialised in _allServers order, logging with a 41-character
                // left-aligned name column.
                SigmaTekServer.InitializeAllServers(this, _allServers, "{0,-41} : {1}" , sigmaTecServerConfigurationInfo);

                // Initialize the refreshlist 
                CreateRefreshList(true);
                Trace.WriteLine(this.GetType().Name + ".Initialize refreshlist created");

                // Alarm clearing and axis power-up happen while Initialized is still false, so the
                // resulting axis-on callbacks are dropped by AxisOnStatusChanged.
                ClearAlarmAndEnableAxes();

                // To implement a high-as-you-can-get speed of startup while allowing for the option of the Q-screen exist option
                _motionPlatformEventHandler?.HandleEventReadyInitializing();

                // Must come before InitialiseTouchdownAndClamping, which does nothing while this
                // is false.
                Initialized = true;

                // Does work only if the clamping provider and the handler are already set;
                // otherwise SetClampingProvider or SetEventHandler repeats this call later.
                InitialiseTouchdownAndClamping();

                // One consolidated powered-state report replaces the callbacks that were
                // suppressed during start-up.
                UpdateAllAxesPoweredOnState();
            }
        }

        /// <summary>
        /// This method is called before 'ExecuteMoveRelPosition' and loads qmc and velocities etc.
        ///     - 'motionAxis' has the axis to be moved
        ///     - 'distanceInMeter' has the relative distance in meters
        ///     - 'speedInMeterPerSec' has the speed in meters per second
        /// </summary>
        public void PrepareMoveRelPosition(ExternalMotionPlatformMotionAxes motionAxis, double distanceInMeter, double speedInMeterPerSec)
        {
            Utils.ReportError(new ExternalMotionPlatformGen2Exception("High Force machine, command not supported", ApplicationErrors.SigmaCommunicationError));

            ServoController servoController = GetServoControllerForAxis(motionAxis);
            servoController.PrepareMoveRelPosition(distanceInMeter, speedInMeterPerSec);
        }

        /// <summary>
        /// Start movement that was configured before with 'PrepareMoveRelPosition'.
        /// </summary>
        public void ExecuteMoveRelPosition(ExternalMotionPlatformMotionAxes motionAxis)
        {
            Utils.ReportError(new ExternalMotionPlatformGen2Exception("High Force machine, command not supported", ApplicationErrors.CommandNotSupported));

            ServoController servoController = GetServoControllerForAxis(motionAxis);
            servoController.ExecuteMoveRelPosition();
        }

        /// <summary>
        /// Prepare an absolute move of a linear axis (X, Y or Z).
        /// </summary>
        public void PrepareMoveAbsPositionLinear(ExternalMotionPlatformMotionAxes motionAxis, double targetPositionInMeter, double speedInMeterPerSec)
        {
            // Only X, Y and Z accept metre targets; P has its own degree-based method.
            if ( motionAxis == ExternalMotionPlatformMotionAxes.X ||
                 motionAxis == ExternalMotionPlatformMotionAxes.Y ||
                 motionAxis == ExternalMotionPlatformMotionAxes.Z)
            {
                // Position and speed use the same factor: 0.0125 m at 0.01 m/s becomes 1,250,000
                // units at 1,000,000 units/s.
                PrepareMoveAbsPosition(motionAxis, targetPositionInMeter * LinearAxisSIUnitsToInternalPositionUnits, speedInMeterPerSec * LinearAxisSIUnitsToInternalPositionUnits);
            }
            else
            {
                throw new ExternalMotionPlatformGen2Exception("High Force machine, Linear move on non-linear axis, not supported.", ApplicationErrors.CommandNotSupported);
            }
        }

        /// <summary>
        /// Converts degrees to internal units by dividing by 0.001, so 10° becomes 10,000. A target
        /// beyond the LMC software limits is shifted by one full turn of 360,000 units, and the
        /// result is accepted only if it then lies inside those limits.
        /// </summary>
        public void PrepareMoveAbsPositionRotational(ExternalMotionPlatformMotionAxes motionAxis, double targetPosInDeg, double speedInDegPerSec)
        {
            if (motionAxis == ExternalMotionPlatformMotionAxes.P)
            {
                double targetPositionInInternalPositionUnits = targetPosInDeg / _LMCAxis_P.LMCPositionUnitsToSIUnits;
                double speedInInternalPositionUnitsPerSec = speedInDegPerSec / _LMCAxis_P.LMCPositionUnitsToSIUnits;

                Trace.WriteLine(Utils.Timestamp + string.Format(CultureInfo.InvariantCulture, " {0}, Rotate to: {1:F3} [°]", Utils45.GetNameOfCallingFunction(), targetPosInDeg));
                // Example with hypothetical limits 0 to 360,000: -10° is -10,000 units, below the
                // minimum, so it becomes 350,000. Only one turn is added or removed, so a target
                // more than a turn outside stays outside and is rejected below.
                if (targetPositionInInternalPositionUnits < _LMCAxis_P.SWMinPos.Value)
                {
                    targetPositionInInternalPositionUnits = targetPositionInInternalPositionUnits + OneRotationInInternalPositionUnits;
                    Trace.WriteLine(Utils.Timestamp + string.Format(" {0}, Rotation normalised: {1} [units]", Utils45.GetNameOfCallingFunction(), (int)targetPositionInInternalPositionUnits));
                }
                else if (targetPositionInInternalPositionUnits > _LMCAxis_P.SWMaxPos.Value)
                {
                    targetPositionInInternalPositionUnits = targetPositionInInternalPositionUnits - OneRotationInInternalPositionUnits;
                    Trace.WriteLine(Utils.Timestamp + string.Format(" {0}, Rotation normalised: {1} [units]", Utils45.GetNameOfCallingFunction(), (int)targetPositionInInternalPositionUnits));
                }

                // This work-area check only logs; it neither alters nor rejects the target.
                if (targetPositionInInternalPositionUnits < ServoController_Paxis.SwMinPosWorkarea.Value || targetPositionInInternalPositionUnits > ServoController_Paxis.SwMaxPosWorkarea.Value)
                {
                    Trace.WriteLine(Utils.Timestamp + string.Format(" {0}, Rotation outside workarea: {1} [units], will be clipped between {2} and {3}", Utils45.GetNameOfCallingFunction(), (int)targetPositionInInternalPositionUnits, ServoController_Paxis.SwMinPosWorkarea.Value, ServoController_Paxis.SwMaxPosWorkarea.Value));
                }

                // The final gate uses the LMC software limits, inclusive at both ends; outside
                // them an exception is thrown and nothing is prepared.
                if (_LMCAxis_P.SWMinPos.Value <= targetPositionInInternalPositionUnits && targetPositionInInternalPositionUnits <= _LMCAxis_P.SWMaxPos.Value)
                {
                    PrepareMoveAbsPosition(motionAxis, targetPositionInInternalPositionUnits, speedInInternalPositionUnitsPerSec);
                }
                else
                {
                    throw new ExternalMotionPlatformGen2Exception(String.Format("High Force machine, Rotational move to {0} [units], not between {1} and {2}", (int)targetPositionInInternalPositionUnits, _LMCAxis_P.SWMinPos.Value, _LMCAxis_P.SWMaxPos.Value), ApplicationErrors.CommandNotSupported);
                }
            }
            else
            {
                throw new ExternalMotionPlatformGen2Exception("High Force machine, Rotational move on non-P axis, not supported", ApplicationErrors.CommandNotSupported);
            }
        }

        /// <summary>
        /// Runs whatever PrepareMoveAbsPositionLinear or PrepareMoveAbsPositionRotational loaded;
        /// an unpowered axis throws CommandExecutionFailedException with DriveNotOn before the
        /// servo is touched.
        /// </summary>
        public void ExecuteMoveAbsPosition(ExternalMotionPlatformMotionAxes motionAxis)
        {
            ServoController servoController = GetServoControllerForAxis(motionAxis);

            AssertAxisPoweredOn(servoController);

            servoController.ExecuteMoveAbsPosition();
        }

        /// <summary>
        /// Homing also requires the axis to be powered on.
        /// </summary>
        public void StartHoming(ExternalMotionPlatformMotionAxes motionAxis)
        {
            ServoController servoController = GetServoControllerForAxis(motionAxis);

            AssertAxisPoweredOn(servoController);

            servoController.StartHoming();
        }

        /// <summary>
        /// Stop goes straight to the servo without the power check.
        /// </summary>
        public void Stop(ExternalMotionPlatformMotionAxes motionAxis)
        {
            ServoController servoController = GetServoControllerForAxis(motionAxis);
            servoController.Stop();
        }

        /// <summary>
        /// This and the following forwarders pass straight to the axis's servo controller; an axis
        /// other than X, Y, Z or P throws NotImplementedException from the lookup.
        /// </summary>
        public void SetHomePositionOffset(ExternalMotionPlatformMotionAxes motionAxis, double homePosOffset)
        {
            ServoController servoController = GetServoControllerForAxis(motionAxis);
            servoController.SetHomePositionOffset(homePosOffset);
        }

        public void EnableServoController(ExternalMotionPlatformMotionAxes motionAxis, bool enable)
        {
            ServoController servoController = GetServoControllerForAxis(motionAxis);
            servoController.EnableServoController(enable);
        }

        public void BlockAxisInDirection(ExternalMotionPlatformMotionAxes motionAxis, ExternalMotionPlatformMotionDirection motionDirection)
        {
            ServoController servoController = GetServoControllerForAxis(motionAxis);
            servoController.BlockAxisInDirection(motionDirection);
        }

        public void BlockAxisInLastDirection(ExternalMotionPlatformMotionAxes motionAxis)
        {
            ServoController servoController = GetServoControllerForAxis(motionAxis);
            servoController.BlockAxisInLastDirection();
        }

        /// <summary>
        /// Limits are passed on as given; this class does not convert their units.
        /// </summary>
        public void SetAxisWorkAreaLimits(ExternalMotionPlatformMotionAxes motionAxis, double workAreaMin, double workAreaMax)
        {
            ServoController servoController = GetServoControllerForAxis(motionAxis);
            servoController.SetWorkArea(workAreaMin, workAreaMax);
        }
        
        /// <summary>
        /// Forwards in-position only for a powered axis without an LMC axis error, and logs the
        /// ignored event otherwise. The null branch covers properties not yet set, since unknown
        /// axes throw in the lookups instead.
        /// </summary>
        public void HandleEventInPosition(ExternalMotionPlatformMotionAxes motionAxis)
        {
            if (GetServoControllerForAxis(motionAxis) is ServoController servoController && GetLMCAxisForAxis(motionAxis) is LMCAxis lmcAxis)
            {
                if (servoController.IsAxisPoweredOn && !lmcAxis.IsAxisErrorActive())
                {
                    _motionPlatformEventHandler?.HandleEventInPosition(motionAxis);
                }
                else
                {
                    Trace.WriteLine(Utils.Timestamp + string.Format(" {0}, Ignored. Axis ON: {1}, AxisError: {2}", Utils45.GetNameOfCallingFunction(), servoController.IsAxisPoweredOn, lmcAxis.IsAxisErrorActive()));
                }
            }
            else
            {
                Trace.WriteLine(Utils.Timestamp + " " + Utils45.GetNameOfCallingFunction() + ", Ignored. servoController or lmcAxis is null");
            }
        }

        /// <summary>
        /// Referencing and direction-block events pass straight through without filtering.
        /// </summary>
        public void HandleEventIsReferenced(ExternalMotionPlatformMotionAxes motionAxis)
        {
            _motionPlatformEventHandler?.HandleEventIsReferenced(motionAxis);
        }

        public void HandleEventAxisBlockedInDirection(ExternalMotionPlatformMotionAxes motionAxis, ExternalMotionPlatformMotionDirection blockedDirection)
        {
            _motionPlatformEventHandler?.HandleEventAxisBlockedInDirection(motionAxis, blockedDirection);
        }

        /// <summary>
        /// The latch itself is always forwarded; in addition, the first latch after detection is
        /// enabled counts as a touchdown.
        /// </summary>
        public void HandleEventPositionLatched(ExternalMotionPlatformMotionAxes motionAxis)
        {
            LogReceiveSmartNoParams($"{nameof(motionAxis)}: {motionAxis}");

            _motionPlatformEventHandler?.HandleEventPositionLatched(motionAxis);
            
            // If touchdown was enabled (elsewhere in the application), we received a latched event (raised by the PLC whenever the keyence reported to the PLC, dooesn't matter if that is 10us after enabling touchdown),
            // remember that we sent the event 'down' and start paying attention to the 'focus out' event of the keyence
            if (_touchdownDetectionEnabled && !_isTouchdownActiveSent)
            {
                LogReceiveSmartWithParams($" raise touchdown event - latch");
                // The event goes out, or is deferred, before _isTouchdownActiveSent is set, and
                // from then on further active events from both the latch and the sensor path are
                // blocked.
                FireOrDeferTouchdownEvent(tdActive: true);
                _isTouchdownActiveSent = true;
                LogLatchInformation(motionAxis);
            }
        }

        /// <summary>
        /// Logs the Z-axis latch position, velocity and joystick speed, whichever axis is named in
        /// the label.
        /// </summary>
        private void LogLatchInformation(ExternalMotionPlatformMotionAxes motionAxis)
        {
            double latchedPosition = ServoController_Zaxis.GetLatchedPosition();    // in [m]
            double lastVelocity = _LMCAxis_Z.GetActualVelocity();
            double lastJoystickInput = JoystickConverter_Z.GetJoystickSpeed(); // in [m/s}

            Trace.WriteLine(Utils.Timestamp + string.Format("   EMPv2 {0}-axis latched with: {1}:{2:F6} [m], {3}:{4:F6} [m/s], {5}:{6:F6} [m/s]",
                    motionAxis,
                    nameof(latchedPosition), latchedPosition,
                    nameof(lastVelocity), lastVelocity,
                    nameof(lastJoystickInput), lastJoystickInput
                    )
                );
        }

        /// <summary>
        /// Reacts to hardware joystick status only while global mapping is on: a release on an axis
        /// allowed joystick control switches mapping off for every axis and records that hardware
        /// caused it.
        /// </summary>
        public void AxisJoystickStatusChanged(ExternalMotionPlatformMotionAxes motionAxis, bool joysticksOn)
        {
            Trace.WriteLine(Utils.Timestamp + string.Format(" {0}, {1}: {2} ({3})", Utils45.GetNameOfCallingFunction(), nameof(joysticksOn), joysticksOn, motionAxis));

            // Only send the event if the host app has enabled joystick for all axes
            if (_isJoystickMappingForAllAxesEnabled)
            {
                foreach (var axis in Axes)
                {
                    // Unchecked, but the PLC shows joystick status up, so just switch joystick status to off when a +/- axis is released
                    if (axis.MotionAxis == motionAxis && axis.IsJoystickControlAllowed && !joysticksOn)
                    {
                        WasJoystickMappingDisabledByHardwareInterrupt = true;
                        EnableJoystickMapping(false);
                    
                        break;  // Break out of the foreach
                    }
                }
            }
        }


        /// <summary>
        /// Turns joystick mapping on or off for every axis allowed joystick control, then tells the
        /// host. Enabling while touchdown is not verified as safe marks touchdown unsafe but still
        /// goes ahead.
        /// </summary>
        public void EnableJoystickMapping(bool enabled)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: enable: {1}", Utils45.GetNameOfCallingFunction(), enabled));

            if (enabled && !IsTouchdownSafe())
            {
                touchdownUnsafe = true;
            }
            
            if (enabled)
            {
                WasJoystickMappingDisabledByHardwareInterrupt = false;
            }

            // Set now, because function EnableJoystickMapping(axis, enabled) relies on the value (could be 1 axis failed as a result.. just enable all of them)
            _isJoystickMappingForAllAxesEnabled = enabled;

            try
            {
                // Axes not allowed joystick control are skipped and keep their current servo
                // state.
                foreach (var axis in Axes)
                {
                    if (axis.IsJoystickControlAllowed)
                    {
                        EnableJoystickMapping(axis.MotionAxis, enabled);
                    }
                }

                _motionPlatformEventHandler?.HandleEventJoystickMappingEnabled(enabled);
            }
            catch (CommandExecutionFailedException ex)
            {
                // Rollback on a failed enable: the flag and every axis, allowed or not, are
                // switched off, the error is routed by HandleException, and the host hears false.
                // A failure while disabling is caught and nothing more is done.
                if (enabled)
                {
                    _isJoystickMappingForAllAxesEnabled = false;
                    foreach (var axis in Axes)
                    {
                        EnableJoystickMapping(axis.MotionAxis, false);
                    }

                    HandleException(ex);

                    _motionPlatformEventHandler?.HandleEventJoystickMappingEnabled(false);
                }
            }
        }

        /// <summary>
        /// Changes one axis's permission. Disabling always reaches the servo; enabling reaches the
        /// servo only while global mapping is on, otherwise the axis is just marked and takes
        /// effect at the next EnableJoystickMapping(true).
        /// </summary>
        public void EnableJoystickAxis(ExternalMotionPlatformMotionAxes motionAxis, bool enabled)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: axis: {1}, enable: {2}", Utils45.GetNameOfCallingFunction(), motionAxis, enabled));

            foreach (var axis in Axes)
            {
                if (axis.MotionAxis == motionAxis)
                {
                    axis.IsJoystickControlAllowed = enabled;

                    // Setting the value to false always works, the axis is removed from joystick control and handled as CNC 
                    if (!enabled)
                    {
                        EnableJoystickMapping(motionAxis, enabled);
                    }
                    // If needed, setting the '_isJoystickMappingForAllAxesEnabled=true' on first individual axis is on causes the service to enable the joystick mapping for all other '_isJoystickMappingForAllAxesEnabled ? true : false'
                    else if (_isJoystickMappingForAllAxesEnabled)
                    {
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: axis: {1}, enable: {2}, pass to PLC", Utils45.GetNameOfCallingFunction(), motionAxis, enabled));

                        EnableJoystickMapping(motionAxis, enabled);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// DriveNotOn, as raised by AssertAxisPoweredOn, goes to the host handler and is dropped if
        /// none is set; every other failure goes to the general handler.
        /// </summary>
        private void HandleException(CommandExecutionFailedException ex)
        {
            // Mapping joystick to axis failed because the drive is off.  (Srdr: Servo is disabled / drive is off)
            if (ex.ErrorNumber == (int)SigmaInterfaceApplicationErrors.DriveNotOn)
            {
                _motionPlatformEventHandler?.HandleException(ex);
            }
            else
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Only P supports subscribing to joystick output; the other axes throw
        /// CommandNotSupported.
        /// </summary>
        public void SubscribeToJoystickInput(ExternalMotionPlatformMotionAxes motionAxis, bool enabled)
        {
            if (motionAxis == ExternalMotionPlatformMotionAxes.P)
            {
                JoystickConverter_P.EnableJoystickOutput(enabled);
            }
            else
            {
                throw new ExternalMotionPlatformGen2Exception(string.Format(CultureInfo.InvariantCulture, "{0}: not implemented for {1}", Utils45.GetNameOfCallingFunction(), motionAxis),  ApplicationErrors.CommandNotSupported);
            }
        }

        /// <summary>
        /// Converts an SI velocity to internal units by dividing by the axis factor: 0.01 m/s on X
        /// gives 0.01 / 1e-8 = 1,000,000 units/s, and 10°/s on P gives 10 / 0.001 = 10,000. A zero
        /// factor throws before the division.
        /// </summary>
        public void SetMaxVelocityJoystick(ExternalMotionPlatformMotionAxes motionAxis, double maxVelocity)
        {
            var joystickConverter = GetJoystickConverterForAxis(motionAxis);
            var lmcAxis = GetLMCAxisForAxis(motionAxis);

            if (lmcAxis.LMCPositionUnitsToSIUnits != 0.0)
            {
                // This is the SIUnitsToInternalPositionUnits value
                double maxVelocityInInternalUnits = maxVelocity / lmcAxis.LMCPositionUnitsToSIUnits;
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: maxVelocity: {1:F3} [m/s] ( = {2} [IU])", Utils45.GetNameOfCallingFunction(), maxVelocity, maxVelocityInInternalUnits));

                // A null converter is skipped silently; unknown axes have already thrown in the
                // lookup.
                if (joystickConverter != null)
                {
                    joystickConverter.SetMaxVelocityJoystick(maxVelocityInInternalUnits);
                }
            }
            else
            {
                throw new ExternalMotionPlatformGen2Exception(String.Format(CultureInfo.InvariantCulture, "{0}: 'lmcAxis.LMCPositionUnitsToSIUnits' cannot be zero, axis: {1}", Utils45.GetNameOfCallingFunction(), motionAxis), ApplicationErrors.InitializationError);
            }
        }

        /// <summary>
        /// Per-axis switch: unavailable servos are skipped without error, and enabling an available
        /// but unpowered axis throws DriveNotOn, which the caller's catch turns into a rollback.
        /// </summary>
        private void EnableJoystickMapping(ExternalMotionPlatformMotionAxes axis, bool enable)
        {
            ServoController servoController = GetServoControllerForAxis(axis);
            if (servoController.IsServoAvailable())
            {
                if (enable)
                {
                    AssertAxisPoweredOn(servoController);
                }

                servoController.EnableJoystickControl(enable);
            }
        }

        /// <summary>
        /// Without a handler only the latest state is kept, overwriting any earlier deferred value.
        /// </summary>
        private void FireOrDeferTouchdownEvent(bool tdActive)
        {
            if (_motionPlatformEventHandler != null)
            {
                _motionPlatformEventHandler.HandleEventTouchdownDetected(ExternalMotionPlatformMotionAxes.Z, tdActive);
            }
            else
            {
                _deferredTouchdownEvent = tdActive;
            }
        }

        /// <summary>
        /// Attaches the host handler and brings it up to date: children get it, the readiness
        /// events are sent, current servo and power states are pushed, any deferred touchdown state
        /// is replayed, and touchdown set-up is retried. The handler is called directly, so it must
        /// not be null.
        /// </summary>
        public void SetEventHandler(in IExternalMotionPlatformEventHandler motionPlatformEventHandler)
        {
            Utils45.LogFunctionCall(this);

            lock (_syncObjectCallingHandleEventReadyInitializing)
            {
                _motionPlatformEventHandler = motionPlatformEventHandler;
                // Children receive the handler before the host is told it may configure, so their
                // events are routed to it from then on.
                SetExternalMotionPlatformEventHandlerInChildObjects(motionPlatformEventHandler);
                _motionPlatformEventHandler.HandleEventReadyForConfiguration();

                // Thread-safety : if the event HandleEventReadyInitializing() is already received: Initializing has been done: call HandleEventReadyInitializing()
                if (Connected)
                {
                    motionPlatformEventHandler.HandleEventReadyInitializing();
                }
            }

            // Update the axes states (of enabled) to the EventHandler
            foreach (ServoController servoController in new List<ServoController>() { ServoController_Xaxis, ServoController_Yaxis, ServoController_Zaxis, ServoController_Paxis })
            {
                // Each servo reports its current enabled state, outside the lock, so a handler
                // attached late still gets the states it missed.
                servoController.UpdateCurrentStatusToEventHandler();
            }

            UpdateAllAxesPoweredOnState();

            if (_deferredTouchdownEvent != null)
            {
                _motionPlatformEventHandler.HandleEventTouchdownDetected(ExternalMotionPlatformMotionAxes.Z, (bool)_deferredTouchdownEvent);
            }

            // Retried here because touchdown set-up needs the handler; it does nothing while
            // Initialize or the clamping provider is still missing.
            InitialiseTouchdownAndClamping();
        }

        /// <summary>
        /// Only these six children take the handler; passing null, as Dispose does, detaches them.
        /// </summary>
        private void SetExternalMotionPlatformEventHandlerInChildObjects(in IExternalMotionPlatformEventHandler motionPlatformEventHandler)
        {
            List<INeedsExternalMotionPlatformEventHandlerEventHandler> needsEventHandlerList = new List<INeedsExternalMotionPlatformEventHandlerEventHandler>()
            {
                SystemMaster,
                _LMCAxis_X,
                _LMCAxis_Y,
                _LMCAxis_Z,
                _LMCAxis_P,
                JoystickConverter_P
            };

            foreach (var needsEventHandler in needsEventHandlerList)
            {
                needsEventHandler.SetExternalMotionPlatformEventHandlerEventHandler(motionPlatformEventHandler);
            }
        }
        
        /// <summary>
        /// Exit only stops and locks the axes; the servers are released in Dispose.
        /// </summary>
        public void Exit()
        {  
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, Utils.Timestamp + " {0}() {1}.", Utils45.GetNameOfCallingFunction(), nameof(StopAndLockAllAxes)));
            StopAndLockAllAxes();
        }

        /// <summary>
        /// Called after a status abort caused by touchdown. It can re-enable joysticks after a
        /// one-second wait, then clears touchdown if one was sent and the sensor output has
        /// dropped; otherwise it sets a flag so that the next sensor-inactive event completes the
        /// clearing.
        /// </summary>
        public void HandleStatusAbortedBecauseOfTouchdown(bool enableJoysticks)
        {
            if (enableJoysticks)
            {
                // At a status abort the system falls to normal operation, so he starts moving z-axis (sometimes) !! Therefore some delay needed.

                Thread.Sleep(TimeSpan.FromSeconds(1.0));

                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, Utils.Timestamp + " {0}() {1}.", Utils45.GetNameOfCallingFunction(), "Re-enable joysticks"));
                EnableJoystickMapping(true);
            }

            // Send touchdown to indicate completion of process
            if (_isTouchdownActiveSent && !KeyenceDistanceSensor.IsOutputTriggerHigh())
            {
                LogReceiveSmartWithParams($"clear touchdown event");
                // Safety is re-evaluated before the inactive event, so the host sees the updated
                // model first.
                VerifyAndSignalIfTouchdownIsSafe();
                FireOrDeferTouchdownEvent(tdActive: false);
                _isTouchdownActiveSent = false;
            }
            else
            {
                // Also set when no touchdown was sent, so the next inactive sensor event sends
                // touchdown-inactive in either case.
                isTouchdownActiveWhenAbortStatusHandled = true;
            }
        }

        /// <summary>
        /// Irrevocably switch the joystick and enabled state off
        /// </summary>
        private void StopAndLockAllAxes()
        {
            // Applied to all four servos, available or not, and progress is reported once
            // afterwards.
            foreach (ServoController servoController in ServoControllers)
            {
                servoController.AxisOffAndLock();
            }

            Utils.ReportProgress("All axes disabled");
        }

        /// <summary>
        /// Exercises the clamp once at start-up: a failing clamp is only logged, while a failing
        /// unclamp blocks Z downward, marks touchdown unsafe and rethrows to
        /// InitialiseTouchdownAndClamping. On success the host is sent touchdown-inactive.
        /// </summary>
        private void InitTestAndUnclampTool()
        {
            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}() - checking touchdown functionality.", Utils45.GetNameOfCallingFunction()));

            // This is called before check if tool is clamped 
            _isToolClamped = false;

            // Flip it open and closed, so we can start working without it throwing
            try
            {
                // The state was forced to unclamped just above, so ClampTool(true) really actuates
                // instead of taking the already-clamped shortcut.
                ClampTool(true);
            }
            catch (ExternalMotionPlatformGen2Exception ex)
            {
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}: Initialisation clamp failed, tool was already clamped? ({1})", Utils45.GetNameOfCallingFunction(), ex.Message));
            }

            try
            {
                ClampTool(false);
            }
            catch (ExternalMotionPlatformGen2Exception ex)
            {
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}: Initialisation failed, unclamping is not working correctly, set touchdown active ({1})", Utils45.GetNameOfCallingFunction(), ex.Message));
                BlockZAxisDownAndSendUnsafeEvent();
                throw;
            }

            FireOrDeferTouchdownEvent(tdActive: false);
        }

        /// <summary>
        /// Blocks negative Z motion and then flags touchdown unsafe, which informs the host when a
        /// handler exists.
        /// </summary>
        private void BlockZAxisDownAndSendUnsafeEvent()
        {
            ServoController servoController = GetServoControllerForAxis(ExternalMotionPlatformMotionAxes.Z);
            servoController?.BlockAxisInDirection(ExternalMotionPlatformMotionDirection.Neg);
            touchdownUnsafe = true;
        }

        /// <summary>
        /// Does work only when Initialized, a clamping provider and a handler are all present; all
        /// three places that supply them call it, so the last arrival does the set-up and a later
        /// call repeats it. Order: mark initialised, apply the deferred detection state, null the
        /// sensor, test the clamp, apply a deferred landing force.
        /// </summary>
        private void InitialiseTouchdownAndClamping()
        {
            if (Initialized && ClampingProvider != null && _motionPlatformEventHandler != null)
            {
                // Set first, so that EnableTouchdownDetection and SetTouchdownForceLimit below act
                // instead of deferring again.
                isTouchdownInitialized = true;

                // Init-program in RTC sets the Keyence-sensor to focus-out.
                EnableTouchdownDetection(_deferredTouchdownStateEnabled);

                // Init HF with the 'focus-out'. It offsets the sensor so it will react to the 'out-of-range' Z-moves. If not issued at startup time, the keyence-GPI is in an undefined state
                NullTouchdownSensor();

                try
                {
                    // Check z-movement, make sure move down is not blocked, also unclamp tools at initialisation
                    InitTestAndUnclampTool();
                }
                catch (Exception e)
                {
                    // Start-up failures are reported, the cause first and then a message-box
                    // error, but not rethrown, so the remaining steps still run.
                    Utils.HandleException(e);
                    Utils.HandleException(new ExternalMotionPlatformGen2Exception($"{Utils45.GetNameOfCallingFunction()}: Touchdown initialisation failed. Check touchdown sensor and restart the software to clear the error.", ApplicationErrors.InitializationError) { ShowInMessageBox = true } );
                }
                
                // A zero landing force means none was requested, and the sensor keeps the preset
                // position set above.
                if (_deferredlandingForce > 0.0)
                {
                    SetTouchdownForceLimit(_deferredlandingForce);        // This calls NullTouchdownSensor() and EnableTouchdownSensor()
                }
            }
        }

        /// <summary>
        /// Touchdown from the sensor side: active is forwarded once while detection is on; inactive
        /// matters only when an earlier abort handling left the clearing pending.
        /// </summary>
        public void HandleEventTouchdownDetected(ExternalMotionPlatformMotionAxes motionAxis, bool tdIsActive)
        {
            LogReceiveSmartWithParams($"{nameof(tdIsActive)}: {tdIsActive}");

            // Active and inactive are send asynchronously by the Z-axis sensor
            if (tdIsActive)
            {
                if (_touchdownDetectionEnabled && !_isTouchdownActiveSent)
                {
                    LogReceiveSmartWithParams($" raise touchdown event - keyence");
                    FireOrDeferTouchdownEvent(tdActive: true);
                    _isTouchdownActiveSent = true;
                }
            }
            else
            {
                // HandleStatusAbortedBecauseOfTouchdown() was received, but not acted on, now we can
                if (isTouchdownActiveWhenAbortStatusHandled)
                {
                    _isTouchdownActiveSent = false;
                    isTouchdownActiveWhenAbortStatusHandled = false;

                    // Update the model: is needed by the host-application (they bark if you send the tdEvent as the first updated thing)
                    VerifyAndSignalIfTouchdownIsSafe();

                    FireOrDeferTouchdownEvent(tdActive: false);
                }
            }
        }

        /// <summary>
        /// Commanded clamp state, not a measurement.
        /// </summary>
        public bool ToolClamped => _isToolClamped;


        /// <summary>
        /// Stores the provider and retries touchdown set-up, which needs it.
        /// </summary>
        public void SetClampingProvider(in IClampingProvider clampingProvider)
        {
            ClampingProvider = clampingProvider;

            // In case the event HandleEventTouchdownDetected() is called before the clamping provider arrives (this happens at startup)
            InitialiseTouchdownAndClamping();
        }

        /// <summary>
        /// Set the z-axis position at one end of the workarea (depending on touchdown type, positive (0) or negative (-1)
        /// </summary>
        public void NullTouchdownSensor()
        {
            Utils45.LogFunctionCall(this);

            // Presetting is refused while the sensor output is triggered; the refusal is reported,
            // not thrown.
            if (KeyenceDistanceSensor.IsOutputTriggerHigh())
            {
                Utils.ReportError(new ExternalMotionPlatformGen2Exception("High Force machine, nulling touchdownsensor failed because touchdown is active", ApplicationErrors.NotAllowedWhenTouchdownIsActive));
            }
            else
            {
                KeyenceDistanceSensor?.ExecurePreset();
            }
        }

        /// <summary>
        /// Clamp or unclamp the touchdown tool and verify the measured clamp distance
        /// </summary>
        public void ClampTool(bool clamp)
        {
            // Requesting the current state only logs, with no actuation and no checks.
            if (_isToolClamped != clamp)
            {
                _isClampingDistanceCheckedOk = false;

                // zpos is in meter
                double zpos = GetCurrentClampDistance();
                // The force before actuation is only logged, e.g. 0.000002 m × 1,000,000 N/m = 2
                // N.
                double force = zpos * SpringConstant;

                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}, current touchdown force = {1:0.000} [N]", Utils45.GetNameOfCallingFunction(), force));

                // The state is committed before the one-second settle and the checks, so a failed
                // check leaves it at the requested value with _isClampingDistanceCheckedOk false.
                ClampingProvider.ClampTouchdownTool(clamp);
                _isToolClamped = clamp;

                Thread.Sleep(TimeSpan.FromSeconds(1.0));

                // Current clamp distance
                double currentClampDistance = GetCurrentClampDistance();

                // Max clamp allowed
                double maxClampDistance = GetMaxClampDistanceInM();

                // _lastMeasuredClampDistance
                _lastMeasuredClampDistance = currentClampDistance - zpos;
                
                // Worked case: 0.0010 m before and 0.0013 m after gives 0.0003 m (300 µm). It
                // fails here only if the sensor's maximum is below that; it must then be positive
                // for a clamp and at least 0.0001 m in size.
                if (Math.Abs(_lastMeasuredClampDistance) > maxClampDistance)
                {
                    throw new ExternalMotionPlatformGen2Exception(String.Format(CultureInfo.InvariantCulture, "{0}: Clamping failed. Check if clamping unit is loose. (Absolute (un-)clamp-distance: {1:0.0} [µm] cannot be >= {2:0.0} [µm])", Utils45.GetNameOfCallingFunction(), DefaultSpringConstant * _lastMeasuredClampDistance, DefaultSpringConstant * maxClampDistance), ApplicationErrors.ClampingFailed) { ShowInMessageBox = true };
                }

                _lastMeasuredClampDistance = currentClampDistance - zpos;

                // Zero passes this sign test but is then caught by the minimum-size check.
                if ((clamp && _lastMeasuredClampDistance < 0.0) || (!clamp && _lastMeasuredClampDistance > 0.0))
                {
                    throw new ExternalMotionPlatformGen2Exception(String.Format(CultureInfo.InvariantCulture, "{0}: Clamping inverted? Check air pressure line connection for clamping unit. (measured {1}clamp-distance: {2:0.0} [µm] should be {3} 0)", Utils45.GetNameOfCallingFunction(), clamp ? "" : "un-", DefaultSpringConstant * _lastMeasuredClampDistance, clamp ? ">" : "<"), ApplicationErrors.ClampingFailed) { ShowInMessageBox = true };
                }

                // Min clamp distance required
                double minClampDistanceInMicroMeter = 100.0;
                // 0.0001 m is the same 100 µm minimum named just above.
                if (Math.Abs(_lastMeasuredClampDistance) < 0.0001)
                {
                    throw new ExternalMotionPlatformGen2Exception(String.Format(CultureInfo.InvariantCulture, "{0}: Clamping failed. Check air pressure for clamping unit. (Absolute of measured (un-)clamp-distance: {1:0.0} [µm] should be >= {2:0.0} [µm])", Utils45.GetNameOfCallingFunction(), Math.Abs(DefaultSpringConstant * _lastMeasuredClampDistance), minClampDistanceInMicroMeter * 1.0), ApplicationErrors.ClampingFailed) { ShowInMessageBox = true };
                }
                
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}, {1}clamp distance = {2:0.0} [µm], measured {1}clamp-distance is enough.", Utils45.GetNameOfCallingFunction(), clamp ? "" : "un-", DefaultSpringConstant * _lastMeasuredClampDistance));

                // Reached only when all three checks pass; safety may then be cleared, although
                // after a clamp IsTouchdownSafe still fails because the tool is clamped.
                _isClampingDistanceCheckedOk = true;
                VerifyAndSignalIfTouchdownIsSafe();
            }
            else
            {
                Trace.WriteLine(String.Format("{0}, already {1}clamped", Utils45.GetNameOfCallingFunction(), clamp ? "" : "un-"));
            }
        }

        /// <summary>
        /// All four conditions must hold: touchdown initialised, last clamp check passed, tool
        /// unclamped, and the sensor's touchdown level below its maximum clamp distance.
        /// </summary>
        private bool IsTouchdownSafe()
        {
            if (this.isTouchdownInitialized && _isClampingDistanceCheckedOk && !_isToolClamped && KeyenceDistanceSensor.GetTouchdownLevelInM() < GetMaxClampDistanceInM())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the indication that touchdown is safe to the EventHandler and sets 'touchdownUnsafe' to false. Otherwise do nothing.
        /// This function changes the value of local member variable 'touchdownUnsafe' and serves as the one and only place where the member variable setter & EventHandler are called to maintain threadsafety and consistency.
        /// </summary>
        private void VerifyAndSignalIfTouchdownIsSafe()
        {
            // Only ever clears the flag; the callers are the ones that set it.
            if (IsTouchdownSafe())
            {
                // Reset this flag: verified ok, and signal to the EventHandler
                touchdownUnsafe = false;
            }
        }

        /// <summary>
        /// Sets the touchdown trigger position from the landing force and the spring constant.
        /// </summary>
        /// <param name="landingForceInN"></param>
        public void SetTouchdownForceLimit(double landingForceInN)
        {
            // Before initialisation the value is only stored, for InitialiseTouchdownAndClamping
            // to apply later; a later call overwrites it.
            if (KeyenceDistanceSensor == null || !isTouchdownInitialized)
            {
                // Do this during init. This function is repeatedly entered. Store it later
                _deferredlandingForce = landingForceInN;
            }
            else if (_isToolClamped)
            {
                // With the tool clamped no position is written; touchdown is only marked unsafe.
                Trace.WriteLine(Utils.Timestamp + $"{Utils45.GetNameOfCallingFunction()}() called with clamped tool. Ignored, touchdown does not work when the tool is clamped. Set touchdownUnsafe.");

                // Touchdown is not safe any more, user is informed by EventHandler
                touchdownUnsafe = true;
            }
            else
            {
                // The sensor is preset before the force is validated.
                NullTouchdownSensor();

                if (SpringConstant <= 0.0)
                {
                    throw new ExternalMotionPlatformGen2Exception($"{Utils45.GetNameOfCallingFunction()}: SpringConstantNperMeter cannot be <= 0", ApplicationErrors.SpringConstantLessThan0);
                }

                // Distance = Force/SpringConstantNperMeter
                double zpos = landingForceInN / SpringConstant;    // in [m]
                // Example: 5 N at the default 1,000,000 N/m gives 0.000005 m (5 µm). A zero or
                // negative force gives zpos ≤ 0 and throws, after the preset has already run.
                if (zpos <= 0.0)
                {
                    throw new ExternalMotionPlatformGen2Exception(String.Format(CultureInfo.InvariantCulture, "{0}: triggerDistance = {1} [m]: cannot be <= 0 [m]", Utils45.GetNameOfCallingFunction(), zpos), ApplicationErrors.TriggerDistanceLessThan0);
                }

                // Set the new position
                KeyenceDistanceSensor.SetTouchdownPosition(zpos);
                // Setting a force always switches detection on as well.
                EnableTouchdownDetection(true);

                // Verify if we are safe for continuation: now that a touchdown-position was assigned, we must validate it's safe    
                if (touchdownUnsafe)
                {
                    // If so, update the model and inform the application
                    VerifyAndSignalIfTouchdownIsSafe();
                }
            }
        }

        /// <summary>
        /// Before initialisation only the requested state is stored. Afterwards the PLC
        /// latched-position flag is cleared first and then the state is stored.
        /// </summary>
        public void EnableTouchdownDetection(bool enable)
        {
            ServoController servoControllerZ = GetServoControllerForAxis(ExternalMotionPlatformMotionAxes.Z);
            if (servoControllerZ == null || !isTouchdownInitialized)
            {
                // Do this during init. This function may be repeatedly entered. Store it later
                _deferredTouchdownStateEnabled = enable;
            }
            else
            {
                // The Z servo's latched-position flag is reset before the detection state changes,
                // and this happens whether detection is being enabled or disabled.
                servoControllerZ.WriteLatchedPositionChangedFlag(false);
                _touchdownDetectionEnabled = enable;

                if (!enable)
                {
                    // If the touchdown PLC-GPIO is ON, clear it. Drop it after pressing 'stop' before the machine has a chance to get here, we must clear it anyway to be able to start again
                    if (!KeyenceDistanceSensor.IsTouchdownPositionMax())
                    {
                        // Moving the trigger position to its maximum releases an active trigger;
                        // the one-second sleep runs only when that change was needed.
                        KeyenceDistanceSensor.SetTouchdownPositionToMax();
                        Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()} Adding 1.0 seconds delay, to clear the touchdown.");
                        Thread.Sleep(TimeSpan.FromSeconds(1.0));
                    }

                    // At this moment z is switched off, the user cannot move the machine using the pendant. If the joystick command is off, robust HF can always Return
                    if (_isJoystickMappingForAllAxesEnabled)
                    {
                        touchdownUnsafe = true;     // Violates safety, needs "stop usage and re-initialisation" to make it safe again
                    }
                }
            }
        }

        /// <summary>
        /// Enables Z axis & keyence "slope zero" (don't care about the sign) --> corresponds to TouchdownPresent.
        /// </summary>
        public void EnableToolProtection(bool enable)
        {
            EnableTouchdownDetection(enable);
        }

        /// <summary>
        /// Returns the last measured (un-)clamp distance in [m].
        /// </summary>
        public double GetClampDistanceCorrection()
        {
            // Logs in micrometres (metres × 1,000,000) but returns metres, e.g. 0.0003 is logged
            // as 300.0 µm.
            base.LogSend(string.Format(CultureInfo.InvariantCulture, "{0}: {1} = {2:0.0} [µm]", Utils45.GetNameOfCallingFunction(), nameof(_lastMeasuredClampDistance), DefaultSpringConstant * _lastMeasuredClampDistance));

            return _lastMeasuredClampDistance;
        }

        /// <summary>
        /// Raw sensor reading in metres; ClampTool takes it before and after actuation.
        /// </summary>
        public double GetCurrentClampDistance()
        {
            return KeyenceDistanceSensor.GetCurrentPositionInM();
        }

        /// <summary>
        /// The maximum allowed clamp distance in [m], as reported by the distance sensor.
        /// </summary>
        private double GetMaxClampDistanceInM()
        {
            return KeyenceDistanceSensor.GetMaxClampDistanceInM();
        }

        /// <summary>
        /// Only the linear component f1 is used to set the spring constant, the rest is discarded.
        /// </summary>
        public void SetTouchdownCalibrationData(double f0, double f1, double f2, double f3)
        {
            // f1 is taken in N/µm and scaled to N/m, so f1 = 2 gives 2,000,000 N/m. Zero or
            // negative restores the default and reports an error without throwing; f0, f2 and f3
            // are ignored.
            if (f1 > 0.0)
            {
                SpringConstant = f1 * DefaultSpringConstant;
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}: Setting touchdown parameters, only linear component is set: '{1} [N/m]', rest is discarded.", Utils45.GetNameOfCallingFunction(), SpringConstant));
            }
            else
            {
                SpringConstant = DefaultSpringConstant;
                Utils.ReportError(new ApplicationException(String.Format(CultureInfo.InvariantCulture, "{0}: Springconstant cannot be set to 0, using default:{1} [N/µm] instead.", Utils45.GetNameOfCallingFunction(), DefaultSpringConstant)));
            }
        }
        
        /// <summary>
        /// Passes this instance as IPeripheral to the overview control.
        /// </summary>
        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            IPeripheral peripheral = this;
            return new UserControlOverView(in peripheral);
        }

        /// <summary>
        /// Called during MachineConfigurationControl.WriteXml (this happens when the user presses ok after configuration) and also starting from a machine property overview. Must return valid XML.
        /// </summary>
        /// <param name="writer"></param>
        public void ReportConfiguration(XmlWriter writer)
        {
        }

        public void SanityCheck()
        {
        }

        /// <summary>
        /// updateNowAndWait is not used, and the cached actual position is returned. Only Phi is
        /// served; any other axis, or a missing P axis object, yields 0.
        /// </summary>
        public double GetPositionRotational(RotationalAxis rotationalAxis, bool updateNowAndWait)
        {
            if (rotationalAxis == RotationalAxis.Phi && _LMCAxis_P != null)
            {
                return _LMCAxis_P.ActualPosition;   // [°], 0.001° resolution
            }
            else
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: called for unknown axis {1}, return 0.", Utils45.GetNameOfCallingFunction(), rotationalAxis));
                return 0.0;
            }
        }

        public double GetMaxRotationalAxisSpeed(RotationalAxis rotationalAxis)
        {
            Utils.ReportError(new ApplicationException(string.Format(CultureInfo.InvariantCulture, "{0}: NYI.", Utils45.GetNameOfCallingFunction())));
            return 0.0;
        }

        public void GotoAbsPositionRotational(RotationalAxis rotationalAxis, double positionInDegrees, double speedInDegreesPerSec)
        {
            Utils.ReportError(new ApplicationException(string.Format(CultureInfo.InvariantCulture, "{0}: NYI.", Utils45.GetNameOfCallingFunction())));
        }

        /// <summary>
        /// Slow-speed handling, including the velocity limits below, is delegated entirely to
        /// SlowSpeedModeHF.
        /// </summary>
        public bool SlowSpeedModeEnabled { get => SlowSpeedModeHF.SlowSpeedModeEnabled; set => SlowSpeedModeHF.SlowSpeedModeEnabled = value; }
        public double RotationTimeExtraMargin => SlowSpeedModeHF.RotationTimeExtraMargin;

        public double LimitRotationalVelocityIfSlowSpeedMode(double rotationalVelocity)
        {
            return SlowSpeedModeHF.LimitRotationalVelocityIfSlowSpeedMode(rotationalVelocity);
        }

        public double LimitLinearVelocityIfSlowSpeedMode(double velocity)
        {
            return SlowSpeedModeHF.LimitLinearVelocityIfSlowSpeedMode(velocity);
        }
        
        /// <summary>
        /// Reads the raw analogue joystick channel mapped to the axis by
        /// GetAnalogueInputIdForMotionAxis.
        /// </summary>
        internal double GetCurrentAnalogueJoystickInput(ExternalMotionPlatformMotionAxes motionAxis)
        {
            AI075_Server.AnalogueInputId inputId = GetAnalogueInputIdForMotionAxis(motionAxis);
            double currentActualAnalogueInput = AIO75_Server.ReadAnalogueInput(inputId);

            return currentActualAnalogueInput;
        }

        /// <summary>
        /// Reads the channel given by GetAnalogueInputIdForJoystickReferenceVoltage, which is the
        /// same for every axis.
        /// </summary>
        internal double GetCurrentJoystickInputReferenceVoltage()
        {
            AI075_Server.AnalogueInputId inputId = GetAnalogueInputIdForJoystickReferenceVoltage();
            double currentActualAnalogueInput = AIO75_Server.ReadAnalogueInput(inputId);

            return currentActualAnalogueInput;
        }

        /// <summary>
        /// Zero point and offset voltage are forwarded to the axis's joystick converter; unknown
        /// axes throw in the lookup.
        /// </summary>
        internal void SetZeroPointAnalogueJoystickInput(ExternalMotionPlatformMotionAxes motionAxis, double zeroValue)
        {
            GetJoystickConverterForAxis(motionAxis)?.SetZeroPointAnalogueInput(zeroValue);
        }

        internal void SetZeroPointJoystickOffsetVoltage(ExternalMotionPlatformMotionAxes motionAxis, double offset)
        {
            GetJoystickConverterForAxis(motionAxis)?.SetZeroPointOffsetVoltage(offset);
        }

        /// <summary>
        /// While SystemMaster reports slow speed as confirmed, stacklight requests are dropped here
        /// rather than forwarded.
        /// </summary>
        public void SetState(IStacklightState stacklightState)
        {
            if (!SystemMaster.SlowSpeedConfirmed.Value)
            {
                // This sets the stacklight as configured corresponding to 'StacklightCommand(String stacklightState)' in the XML.
                BalluffStacklight?.SetState(stacklightState);
            }
        }

        /// <summary>
        /// Clearing follows the same slow-speed rule as SetState.
        /// </summary>
        public void Clear()
        {
            if (!SystemMaster.SlowSpeedConfirmed.Value)
            {
                BalluffStacklight?.Clear();
            }
        }

        /// <summary>
        /// Explicit interface implementation; returns null when no stacklight exists.
        /// </summary>
        UIElement IStacklightMef.UIElementStatusBar()
        {
            return BalluffStacklight?.UIElementStatusBar();
        }

        /// <summary>
        /// Raised by RequestSaveConfiguration with the current XML configuration bytes.
        /// </summary>
        public event EventHandler<SaveConfigurationRequestEventArgs> SaveConfigurationRequested;

        /// <summary>
        /// Lets other classes of the assembly ask the host to persist the current configuration
        /// under this type's name.
        /// </summary>
        internal void RequestSaveConfiguration()
        {
            SaveConfigurationRequested?.Invoke(this, new SaveConfigurationRequestEventArgs(Name, GetConfiguration()));
        }

        /// <summary>
        /// The bytes are read back through ReadXml, the inverse of GetConfiguration.
        /// </summary>
        public void SetConfiguration(Byte[] bytes)
        {
            XmlUtils.SetConfiguration(bytes, ReadXml, GetType().Name);
        }

        /// <summary>
        /// Serialises the settings through WriteXml under the type name.
        /// </summary>
        public Byte[] GetConfiguration()
        {
            return XmlUtils.GetConfiguration(WriteXml, GetType().Name);
        }

        public void ReadXml(XmlReader reader)
        {
            XmlUtils.ReadXml(reader, ReadXmlElement);
        }

        /// <summary>
        /// Known elements update the properties and raise change notifications; bool.Parse accepts
        /// the "True"/"False" text WriteXml writes and throws FormatException on anything else.
        /// Unknown elements go to XmlUtils.
        /// </summary>
        private void ReadXmlElement(XmlReader reader, string elementName)
        {
            switch (elementName)
            {
                case nameof(IPAddressAsString):
                    IPAddressAsString = reader.ReadString();
                    break;
                case nameof(EnableKeyence):
                    EnableKeyence = bool.Parse(reader.ReadString());
                    break;
                default:
                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
                    break;
            }
        }

        /// <summary>
        /// Writes exactly the two elements ReadXmlElement understands, under the same names.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(nameof(IPAddressAsString), IPAddressAsString);
            writer.WriteElementString(nameof(EnableKeyence), EnableKeyence.ToString());
        }

        /// <summary>
        /// Empty type whose only instance is the start-up lock object.
        /// </summary>
        private class LockClass
        {
        }

        private bool _disposed = false;

        /// <summary>
        /// When disposing, children lose the handler first, so no events reach the host during
        /// teardown, and then the axes are stopped and locked. Every server is disposed even when
        /// disposing is false, each in its own try so one failure does not skip the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    SetExternalMotionPlatformEventHandlerInChildObjects(null);

                    // Set all override values to 0.0 to block axes from moving around
                    StopAndLockAllAxes();
                }

                foreach (SigmaTekServer server in _allServers)
                {
                    try
                    {
                        server?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                }

                _disposed = true;
                base.Dispose(disposing);
            }
        }
        
        /// <summary>
        /// Analogue channel per axis: Z reads AI4 and P reads AI3. Any other axis gives
        /// AI_Undefined instead of throwing.
        /// </summary>
        private AI075_Server.AnalogueInputId GetAnalogueInputIdForMotionAxis(ExternalMotionPlatformMotionAxes motionAxis)
        {
            switch (motionAxis)
            {
                case ExternalMotionPlatformMotionAxes.X: return AI075_Server.AnalogueInputId.AI1;
                case ExternalMotionPlatformMotionAxes.Y: return AI075_Server.AnalogueInputId.AI2;
                case ExternalMotionPlatformMotionAxes.Z: return AI075_Server.AnalogueInputId.AI4;
                case ExternalMotionPlatformMotionAxes.P: return AI075_Server.AnalogueInputId.AI3;
                default: return AI075_Server.AnalogueInputId.AI_Undefined;
            }
        }

        private AI075_Server.AnalogueInputId GetAnalogueInputIdForJoystickReferenceVoltage()
        {
            return AI075_Server.AnalogueInputId.AI5;
        }

        /// <summary>
        /// Values arrive already in internal units from the linear or rotational public method.
        /// </summary>
        private void PrepareMoveAbsPosition(ExternalMotionPlatformMotionAxes motionAxis, double targetPositionInInternalPositionUnits, double speedInInternalPositionUnitsPerSec)
        {
            ServoController servoController = GetServoControllerForAxis(motionAxis);
            servoController.PrepareMoveAbsPosition(targetPositionInInternalPositionUnits, speedInInternalPositionUnitsPerSec);
        }

        /// <summary>
        /// Throws with DriveNotOn, the code that HandleException sends on to the host handler.
        /// </summary>
        private void AssertAxisPoweredOn(ServoController servoController)
        {
            if (!servoController.IsAxisPoweredOn)
            {
                throw new CommandExecutionFailedException(string.Format(CultureInfo.InvariantCulture, "High Force machine, {0}-axis turned off, command ignored", servoController.MotionAxis.ToString()), SigmaInterfaceApplicationErrors.DriveNotOn);
            }
        }

        /// <summary>
        /// Clears the PLC alarm, powers every available servo while unavailable ones are only
        /// logged, then resends the cached stacklight state.
        /// </summary>
        public void ClearAlarmAndEnableAxes()
        {
            SystemMaster.ClearAlarm();

            foreach (ServoController servoController in ServoControllers)
            {
                if (servoController.IsServoAvailable())
                {
                    servoController.AxisOn();
                }
                else
                {
                    Trace.WriteLine(Utils.Timestamp + string.Format(" {0}(): Not starting servoController: {1}, it is not available.", Utils45.GetNameOfCallingFunction(), servoController.MotionAxis));
                }
            }

            // Send the last cached stacklight state again
            BalluffStacklight.ResendCachedStacklightState();

            Utils.ReportProgress("alarm cleared (external motion platform)");
        }

        /// <summary>
        /// Unknown axes throw NotImplementedException here, so the null checks in callers only
        /// cover properties that are not set.
        /// </summary>
        private ServoController GetServoControllerForAxis(ExternalMotionPlatformMotionAxes motionAxis)
        {
            switch (motionAxis)
            {
                case ExternalMotionPlatformMotionAxes.X: return ServoController_Xaxis;
                case ExternalMotionPlatformMotionAxes.Y: return ServoController_Yaxis;
                case ExternalMotionPlatformMotionAxes.Z: return ServoController_Zaxis;
                case ExternalMotionPlatformMotionAxes.P: return ServoController_Paxis;
                default: throw new NotImplementedException(string.Format("{0} for axis {1}, NYI", Utils45.GetNameOfCallingFunction(), motionAxis));
            }
        }

        /// <summary>
        /// Same mapping and the same throw as the servo lookup, for the joystick converters.
        /// </summary>
        private JoystickConverter GetJoystickConverterForAxis(ExternalMotionPlatformMotionAxes motionAxis)
        {
            switch (motionAxis)
            {
                case ExternalMotionPlatformMotionAxes.X: return JoystickConverter_X;
                case ExternalMotionPlatformMotionAxes.Y: return JoystickConverter_Y;
                case ExternalMotionPlatformMotionAxes.Z: return JoystickConverter_Z;
                case ExternalMotionPlatformMotionAxes.P: return JoystickConverter_P;
                default: throw new NotImplementedException(string.Format("{0} for axis {1}, NYI", Utils45.GetNameOfCallingFunction(), motionAxis));
            }
        }

        private LMCAxis GetLMCAxisForAxis(ExternalMotionPlatformMotionAxes motionAxis)
        {
            switch (motionAxis)
            {
                case ExternalMotionPlatformMotionAxes.X: return _LMCAxis_X;
                case ExternalMotionPlatformMotionAxes.Y: return _LMCAxis_Y;
                case ExternalMotionPlatformMotionAxes.Z: return _LMCAxis_Z;
                case ExternalMotionPlatformMotionAxes.P: return _LMCAxis_P;
                default: throw new NotImplementedException(string.Format("GetLMCAxisForAxis for axis {0}, NYI", motionAxis));
            }
        }

        /// <summary>
        /// Uses a left-aligned 47-character name column; the IP address is quoted and the bool is
        /// not.
        /// </summary>
        private static string GetAppConfig()
        {
            Settings settings = Settings.Default;

            StringBuilder sb = new StringBuilder();
            string intFormat = "{0,-47}: {1}"; 
            string stringFormat = "{0,-47}: '{1}'";

            sb.AppendLine(string.Format(stringFormat, nameof(settings.IPAddress), settings.IPAddress));
            sb.AppendLine(string.Format(intFormat, nameof(settings.EnableKeyence), settings.EnableKeyence));

            return sb.ToString();
        }

        #region Upgrade, Logging functions
        
        /// <summary>
        /// Settings.Upgrade copies user values from the previously stored settings; clearing and
        /// saving UpgradeSettings stops the upgrade from repeating on later starts. The effective
        /// settings are logged every time.
        /// </summary>
        private static void UpgradeUserSettings()
        {
            Settings settings = Settings.Default;

            // Handle upgrades of User Settings properly. This block of code ensures that a setting can reset itself when a new config is shipped safely upon upgrade.
            if (settings.UpgradeSettings)
            {
                settings.Upgrade();
                settings.UpgradeSettings = false;
                settings.Save();
            }

            Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
            Trace.WriteLine(GetAppConfig());
        }

        /// <summary>
        /// CallerMemberName fills in the calling method, so callers pass nothing; the "&lt;" marks
        /// an incoming call in the trace.
        /// </summary>
        static void LogReceiveSmartNoParams([CallerMemberName] string nameCallingFunction = "")
        {
            System.Diagnostics.Trace.WriteLine(Utils.Timestamp + " < EMPv2." + nameCallingFunction + "()");
        }

        static void LogReceiveSmartWithParams(string parameters, [CallerMemberName] string nameCallingFunction = "")
        {
            System.Diagnostics.Trace.WriteLine(Utils.Timestamp + " < EMPv2." + nameCallingFunction + "(" + parameters + ")");
        }

        #endregion
    }
}
