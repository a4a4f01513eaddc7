/*
 * Holds the Motherboard's state fields and the handlers for generic and motion events reported by
 * the tester's DSP. Each handler logs the event, copies its values into a property, field or axis,
 * and often then signals an EventWaitHandle that releases a waiting caller. Error codes are sorted
 * by two switch tables into abort and power-cycle cases, and text messages with printf-style
 * placeholders are filled from the raw parameter bytes before they go to HandleError. Axis events
 * pick entries from LinearAxes by offset from X, in the order X, Y, Z. Handlers that call Set
 * without a null check need their handle created before the first event arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Serialization;
using WELRORA.AutoClamper.ServiceUI;
using WELRORA.ImageStoreImpl;
using WELRORA.Mock.LeadframeLoader.Interfaces;
using WELRORA.MoveApi;
using WELRORA.NuGet.Lights.Common;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using static System.Enum;
using Timer = System.Threading.Timer;

namespace WELRORA.CoreCondorSigma
{
    public partial class Motherboard : SimpleINotifyPropertyChangedImplementation,
        IDataSender,
        IPluggableDevice,
        IBasicPluggableDeviceClass,
        IDeviceWithCommandsForFlashingEeprom,
        IXmlSerializableConfiguration,
        INameProvider,
        IXmlSerializable,
        IEquatable<Motherboard>,
        ISensorController,
        INotifyPropertyChanged,
        IClampingProvider,
        IDisposable
    {
        /// <summary>
        /// Value from the last GenericEventExternalInput, stored before waitReadyGetExternalInput
        /// is signalled so a released waiter reads the new value.
        /// </summary>
        private bool lastInputReceived;
        /// <summary>
        /// Last temperature from HandleGenericEventTemperature, stored before waitTemperature is
        /// signalled.
        /// </summary>
        private double _lastTemperatureReceived;

        private const string extensionAxisInfo = "axisInfo.xml";
        private bool clearLowerLimitPending;
        private bool _leftButton1Pressed;
        private bool _leftButton2Pressed;
        private bool _leftButton3Pressed;
        private bool _leftButton4Pressed;
        private bool _leftButton5Pressed;
        private bool _leftButton6Pressed;
        private bool _rightButton1Pressed;
        private bool _rightButton2Pressed;
        private bool _rightButton3Pressed;
        private bool _rightButton4Pressed;
        private bool _rightButton5Pressed;
        private bool _rightButton6Pressed;
        protected uint sampleIndexLiftDetected;
        internal string pathPidEvents;
        private double maxPeakFractionNulling;
        private double _lastConcCorrRotVelFactorReceived;

        private byte[] testDataReceived;
        private uint startBytes;
        private uint totalBytes;
        private int packNr;
        private const int minimumProtocolVersionMessageSize = 3;
        private uint expectedIndex;
        private bool _lastValidityFlashImageLocation = false;

        protected CondorSigma.IObjectFactory objectFactory;
        protected IMuCommandParser muCommandParser;
        protected IControlMockWorkholderLeadframes mockLeadframeHandlingModule;
        private SharedClasses.WorkAreaMode workAreaMode;
        protected internal SigmaConfigurationFlags sigmaConfigurationFlags;
        private const string prefix = "CondorSigma_";
        protected const string extensionSigmaConfig = ".sigmaconfig.xml";
        private static readonly TraceSwitch tsLogThreads;
        protected Segment segmentLeftCamera;
        protected Segment segmentRightCamera;
        protected Segment segmentLeftLeftCamera;
        protected Segment segmentRightRightCamera;
        /// <summary>
        /// Two values both meaning an unlimited force limit: 0.0 here, and double.MaxValue below,
        /// which the name ties to the event that revokes an exceeded limit. Code comparing limits
        /// must accept either one.
        /// </summary>
        private const double forceLimitUnlimited = 0.0;
        private const double forceLimitUnlimitedAsReportedBackByEventForceLimitExceededRevoked = double.MaxValue;
        protected const int nrOfGPInputPorts = 4;
        protected const int nrOfGPOutputPorts = 4;
        /// <summary>
        /// The indices are in reverse order: safety switch 3 has the lower index, 4, and switch 2
        /// has 5.
        /// </summary>
        protected const int indexGPSafetySwitch2 = 5;
        protected const int indexGPSafetySwitch3 = 4;
        /// <summary>
        /// Volatile, so a write on one thread is seen by readers on other threads without a lock.
        /// </summary>
        private volatile bool homingFatalError;
        protected IExternalTouchdownProvider externalTouchdownProvider;
        protected IAutoClamperServiceUi autoClamper;
        protected IExternalMotionPlatform externalMotionPlatform;
        protected ISlowSpeedModeProvider slowSpeedModeProvider;
        private bool restoreMachineConfigInProgress;
        private bool writeConfigForStorageInMachineInProgress;
        protected bool writeAllConfigurationData;
        private bool configurationInvalid;
        private VirtualJoystickButtons lastVirtualJoystickBtnsPressed;
        protected ITweezerContainer tweezerContainer;
        protected Velocity maxVelocityWhileTesting;
        protected Velocity maxVelocityUser;
        protected EventWaitHandle eventDisposing;
        private EventWaitHandle waitReadyPositioningComposed;
        private EventWaitHandle waitReadyEeprom;
        private EventWaitHandle waitReadyInitialisation;
        private EventWaitHandle waitReadyMotionControl;
        private EventWaitHandle waitReadyCalibrationRun;
        private EventWaitHandle waitReadyHoming;
        private EventWaitHandle waitReadyUserData;
        private EventWaitHandle waitReadyHeadAttached;
        private EventWaitHandle waitReadyEchoData;
        private EventWaitHandle waitReadyFlashing;
        private EventWaitHandle waitReadyEnableJoystickMapping;
        private EventWaitHandle waitSensorNulled;
        private EventWaitHandle waitSamplesArrivedOrNothingToFlush;
        private EventWaitHandle waitCurrentSampleIndex;
        private EventWaitHandle waitValidityFlashImageLocation;
        private EventWaitHandle waitProtocolVersion;
        private EventWaitHandle motionAbortEvent;
        private EventWaitHandle abortWaitJoystickEvent;
        private EventWaitHandle touchdownEvent;
        private EventWaitHandle toolprotectFromTouchdownSensorEvent;
        private EventWaitHandle toolprotectFromForceSensorEvent;
        private EventWaitHandle forceSensorOverloadEvent;
        private EventWaitHandle endOfTestEvent;
        protected EventWaitHandle liftDetectedEvent;
        private EventWaitHandle joystickButtonPressedEvent;
        private EventWaitHandle nullingErrorReportedEvent;
        private EventWaitHandle abortRequestedEvent;
        private EventWaitHandle iposVersionEvent;
        private EventWaitHandle waitHandleIposApplicationId;
        private EventWaitHandle genericWaitHandle;
        private EventWaitHandle genericErrorHandle;
        private EventWaitHandle waitTemperature;
        private EventWaitHandle waitConcCorrVelFactor;
        private EventWaitHandle waitReadyGetExternalInput;
        private EventWaitHandle waitReadyRevokeForceLimit;
        private string lastMsgRelatedToGenericErrorHandle;
        private bool SurfaceDetectedLatch;
        private string reasonMotionAborted;
        private static readonly TraceSwitch tslogDumpOfIncomingData;
        /// <summary>
        /// At Verbose level this switch turns on LED event logging in HandleGenericEventSetLed, and
        /// at Info level it turns on position logging in HandleMotionEventPositionLinear.
        /// </summary>
        private static readonly TraceSwitch tsLogTesterCommandsAndEvents;
        private static readonly TraceSwitch tsTesterConfiguration;
        protected static readonly TraceSwitch tsTesterPositioningCommands;
        private ImageStoreImpl.ImageStoreImpl imageStoreConfigImageEeprom;
        private ImageStoreImpl.ImageStoreImpl imageStoreConfigImageFlash;
        private ImageStoreImpl.ImageStoreImpl imageStoreDspFirmwareImage;
        private ImageStoreImpl.ImageStoreImpl imageStoreMotorDriverConfiguration;
        private ImageStoreImpl.ImageStoreImpl[] imageStores;
        private bool communicationprotocolSeparateChannelForBulk;
        private bool communicationprotocolUseWriteDelay;
        private bool communicationprotocolIsMessageBased;
        private bool communicationprotocolReceivedMessagesComeInMultipleThreads;
        private Mutex testerClaimed;
        private UsbDriverVersion usbDriverVersion;
        protected bool sensorAssemblyLoadedCorrectly;
        private string _softwareVersionAsString;
        private int _softwareVersionMajor;
        private int _softwareVersionMinor;
        internal bool configIsDirty;
        private Timer touchdownDelayTimer;
        private Timer communicationWatchdogTimer;
        private const double communicationTimeoutTime = 2.5;
        private bool ignoreAsyncHeadAttachedMessages;
        private bool disableNulling;
        private int temperatureOfForceSensorInAdCounts;
        private uint lastForceSampleIndex;
        protected bool loAccuracy;
        private int maxBytesReservedForSampleData;
        private uint _currentSampleIndex;
        /// <summary>
        /// Reference count for the thresholds below. Each threshold is a fixed fraction of it, for
        /// example 0.05 × 8388607 = 419430.35.
        /// </summary>
        public const int cMaxADCount = 8388607;
        /// <summary>
        /// Sensor overload range runs from 5% to 95% of cMaxADCount (419430.35 to 7969176.65).
        /// </summary>
        internal const double cMinThresholdSensorOverload = 419430.35000000003;
        internal const double cMaxThresholdSensorOverload = 7969176.649999999;
        /// <summary>
        /// Tool protect runs from 10% to 90% of cMaxADCount, and collision detect from 45% to 55%,
        /// so 3774873.15 to 4613733.85.
        /// </summary>
        internal const double cMinThresholdToolProtect = 838860.7000000001;
        internal const double cMinThresholdCollisionDetect = 3774873.15;
        internal const double cMaxThresholdCollisionDetect = 4613733.850000001;
        internal const double cMaxThresholdToolProtect = 7549746.3;
        protected uint lastIndexThatShouldAtLeastBeAvailable;
        private bool waitingForTouchdown;
        private HelperClassForRecordingCreep helperClassForRecordingCreep;
        private bool deviceAttached;
        protected bool cameraOnMuPositionAssumed;
        private bool triggerOnForceExceeded;
        private double triggerForce;
        private bool verifyBulkPort;
        private bool bulkPortVerified;
        private bool _safetySwitch1CausesAbort;
        private bool _safetySwitch2CausesAbort;
        private bool _safetySwitch3CausesAbort;
        private bool _sigmaDoesMotionControl;
        private ITweezer _selectedTweezer;
        private bool _xyTableMapEnabled;
        private StagePosition _activeTableMap;
        private SharedClasses.IMachineParameters _machineParameters;
        private bool _enableXYTableMap;
        private bool _enableToolCameraOffsetMap;
        private bool _enableSafetySwitch1;
        private bool _enableSafetySwitch2;
        private bool _enableSafetySwitch3;
        private bool _abortOnVacuumDetectFailureOnSafetySwitch3;
        private bool _noStartOfTestOnSafetySwitch3;
        private string _fileXYTableMapData;
        private bool _enablePositionMonitoring;
        private string _pathXYTableMapDataCurrentlyLoaded;
        private List<IAxisLinear> _axesLinear;
        private bool _recordingForceData;
        private bool _ignoreJoystickButtons;
        private bool _flashing;
        private bool _forceFilterEnabled;
        private string _lastForceFilterSent;
        private bool _isConnected;
        private bool _logPidEvents;
        private bool _oneOrMoreAxesNotReferenced;
        private bool _emergencySwitchApplied;
        private bool _axisControlUnsafe;
        private bool _touchdownUnsafe;
        private bool _axesUnpowered;
        private bool _gpSafetySwitch1;
        private bool _gpSafetySwitch2;
        private bool _gpSafetySwitch3;
        internal Version VersionShipped;
        private const string baseFilenameDspApp = "CondorSigmaDspFirmware_Application.bin";
        private const string baseFilenameDspAppHF = "CondorSigmaDspFirmware_ApplicationEMP2.bin";
        private string pathNewestDspApp;
        private FlashImageLocation _imageLocationCurrentlyRunningDspFirmware;
        private TesterInterface.ApplicationId _kindOfCurrentlyRunningDspFirmware;
        private bool _bootloaderAppValid;
        private bool _serviceAppValid;
        private bool _dspAppValid;
        private uint _userData;
        private bool _grrModeActive;
        private bool _calibrationModeActive;
        private IMuCommandParser _measurementUnitOrBootLoader;
        /// <summary>
        /// These flags are volatile because they are read and written from different threads
        /// without locking.
        /// </summary>
        private volatile bool _machineMoving;
        private volatile bool _machineBusy;
        private volatile bool _runningAutomation;
        private volatile bool _waitForJoystickButton;
        private volatile bool _abortInProgress;
        private bool _abortStateAborting;
        private bool _abortStateAborted;
        private double _currentForce;
        private string _currentForceString;
        private double _currentForceCount;
        private double _sampleFrequency;
        /// <summary>
        /// Static, so all Motherboard instances share one value.
        /// </summary>
        private static bool _communicationErrorNoDataFromDsp;
        private bool _communicationErrorNoChannel;
        private bool _tdDetectedTDSensor;
        private bool _toolProtectionErrorTDSensor;
        private bool _toolProtectionErrorForceSensor;
        private bool _forceSensorOverloadError;
        private bool _headMounted;
        private bool _joysticksEnabled;
        private double _currentForceLimit;
        private double _currentTemporaryForceLimit;
        private double _nulledValueAveragedADCounts;
        private double _timedNullingFraction;
        private int _sensorOverloadForceMinInAdCounts;
        private int _sensorOverloadForceMaxInAdCounts;
        private double _sensorOverloadForceMin;
        private double _sensorOverloadForceMax;
        private IReadFileWriteFileAsync _channel;
        private IReadFileWriteFileAsync _channelBulk;
        private TesterInterface.MotionControl _motionControl;
        private bool _ifZaxisInSpeedLimitZoneLimitXYaxesMovesAsWell;
        private string _name;
        private string _serialNumber;
        private DateTime _buildTime;
        private DateTime _manufacturingDate;
        private DateTime _sigmaStartTime;
        private int _protocolVersion;
        private string _protocolVersionAsString;
        private int _softwareVersion;
        private double _temperature;
        private MapOfCameraOffsets _mapOfCameraOffsets;
        private List<BaseAxisLinear> _linearAxes;
        private BaseAxisLinear _linearAxisY;
        private List<JoystickParameters> _joystickParametersList;
        private NonDestructParameters _nonDestructParametersPullTest;
        private NonDestructParameters _nonDestructParametersOtherTests;
        private PIDParameters _motionPidParameters;
        private List<DigitalInputProviderPin> _digitalInputs;
        private List<DigitalOutputProviderPin> _digitalOutputs;
        protected const int nrOfDigitalInputs = 6;
        protected const int nrOfDigitalOutputs = 4;
        private bool logGetPosition;
        public const string MultipleXYTableMapValuesFileExtension = ".tblmapex";
        private bool _disposed;
        /// <summary>
        /// Null means the answer has not been computed yet. After the first check it holds true or
        /// false.
        /// </summary>
        private bool? atLeastOneAxisUsesTechnosoftMotorDriverCached;
        private EepromConfig eepromConfig;
        private EepromData eepromData;
        private EepromStored eepromStored;
        protected bool stopTestingOnExternalTrigger;
        /// <summary>
        /// Static. When true, HandleGenericEventMessage logs only messages whose error is not
        /// NoError.
        /// </summary>
        private static bool inProductionMode;
        private bool filterHasBeenSent;

        /// <summary>
        /// Static table of error codes that mean the system must be aborted. Only errorResetted,
        /// errorInternalAcceptCommandFailedAppNotConfigured and MotionErrorDriver return true, and
        /// any other code returns false.
        /// </summary>
        static bool SystemShouldBeAborted(TesterInterface.errorEnums error)
        {
            switch (error)
            {
                case errorEnums.errorResetted:
                case errorEnums.errorInternalAcceptCommandFailedAppNotConfigured:
                case errorEnums.MotionErrorDriver:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Instance method, unlike SystemShouldBeAborted, because two of its cases depend on the
        /// Flashing property. Outside flashing, errorInternalAcceptCommandFailedAppNotConfigured
        /// and MotionErrorDriver are in both tables, so they ask for an abort and a power cycle.
        /// While flashing, only the abort remains.
        /// </summary>
        bool SystemShouldBePowerCycled(TesterInterface.errorEnums error)
        {
            switch (error)
            {
                case errorEnums.errorInternalAcceptCommandFailedAppNotConfigured:
                    // While flashing, this error does not call for a power cycle. Returning true
                    // here would power-cycle the tester in the middle of flashing.
                    if (!Flashing)
                        return true;
                    else
                        return false;
                // The remaining codes listed always need a power cycle, whether or not flashing is
                // in progress.
                case errorEnums.errorMotionIposFactor:
                    return true;
                case errorEnums.errorInvalidlyHandledInputParametersErrorTable:
                    return true;
                case errorEnums.MotionErrorDriver:
                    // Same flashing exemption as errorInternalAcceptCommandFailedAppNotConfigured
                    // above.
                    if (!Flashing)
                        return true;
                    else
                        return false;
                case errorEnums.errorIposHardwareFault:
                    return true;
                case errorEnums.errorIposFault:
                    return true;
                case errorEnums.errorTooHighTemperature:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Error events carry no message type of their own, so they reach HandleError as
        /// MessageTypes.Error after being logged.
        /// </summary>
        private void HandleGenericEventErrorOccurred(TesterInterface.errorEnums error, string msg)
        {
            LogReceive(
                $"{Utils45.GetNameOfCallingFunction(nameof(HandleGenericEventErrorOccurred))}({error}, '{msg}')");
            HandleError(TesterInterface.MessageTypes.Error, error, msg);
        }

        /// <summary>
        /// Turns three exact firmware calibration-run texts into user-facing progress reports. A C#
        /// string switch compares by ordinal equality, so any change in wording, case or spacing
        /// silently drops the report. All other messages are ignored.
        /// </summary>
        void IndicateProgress(string msg)
        {
            switch (msg)
            {
                case "CalibrationRunMoveToTop, pos timeout, top found":
                    Utils.ReportProgress("Minimum endpoint found. Moving to maximum endpoint");
                    break;
                case "CalRunMoveToBottom, pos timeout, bottom found":
                    Utils.ReportProgress("Maximum endpoint found. Workarea known. Starting calibration, 1st pass");
                    break;
                case "Calibration turn around":
                    Utils.ReportProgress("Moving to maximum endpoint to start 2nd pass");
                    break;
            }
        }

        /// <summary>
        /// Formats a firmware message and passes it on. Only the first placeholder type found,
        /// checked in the order %f, %d, %i, %c, %x, is substituted. Replace swaps every occurrence
        /// of that type, and the value is always read from offset 0 of parameters, so two
        /// placeholders in one message show the same number.
        /// </summary>
        private void HandleGenericEventMessage(TesterInterface.MessageTypes msgType, TesterInterface.errorEnums error, byte[] parameters, string msg)
        {
            try
            {
                string msgText;
                if (msg.Contains("%f"))
                {
                    // %f is formatted with the invariant culture, so 0.25 prints as "0.25" with a
                    // dot. The integer cases use the current culture.
                    double value = TesterBitConverter.ToDouble(parameters, 0);
                    msgText = string.Format(CultureInfo.InvariantCulture, msg.Replace("%f", "{0}"), value);
                }
                else if (msg.Contains("%d"))
                {
                    int value = TesterBitConverter.ToInt32(parameters, 0);
                    msgText = string.Format(msg.Replace("%d", "{0}"), value);
                }
                else if (msg.Contains("%i"))
                {
                    int value = TesterBitConverter.ToInt32(parameters, 0);
                    msgText = string.Format(msg.Replace("%i", "{0}"), value);
                }
                else if (msg.Contains("%c"))
                {
                    int value = TesterBitConverter.ToInt32(parameters, 0);
                    // The integer is cast to char, so a value of 65 prints as 'A'.
                    msgText = string.Format(msg.Replace("%c", "{0}"), (char)value);
                }
                else if (msg.Contains("%x"))
                {
                    int value = TesterBitConverter.ToInt32(parameters, 0);
                    // The format is hex padded to four digits, so 255 prints as 0x00FF and 74565
                    // prints as 0x12345.
                    msgText = string.Format(msg.Replace("%x", "0x{0:X4}"), value);
                }
                else
                    msgText = msg;

                // In production mode, messages without an error are not logged, but they still
                // reach IndicateProgress and HandleError.
                if (!inProductionMode || errorEnums.NoError != error)
                    LogReceive(
                        $"{Utils45.GetNameOfCallingFunction(nameof(HandleGenericEventMessage))}({msgType}, {error}, '{msgText}')");

                // Gets the raw template rather than msgText, so the texts matched in
                // IndicateProgress must be the unformatted firmware strings.
                IndicateProgress(msg);


                // Gets the text with placeholders filled in, while the error code passes through
                // unchanged.
                HandleError(msgType, error, msgText);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
                LogReceive(
                    $"{Utils45.GetNameOfCallingFunction(nameof(HandleGenericEventMessage))}({msgType}, {error}, '{msg}')");
            }
        }

        /// <summary>
        /// Reports a command the firmware rejected as not implemented. The message includes the
        /// command bytes plus the device's BuildTime, Name and SerialNumber, which tell firmware
        /// builds apart. It is reported through Utils.ReportError, not thrown.
        /// </summary>
        private void HandleGenericEventCommandNotImplemented(byte commandGroup, byte command)
        {
            LogReceive(
                $"{Utils45.GetNameOfCallingFunction(nameof(HandleGenericEventCommandNotImplemented))}(commandGroup: {commandGroup}, command: {command})");

            Utils.ReportError(new MotherboardException(
                    $"Command (major, minor) = ({InterfaceCoreHelper.commandByte2a((TesterInterface.commandGroups)commandGroup, command)}) is not implemented by this version of the Sigma 'frame' (BuildTime = {BuildTime.ToString("yyyy-MM-dd HH:mm:ss")}, Name = '{Name}', SerialNumber = '{SerialNumber}')",
                    ApplicationErrors.CommandNotImplemented));
        }

        /// <summary>
        /// Only logs the trigger. Nothing is stored and no handle is signalled.
        /// </summary>
        private void HandleGenericEventExternalTrigger(uint sampleIndex, ushort triggerSourceIndex)
        {
            LogReceive(
                $"{Utils45.GetNameOfCallingFunction(nameof(HandleGenericEventExternalTrigger))}(sampleIndex: {sampleIndex}, triggerSourceIndex: {triggerSourceIndex})");
        }

        /// <summary>
        /// Stores the user data word and reads it as EnSigmaUserData flags. LinearAxes entries 0, 1
        /// and 2 are checked against the X, Y and Z homed bits. For example, with three axes and
        /// only the X and Z bits set, axes 0 and 2 become Homed and axis 1 is left as it was.
        /// </summary>
        private void HandleGenericEventUserData(uint userdata)
        {
            LogReceive(
                $"{Utils45.GetNameOfCallingFunction(nameof(HandleGenericEventUserData))}(userdata: {userdata:X4})");

            UserData = userdata;
            var flags = (EnSigmaUserData)userdata;
            if (LinearAxes != null)
            {
                int axisIndex = 0;
                // The count check lets a setup with fewer than three axes skip the missing ones
                // without an index error.
                if (LinearAxes.Count > axisIndex)
                {
                    var axis = LinearAxes[axisIndex];
                    // Only axes whose homing state is cached in the DSP take the flag. Homed is
                    // only ever set to true here and never cleared, so a missing bit does not
                    // un-home an axis.
                    if (axis.HomingStateCachedInDsp)
                        if ((flags & EnSigmaUserData.X_axis_Homed) == EnSigmaUserData.X_axis_Homed)
                            axis.Homed = true;
                }

                axisIndex = 1;
                if (LinearAxes.Count > axisIndex)
                {
                    var axis = LinearAxes[axisIndex];
                    if (axis.HomingStateCachedInDsp)
                        if ((flags & EnSigmaUserData.Y_axis_Homed) == EnSigmaUserData.Y_axis_Homed)
                            axis.Homed = true;
                }

                axisIndex = 2;
                if (LinearAxes.Count > axisIndex)
                {
                    var axis = LinearAxes[axisIndex];
                    if (axis.HomingStateCachedInDsp)
                        if ((flags & EnSigmaUserData.Z_axis_Homed) == EnSigmaUserData.Z_axis_Homed)
                            axis.Homed = true;
                }
            }

            // Signalled only after the axes are updated, so a waiter sees the new Homed values.
            // The call has no null check, so waitReadyUserData must exist before this event
            // arrives.
            waitReadyUserData.Set();
        }

        /// <summary>
        /// Only logs the brightness. No state changes.
        /// </summary>
        private void HandleGenericEventLight(double brightness)
        {
            LogReceive(FormattableString.Invariant(
                $@"{Utils45.GetNameOfCallingFunction(nameof(HandleGenericEventLight))}(brightness = {brightness})"));
        }

        /// <summary>
        /// Logging is gated on Verbose. The ?. invoke raises SetLed only when a handler is
        /// attached, so an event with no subscribers is dropped.
        /// </summary>
        private void HandleGenericEventSetLed(byte ledIndex, bool on)
        {
            if (tsLogTesterCommandsAndEvents.TraceVerbose)
                LogReceive($"{Utils45.GetNameOfCallingFunction(nameof(HandleGenericEventSetLed))}(index: {ledIndex}, on: {on})");

            SetLed?.Invoke(this, new SetLedEventArgs(ledIndex, on));
        }

        /// <summary>
        /// Reply to an input query. The value is stored first, then listeners are told, then the
        /// waiter is released, so a waiter always reads this value from lastInputReceived. The ?.
        /// skips the signal when no handle exists.
        /// </summary>
        private void GenericEventExternalInput(GPIN_port gpIn_port, bool value)
        {
            LogReceive($@"{Utils45.GetNameOfCallingFunction(nameof(GenericEventExternalInput))}({gpIn_port}, {value})");
            lastInputReceived = value;
            OnDigitalInputChanged((int)gpIn_port, value);
            waitReadyGetExternalInput?.Set();
        }

        /// <summary>
        /// Unsolicited input change. It notifies listeners and records a measurement event carrying
        /// the sample index so the change can be placed in the sample stream. It does not update
        /// lastInputReceived or release waitReadyGetExternalInput.
        /// </summary>
        private void GenericEventExternalInputChanged(uint sampleIndex, GPIN_port gpIn_port, bool value)
        {
            LogReceive(
                $@"{Utils45.GetNameOfCallingFunction(nameof(GenericEventExternalInputChanged))}(sampleIndex: {sampleIndex}, {gpIn_port}, {value})");

            OnDigitalInputChanged((int)gpIn_port, value);
            AddMeasurementEvent(new CondorSigma.MeasurementEventGeneralPurposeInput(sampleIndex, gpIn_port, value));

        }

        /// <summary>
        /// Only logs the port and fraction.
        /// </summary>
        private void GenericEventExternalOutput(GPOUT_port gpOut_port, double fraction)
        {
            LogReceive(FormattableString.Invariant(
                $@"{Utils45.GetNameOfCallingFunction(nameof(GenericEventExternalOutput))}({gpOut_port}, {fraction})"));
        }

        /// <summary>
        /// Works out when the Sigma started by subtracting the reported seconds from the local
        /// clock. For example, 3600 s reported at 12:00 gives a SigmaStartTime of 11:00.
        /// </summary>
        private void GenericEventTimeSinceStart(double timeSinceStart)
        {
            LogReceive(FormattableString.Invariant(
                $@"{Utils45.GetNameOfCallingFunction(nameof(GenericEventTimeSinceStart))}({timeSinceStart} [s])"));

            try
            {
                // TimeSpan.FromSeconds throws for NaN or out-of-range values. The catch reports
                // the error and leaves SigmaStartTime unchanged.
                var timeSpan = TimeSpan.FromSeconds(timeSinceStart);
                SigmaStartTime = DateTime.Now - timeSpan;
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        /// <summary>
        /// The flags are stored before genericWaitHandle is set so the waiter reads them.
        /// genericWaitHandle is not specific to this event, so anything waiting on it is released
        /// here. The call has no null check.
        /// </summary>
        private void GenericEventSigmaConfigurationFlags(SigmaConfigurationFlags flags)
        {
            LogReceive(String.Format(CultureInfo.InvariantCulture,
                $@"{Utils45.GetNameOfCallingFunction(nameof(GenericEventSigmaConfigurationFlags))}({flags})"));

            sigmaConfigurationFlags = flags;
            genericWaitHandle.Set();
        }

        /// <summary>
        /// A true state sets the emergency flag and raises the motion-abort event. A false state
        /// only clears the property and does not undo an abort already raised.
        /// </summary>
        protected virtual void GenericEventEmergencySwitchApplied(bool state)
        {
            LogReceive(String.Format(CultureInfo.InvariantCulture,
                $@"{Utils45.GetNameOfCallingFunction(nameof(GenericEventEmergencySwitchApplied))}({state})"));

            EmergencySwitchApplied = state;
            if (state)
                SetMotionAbortedEvent("Emergency switch applied");
        }

        /// <summary>
        /// All three switch states are stored every time. An abort is raised only when a switch
        /// reports true and is also configured to cause an abort, because &amp;&amp; binds tighter
        /// than ||. For example, switch 2 alone true with SafetySwitch2CausesAbort false gives no
        /// abort, but the properties are still updated.
        /// </summary>
        protected virtual void GenericEventDoorSwitches(bool gpSafetySwitch1, bool gpSafetySwitch2, bool gpSafetySwitch3)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture,
                $@"{Utils45.GetNameOfCallingFunction(nameof(GenericEventDoorSwitches))}(gpSafetySwitch1: {gpSafetySwitch1}, gpSafetySwitch2: {gpSafetySwitch2}, gpSafetySwitch3: {gpSafetySwitch3})"
            ));

            GPSafetySwitch1 = gpSafetySwitch1;
            GPSafetySwitch2 = gpSafetySwitch2;
            GPSafetySwitch3 = gpSafetySwitch3;

            if (SafetySwitch1CausesAbort && gpSafetySwitch1 || SafetySwitch2CausesAbort && gpSafetySwitch2 || SafetySwitch3CausesAbort && gpSafetySwitch3)
                SetMotionAbortedEvent("Safety switch applied");

            // Runs whether or not an abort happened, so properties that depend on the switches
            // refresh after every report.
            SignalAllTesterStateDependentProperties();
        }

        /// <summary>
        /// Temperature and humidity carry separate validity flags, so one can be applied while the
        /// other is skipped.
        /// </summary>
        protected virtual void HandleGenericEventClimateValues(TesterInterface.TemperatureSensorId temperatureSensorId,
            bool tempValid, double temperature,
            bool humValid, double humidity)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture,
                $@"{Utils45.GetNameOfCallingFunction(nameof(HandleGenericEventClimateValues))}(" +
                $@"{nameof(temperatureSensorId)}: {temperatureSensorId}, " +
                $@"{nameof(tempValid)}: {tempValid}, {nameof(temperature)}: {temperature:F3}, " +
                $@"{nameof(humValid)}: {humValid}, {nameof(humidity)}: {humidity:F3})"));
            if (tempValid)
                SetTemperature(temperatureSensorId, temperature);
            if (humValid)
                SetHumidity(temperatureSensorId, humidity);
        }

        /// <summary>
        /// Only the X, Y and Z sensor ids are handled. Any other id, including DSP_Board, has its
        /// humidity ignored.
        /// </summary>
        private void SetHumidity(TemperatureSensorId temperatureSensorId, double humidity)
        {
            switch (temperatureSensorId)
            {
                case TemperatureSensorId.X_Axis:
                    SetHumidityOfAxis(MotionAxes.X, humidity);
                    break;
                case TemperatureSensorId.Y_Axis:
                    SetHumidityOfAxis(MotionAxes.Y, humidity);
                    break;
                case TemperatureSensorId.Z_Axis:
                    SetHumidityOfAxis(MotionAxes.Z, humidity);
                    break;
            }
        }

        /// <summary>
        /// The axis's offset from MotionAxes.X selects the LinearAxes entry, the same 0/1/2 order
        /// HandleGenericEventUserData uses. Unlike that method, there is no count check here. A
        /// null list or a null entry is skipped.
        /// </summary>
        private void SetHumidityOfAxis(WELRORA.TesterInterface.MotionAxes motionAxis, double humidity)
        {
            if (LinearAxes != null)
            {
                ISupportsReadingHumidity axis = LinearAxes[(Byte)(motionAxis - WELRORA.TesterInterface.MotionAxes.X)];
                if (axis != null)
                {
                    axis.Humidity = humidity;
                }
            }
        }

        /// <summary>
        /// DSP_Board goes to the board's own Temperature property, and the X, Y and Z ids go to the
        /// matching axis. Other ids are ignored.
        /// </summary>
        private void SetTemperature(TemperatureSensorId temperatureSensorId, double temperature)
        {
            switch (temperatureSensorId)
            {
                case TemperatureSensorId.DSP_Board:
                    Temperature = temperature;
                    break;
                case TemperatureSensorId.X_Axis:
                    SetTemperatureOfAxis(MotionAxes.X, temperature);
                    break;
                case TemperatureSensorId.Y_Axis:
                    SetTemperatureOfAxis(MotionAxes.Y, temperature);
                    break;
                case TemperatureSensorId.Z_Axis:
                    SetTemperatureOfAxis(MotionAxes.Z, temperature);
                    break;
            }
        }

        /// <summary>
        /// Indexes LinearAxes the same way as SetHumidityOfAxis and skips a null list or entry.
        /// There is no check against the list count.
        /// </summary>
        private void SetTemperatureOfAxis(WELRORA.TesterInterface.MotionAxes motionAxis, double temperature)
        {
            if (LinearAxes != null)
            {
                ISupportsReadingTemperature axis = LinearAxes[(byte)(motionAxis - WELRORA.TesterInterface.MotionAxes.X)];
                if (axis != null)
                {
                    axis.Temperature = temperature;
                }
            }
        }

        /// <summary>
        /// Stores the value for waiters, applies it to the board or axis, then signals
        /// waitTemperature if it exists. The log shows the value seven characters wide with two
        /// decimals, for example " 23.50 [°C]".
        /// </summary>
        private void HandleGenericEventTemperature(TemperatureSensorId temperatureSensorId,
            double temperature)
        {
            LogReceive(FormattableString.Invariant(
                $"{Utils45.GetNameOfCallingFunction(nameof(HandleGenericEventTemperature))}({temperatureSensorId}, {temperature,7:F2} [°C])"));

            _lastTemperatureReceived = temperature;
            SetTemperature(temperatureSensorId, temperature);
            waitTemperature?.Set();
        }

        /// <summary>
        /// Updates an axis position from the DSP. The log scales the value by 1e6 and labels it µm,
        /// so 0.0125 is logged as 12500.0 µm. Logging happens only at Info level.
        /// </summary>
        private void HandleMotionEventPositionLinear(
            WELRORA.TesterInterface.MotionAxes motionAxis,
            double position)
        {
            if (tsLogTesterCommandsAndEvents.TraceInfo)
                LogReceive(FormattableString.Invariant(
                    $"{Utils45.GetNameOfCallingFunction(nameof(HandleMotionEventPositionLinear))}({motionAxis}, {(1e6 * position),8:F1} [µm])"));

            var motionAxis2 = AxisIndexToAxis(motionAxis);
            // An axis value with no matching axis object is dropped silently.
            if (motionAxis2 == null)
                return;

            // The position is stored before WaitReadyGetPosition is set, so a caller released by
            // the handle reads the new AbsPosition. The ?. skips the signal when no one is
            // waiting.
            motionAxis2.AbsPosition = position;
            motionAxis2.WaitReadyGetPosition?.Set();
        }
    }
}
