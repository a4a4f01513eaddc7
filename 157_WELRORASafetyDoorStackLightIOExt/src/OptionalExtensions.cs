/*
 * Connects to a SigmaTek PLC and exposes its optional extensions: the safety door, the stacklight,
 * the leadframe workholder and the spare digital I/O pins. Initialize first creates the PLC_Info
 * and SystemMaster servers and reads the installed options from SystemMaster. Those options decide
 * which free I/O pins and optional servers (the Balluff stacklight and the table servo controller
 * plus max current) are added before every server is initialized and a refresh list is registered.
 * Input and output changes arrive through HandleSystemInputsChanged and
 * HandleSystemOutputsChanged, which update the sensor flags and pin values. The clamp methods
 * write outputs through SystemMaster and then poll those flags with timeouts. The IP address and
 * clamp timeouts come from the user settings and can be replaced through the XML configuration.
 */
using MvvmFoundation.Wpf;
using static OnlineSigmatek.LasalDllWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using WELRORA.UtilsManaged;
using WELRORA.SigmaTek.Base;
using WELRORA.SigmaInterfaces;
using Utils = WELRORA.UtilsManaged45.Utils45;

namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    public partial class OptionalExtensions : WELRORA.SigmaTek.Base.SigmaTekBase, ISafetyControl, IStacklightMef, IStacklight, IWorkholderForLeadframesAdjustable, IWorkholderForLeadframes, IWorkholder, IDigitalIOProvider, IIOProvider, IMustBeHomed, IHasUIElementForStatusbar, ISystemInputsOrOutputsChangedEventHandler, IMustBeHomedEventHandler, ISavesConfigurationExternally, IBackup, IRestore, IPeripheral, ISupportsSanityCheck, ISupportsReportConfiguration, ISupportsGetOverView, ILaunchableAssemblyBase, ILaunchableAssembly
    {
        private const bool iosAreAvailableIfNoSafetyModulePresent = false;
        /// <summary>
        /// Holds every server created by Initialize: first the always-available ones, then the
        /// optional ones. Dispose disposes each entry, and CreateRefreshList reads the list to
        /// collect the monitored objects.
        /// </summary>
        private List<SigmaTekServer> allServers;
        /// <summary>
        /// Its position in the list is the variableReference that RefreshListCallback receives, so
        /// the list must not be rebuilt or reordered while the refresh list is registered.
        /// </summary>
        private List<SigmaTekObject> objectsToMonitor;

        /// <summary>
        /// Raised only for free digital inputs, and only when a pin's value differs from its
        /// previous value.
        /// </summary>
        public event EventHandler<DigitalInputChangedEventArgs> AnyDigitalInputChanged;

        private PLC_Info _plc_Info;
        /// <summary>
        /// Assigned once in GetAlwaysAvailableServers. Initialize reads its ServerName after that,
        /// so the null-conditional access there sees a non-null object.
        /// </summary>
        public PLC_Info PLC_Info
        {
            get { return _plc_Info; }
            private set
            {
                if (_plc_Info != value)
                {
                    _plc_Info = value;
                    OnPropertyChanged("PLC_Info");
                }
            }
        }

        private SystemMasterSimple _systemMaster;
        /// <summary>
        /// Created in GetAlwaysAvailableServers and used directly by most I/O and clamp methods, so
        /// those methods need Initialize to have run first.
        /// </summary>
        public SystemMasterSimple SystemMaster
        {
            get { return _systemMaster; }
            private set
            {
                if (_systemMaster != value)
                {
                    _systemMaster = value;
                    OnPropertyChanged("SystemMaster");
                }
            }
        }

        /// <summary>
        /// Starts from the user setting. Setting IPAddressAsString or loading the XML configuration
        /// overwrites it.
        /// </summary>
        private string _ipAdressAsString = Properties.Settings.Default.IPAddress;

        private BalluffStacklight _balluffStacklight;
        /// <summary>
        /// Stays null when the Balluff option is absent. The stacklight methods use
        /// null-conditional calls, so they do nothing in that case.
        /// </summary>
        public BalluffStacklight BalluffStacklight
        {
            get { return _balluffStacklight; }
            private set
            {
                if (_balluffStacklight != value)
                {
                    _balluffStacklight = value;
                    OnPropertyChanged("BalluffStacklight");
                }
            }
        }

        private ServoController _servoController_Table;
        /// <summary>
        /// Created only when the leadframe handling option is present. CheckStripSize and
        /// AdjustToStripSize allow it to be null, while Stop and Home call it directly.
        /// </summary>
        public ServoController ServoController_Table
        {
            get { return _servoController_Table; }
            private set
            {
                if (_servoController_Table != value)
                {
                    _servoController_Table = value;
                    OnPropertyChanged("ServoController_Table");
                }
            }
        }

        private ServoMaxCurrent _servoMaxCurrent_Table;
        public ServoMaxCurrent ServoMaxCurrent_Table
        {
            get { return _servoMaxCurrent_Table; }
            private set
            {
                if (_servoMaxCurrent_Table != value)
                {
                    _servoMaxCurrent_Table = value;
                    OnPropertyChanged("ServoMaxCurrent_Table");
                }
            }
        }

        public override string IPAddressAsString
        {
            get
            {
                return _ipAdressAsString;
            }
            set
            {
                if (_ipAdressAsString != value)
                {
                    _ipAdressAsString = value;
                    OnPropertyChanged("IPAddressAsString");
                }
            }
        }

        /// <summary>
        /// Timeout in seconds for WaitGrippersOpen. With 3, the loop polls about every 0.1 s and
        /// gives up after roughly 30 checks.
        /// </summary>
        private double _maxWaitTimeClampGrippers = Properties.Settings.Default.MaxWaitTimeClampGrippers;
        public double MaxWaitTimeClampGrippers
        {
            get { return _maxWaitTimeClampGrippers; }
            set
            {
                if (_maxWaitTimeClampGrippers != value)
                {
                    _maxWaitTimeClampGrippers = value;
                    OnPropertyChanged("MaxWaitTimeClampGrippers");
                }
            }
        }

        /// <summary>
        /// Timeout in seconds shared by WaitMaskDown and WaitMaskUp, so the mask gets the same
        /// limit in both directions.
        /// </summary>
        private double _maxWaitTimeClampMask = Properties.Settings.Default.MaxWaitTimeClampMask;
        public double MaxWaitTimeClampMask
        {
            get { return _maxWaitTimeClampMask; }
            set
            {
                if (_maxWaitTimeClampMask != value)
                {
                    _maxWaitTimeClampMask = value;
                    OnPropertyChanged("MaxWaitTimeClampMask");
                }
            }
        }

        /// <summary>
        /// Fixed pin indexes reported through the workholder interface. Inputs use 0 to 3, while
        /// outputs use 0, 1 and 4.
        /// </summary>
        public int IndexInputLeadframeDetected
        {
            get { return 0; }
        }

        public int IndexInputGrippersOpen
        {
            get { return 1; }
        }

        public int IndexInputMaskDown
        {
            get { return 2; }
        }

        public int IndexInputMaskUp
        {
            get { return 3; }
        }

        public int IndexOutputClampGrippers
        {
            get { return 0; }
        }

        public int IndexOutputClampMask
        {
            get { return 1; }
        }

        public int IndexOutputClampLeadframeWithVacuum
        {
            get { return 4; }
        }

        private List<DigitalInputProviderPin> _freeDigitalInputs;
        /// <summary>
        /// Null until Initialize builds it from the installed options. GetAllInputs returns null
        /// while it is unset.
        /// </summary>
        public List<DigitalInputProviderPin> FreeDigitalInputs
        {
            get { return _freeDigitalInputs; }
            private set
            {
                if (_freeDigitalInputs != value)
                {
                    _freeDigitalInputs = value;
                    OnPropertyChanged("FreeDigitalInputs");
                }
            }
        }

        private List<DigitalOutputProviderPin> _freeDigitaloutputs;
        /// <summary>
        /// Built in Initialize together with FreeDigitalInputs, and null before then. Its pin
        /// values are refreshed by HandleSystemOutputsChanged.
        /// </summary>
        public List<DigitalOutputProviderPin> FreeDigitalOutputs
        {
            get { return _freeDigitaloutputs; }
            private set
            {
                if (_freeDigitaloutputs != value)
                {
                    _freeDigitaloutputs = value;
                    OnPropertyChanged("FreeDigitalOutputs");
                }
            }
        }

        /// <summary>
        /// A static constructor runs once, before the first instance is created. The settings are
        /// therefore upgraded before the instance field initializers read
        /// Properties.Settings.Default.
        /// </summary>
        static OptionalExtensions()
        {
            UpgradeUserSettings();
        }

        public OptionalExtensions()
        {
        }

        #region SigmaTekBase
        /// <summary>
        /// Collects the monitored objects of all servers and registers them with
        /// RefreshListCallback. It must run after the optional servers have been added, otherwise
        /// their objects would not be monitored.
        /// </summary>
        private void CreateRefreshList(bool create)
        {
            objectsToMonitor = SigmaTekServer.GetObjectsToMonitor(allServers);
            base.CreateRefreshList(create, objectsToMonitor, 20,
                new CB_RLADD_FUNCTYPE(RefreshListCallback));
        }

        /// <summary>
        /// Maps the native callback back to a monitored object by using variableReference as a list
        /// index, then passes it the raw value reinterpreted as uint.
        /// </summary>
        private void RefreshListCallback(uint pCallbackData, uint dwAddr, uint variableReference, int nData)
        {
            // Any failure is handled and logged here, including an index outside the list, which
            // raises ArgumentOutOfRangeException. Because of this, no exception leaves the
            // callback.
            try
            {
                SigmaTekObject sigmaTekObject = objectsToMonitor[(int)variableReference];
                if (sigmaTekObject == null)
                    throw new OptionalExtensionsException(
                        String.Format("{0}: Object at index '{1}' is not found",
                        Utils.GetNameOfCallingFunction(), (int)variableReference), ApplicationErrors.SigmaTekCommunicationError);

                sigmaTekObject.Update((uint)nData);
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Always throws. Values from this device arrive through RefreshListCallback instead of by
        /// variable name.
        /// </summary>
        public override void ParseIncomingmessage(string variableName, uint nData)
        {
            throw new OptionalExtensionsException(String.Format("{0}: should not be called. Not implemented",
                    Utils.GetNameOfCallingFunction()), ApplicationErrors.SigmaCommunicationError);
        }
        #endregion SigmaTekBase

        #region ILaunchableAssemblyBase

        /// <summary>
        /// Name and TypeName both return the runtime type name. TypeName is also passed as the
        /// class name in the pin lookups.
        /// </summary>
        public string Name { get { return GetType().Name; } }
        public string TypeName { get { return GetType().Name; } }

        /// <summary>
        /// The order matters. The servers must exist before base.Initialize reads PLC_Info's server
        /// name, and the options must be read before the free pins and optional servers are chosen.
        /// </summary>
        public void Initialize(CancellationToken e)
        {
            allServers = GetAlwaysAvailableServers();
            base.Initialize("PELVILIAOptionsClass 181119", PLC_Info?.ServerName, "OptionalExtensions");
            // Loads only the option flags, which the following three lines need.
            SystemMaster.UpdateSystemStateOptionsOnly();
            // With extended I/O and leadframe handling both present, this yields 9 input pins;
            // with neither present, it yields an empty list.
            FreeDigitalInputs = GetListFreeAllInputs(GetFreeInputs(SystemMaster.OptionExtendedIoPresent, SystemMaster.OptionSafetyPresent, SystemMaster.OptionLeadframeHandlingModulesPresent));
            FreeDigitalOutputs = GetListFreeAllOutputs(GetFreeOutputs(SystemMaster.OptionExtendedIoPresent, SystemMaster.OptionSafetyPresent, SystemMaster.OptionLeadframeHandlingModulesPresent));
            // Optional servers are appended after the always-available ones, so they are covered
            // both by InitializeAllServers and by the refresh list.
            allServers.AddRange(GetOptionalServers(SystemMaster.OptionBalluffPresent, SystemMaster.OptionLeadframeHandlingModulesPresent));
            SigmaTekServer.InitializeAllServers(this, allServers);
            // Created before the refresh list starts, so that input updates setting
            // LeadframeDetected already have a handle to signal.
            LeadframeDetectedChanged = new AutoResetEvent(false);
            // Registration happens only once allServers is complete. The object indexes are fixed
            // at this point.
            CreateRefreshList(create: true);
            Connected = true;
            // After Connected is set, a full state update replaces the options-only update made
            // earlier.
            SystemMaster.UpdateSystemState();
        }

        /// <summary>
        /// Wraps each FreeIO in a pin with the same index and description, keeping the source
        /// order.
        /// </summary>
        private List<DigitalInputProviderPin> GetListFreeAllInputs(IEnumerable<FreeIO> freeIOs)
        {
            List<DigitalInputProviderPin> ret = new List<DigitalInputProviderPin>();
            foreach (var item in freeIOs)
            {
                ret.Add(new DigitalInputProviderPin(this, item.index) { Description = item.Description });
            }
            return ret;
        }

        private List<DigitalOutputProviderPin> GetListFreeAllOutputs(IEnumerable<FreeIO> freeIOs)
        {
            List<DigitalOutputProviderPin> ret = new List<DigitalOutputProviderPin>();
            foreach (var item in freeIOs)
            {
                ret.Add(new DigitalOutputProviderPin(this, item.index) { Description = item.Description });
            }
            return ret;
        }

        /// <summary>
        /// index is a 1-based bit position in the system input or output word:
        /// HandleSystemInputsChanged tests bit 1 &lt;&lt; (index - 1). Index 4 therefore tests the
        /// value 8.
        /// </summary>
        class FreeIO
        {
            public int index;
            public string Description;
        }
        class FreeInput : FreeIO
        {
            public tSystemInputs systemInput;
        }
        class FreeOutput : FreeIO
        {
            public tSystemOutputs systemOutput;
        }

        /// <summary>
        /// The result depends on the extended I/O flag (inputs 4 to 8) and the leadframe handling
        /// flag (inputs 13 to 16). When both are false, the list is empty.
        /// </summary>
        private static List<FreeInput> GetFreeInputs(bool optionExtendedIoPresent, bool optionSafetyPresent, bool optionLeadframeHandlingModulesPresent)
        {
            List<FreeInput> ret = new List<FreeInput>();
            if (optionExtendedIoPresent)
            {
                ret.AddRange(new List<FreeInput>() { new FreeInput() { systemInput = tSystemInputs.Input04, Description = "DM161-1-I4", index = 4 },
                                                     new FreeInput() { systemInput = tSystemInputs.Input05, Description = "DM161-1-I5", index = 5 },
                                                     new FreeInput() { systemInput = tSystemInputs.Input06, Description = "DM161-1-I6", index = 6 },
                                                     new FreeInput() { systemInput = tSystemInputs.Input07, Description = "DM161-1-I7", index = 7 },
                                                     new FreeInput() { systemInput = tSystemInputs.Input08, Description = "DM161-1-I8", index = 8 }});
            }
            if (optionLeadframeHandlingModulesPresent)
            {
                ret.AddRange(new List<FreeInput>() { new FreeInput() { systemInput = tSystemInputs.Input13, Description = "DM161-2-I5", index = 13 },
                                                     new FreeInput() { systemInput = tSystemInputs.Input14, Description = "DM161-2-I6", index = 14 },
                                                     new FreeInput() { systemInput = tSystemInputs.Input15, Description = "DM161-2-I7", index = 15 },
                                                     new FreeInput() { systemInput = tSystemInputs.Input16, Description = "DM161-2-I8", index = 16 }});
            }
            return ret;
        }

        /// <summary>
        /// Extended I/O adds outputs 5 to 8, and leadframe handling adds outputs 13 to 16. When
        /// both are present, the list holds 8 outputs.
        /// </summary>
        private static List<FreeOutput> GetFreeOutputs(bool optionExtendedIoPresent, bool optionSafetyPresent, bool optionLeadframeHandlingModulesPresent)
        {
            List<FreeOutput> ret = new List<FreeOutput>();
            if (optionExtendedIoPresent)
            {
                ret.AddRange(new List<FreeOutput>() { new FreeOutput() { systemOutput = tSystemOutputs.Output05, Description = "DM161-1-O5", index = 5 },
                                                     new FreeOutput() { systemOutput = tSystemOutputs.Output06, Description = "DM161-1-O6", index = 6 },
                                                     new FreeOutput() { systemOutput = tSystemOutputs.Output07, Description = "DM161-1-O7", index = 7 },
                                                     new FreeOutput() { systemOutput = tSystemOutputs.Output08, Description = "DM161-1-O8", index = 8 }});
            }
            if (optionLeadframeHandlingModulesPresent)
            {
                ret.AddRange(new List<FreeOutput>() { new FreeOutput() { systemOutput = tSystemOutputs.Output13, Description = "DM161-2-O5", index = 13 },
                                                     new FreeOutput() { systemOutput = tSystemOutputs.Output14, Description = "DM161-2-O6", index = 14 },
                                                     new FreeOutput() { systemOutput = tSystemOutputs.Output15, Description = "DM161-2-O7", index = 15 },
                                                     new FreeOutput() { systemOutput = tSystemOutputs.Output16, Description = "DM161-2-O8", index = 16 }});
            }
            return ret;
        }

        #endregion ILaunchableAssemblyBase

        #region Launchable assembly
        /// <summary>
        /// Passes this object to the overview control as an IPeripheral, via an in argument.
        /// </summary>
        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            IPeripheral peripheral = this;
            return new UserControlOverView(in peripheral);
        }

        public void ReportConfiguration(XmlWriter writer)
        {
        }

        public void SanityCheck()
        {
        }

        #endregion Launchable assembly

        #region IStacklight
        public void SetState(IStacklightState StacklightState)
        {
            BalluffStacklight?.SetState(StacklightState);
        }

        public void Clear()
        {
            BalluffStacklight?.Clear();
        }

        /// <summary>
        /// Returns null when no Balluff stacklight was created.
        /// </summary>
        UIElement IStacklightMef.UIElementStatusBar()
        {
            return BalluffStacklight?.UIElementStatusBar();
        }
        #endregion IStacklight

        /// <summary>
        /// Called before Initialize, SystemMaster is still null and the handler is dropped without
        /// error.
        /// </summary>
        public void SetSafetyIssuesEventHandler(ISafetyIssuesEventHandler safetyIssuesEventHandler)
        {
            if (SystemMaster != null)
                SystemMaster.SetSafetyIssuesEventHandler(safetyIssuesEventHandler);
        }

        /// <summary>
        /// To be called when the event 'RequestOpenDoor' was handled completely (e.g., when all motion is completed) and the equipment is safe to be accessed by a human.
        /// </summary>
        public void OpenDoorRequestGranted()
        {
            Utils.LogFunctionCallSmart(MethodBase.GetCurrentMethod().Name);
            SystemMaster.SendExternalStopRequest();
        }

        #region IDispose
        private bool _disposed = false;

        /// <summary>
        /// The _disposed flag makes repeated calls return at once. Each server is disposed inside
        /// its own try block, so one failing server does not stop the others.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                if (allServers != null)
                {
                    foreach (var item in allServers)
                    {
                        try
                        {
                            item?.Dispose();
                            // The wait handle is disposed during the first iteration. Nulling it
                            // makes later iterations skip it through the null-conditional call.
                            LeadframeDetectedChanged?.Dispose();
                            LeadframeDetectedChanged = null;
                        }
                        catch (Exception ex)
                        {
                            WELRORA.UtilsManaged.Utils.HandleException(ex, false);
                        }
                    }
                }
            }

            // Marked as disposed even when disposing is false, so managed cleanup is never
            // attempted on a later call.
            _disposed = true;

            // Call base class implementation.
            base.Dispose(disposing);
        }
        #endregion IDispose

        #region ISystemInputsChangedEventHandler
        /// <summary>
        /// Copies the four workholder sensor bits into their properties. Their setters notify only
        /// on change, and LeadframeDetected also signals LeadframeDetectedChanged.
        /// </summary>
        public void HandleSystemInputsChanged(tSystemInputs inputs)
        {
            LeadframeDetected = inputs.HasFlag(tSystemInputs.iLeadframeDetected);
            GrippersOpen = inputs.HasFlag(tSystemInputs.iGrippersOpen);
            MaskUp = inputs.HasFlag(tSystemInputs.iMaskUp);
            MaskDown = inputs.HasFlag(tSystemInputs.iMaskDown);

            foreach (var item in FreeDigitalInputs)
            {
                bool valuePrevious = item.Value;
                // Pin index n reads bit n - 1. For example, pin 13 tests 1 << 12, which is 0x1000.
                item.Value = inputs.HasFlag((tSystemInputs)(uint)(1 << (item.Index - 1)));
                if (valuePrevious != item.Value)
                    AnyDigitalInputChanged?.Invoke(this, new DigitalInputChangedEventArgs(item.Index, item.Value));
            }
        }

        /// <summary>
        /// Uses the same bit mapping as the inputs, but raises no event; only the pin values are
        /// updated.
        /// </summary>
        public void HandleSystemOutputsChanged(tSystemOutputs outputs)
        {
            foreach (var item in FreeDigitalOutputs)
            {
                item.Value = outputs.HasFlag((tSystemOutputs)(uint)(1 << (item.Index - 1)));
            }
        }

        /// <summary>
        /// Records the last commanded vacuum state, not a measured one. It is null before the first
        /// ClampLeadframeWithVacuum call, and IsVacuumOn reports false in that case.
        /// </summary>
        private bool? _vacuumState;
        public bool IsVacuumOn { get { return _vacuumState.GetValueOrDefault(); } }

        #endregion ISystemInputsChangedEventHandler

        #region Helpers
        /// <summary>
        /// Creates the servers needed to read the options. SystemMaster receives this object as its
        /// handler for input and output changes.
        /// </summary>
        private List<SigmaTekServer> GetAlwaysAvailableServers()
        {
            List<SigmaTekServer> list = new List<SigmaTekServer>();

            PLC_Info = new PLC_Info(this) { ServerName = "PLC_Info" };
            list.Add(PLC_Info);

            ISystemInputsOrOutputsChangedEventHandler systemInputsOrOutputsChangedEventHandler = this;
            SystemMaster = new SystemMasterSimple(this, in systemInputsOrOutputsChangedEventHandler) { ServerName = "SystemMaster" };
            list.Add(SystemMaster);

            return list;
        }

        /// <summary>
        /// The logged parameters are not what decides the outcome; SystemMaster's own option flags
        /// are tested. Initialize passes those same flags in, so the log matches the decision.
        /// </summary>
        private List<SigmaTekServer> GetOptionalServers(bool optionBalluffPresent, bool optionServoTablePresent)
        {
            Utils.LogFunctionCall("optionBalluffPresent: " + optionBalluffPresent + ", optionServoTablePresent: " + optionServoTablePresent);
            List<SigmaTekServer> list = new List<SigmaTekServer>();
            if (SystemMaster.OptionBalluffPresent)
            {
                BalluffStacklight = new BalluffStacklight(this) { ServerName = "BalluffStacklight" };
                list.Add(BalluffStacklight);
            }
            if (SystemMaster.OptionLeadframeHandlingModulesPresent)
            {
                IMustBeHomedEventHandler mustBeHomedEventHandler = this;
                // The servo controller receives this object as its must-be-homed handler, which is
                // what HandleMustBeHomedStateChanged serves.
                ServoController_Table = new ServoController(this, in mustBeHomedEventHandler) { ServerName = "ServoController_Table" };
                list.Add(ServoController_Table);

                ServoMaxCurrent_Table = new ServoMaxCurrent(this) { ServerName = "ServoMaxCurrent_Table" };
                list.Add(ServoMaxCurrent_Table);
            }

            return list;
        }

        /// <summary>
        /// The UpgradeSettings flag is cleared and saved after Upgrade, so values are copied over
        /// from earlier settings only once. After that the current settings are written to Trace.
        /// </summary>
        private static void UpgradeUserSettings()
        {
            var settings = Properties.Settings.Default;
            if (settings.UpgradeSettings)
            {
                // The first execution of SW sets property 'UpgradeSettings' true by default
                settings.Upgrade();
                settings.UpgradeSettings = false;
                settings.Save();
            }
            Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
            Trace.WriteLine(GetAppConfig());
        }

        private static string GetAppConfig()
        {
            var sets = Properties.Settings.Default;
            StringBuilder sb = new StringBuilder();
            // Each name is left-aligned to 47 characters before the colon, so the values line up
            // in one column. String values are shown in quotes.
            const string format = "{0,-47}: {1}";
            const string formatstring = "{0,-47}: '{1}'";
            sb.AppendLine(string.Format(formatstring, "IPAddress", sets.IPAddress));
            sb.AppendLine(string.Format(format, "MaxWaitTimeClampGrippers", sets.MaxWaitTimeClampGrippers));
            sb.AppendLine(string.Format(format, "MaxWaitTimeClampMask", sets.MaxWaitTimeClampMask));

            return sb.ToString();
        }
        #endregion Helpers

        #region IIOProvider
        /// <summary>
        /// Passes the index straight to SystemMaster; no range check or mapping is done here.
        /// </summary>
        public void WriteDigitalOutput(int i, bool set)
        {
            SystemMaster.WriteDigitalOutput(i, set);
        }

        public bool ReadDigitalInput(int i)
        {
            return SystemMaster.ReadDigitalInput(i);
        }

        /// <summary>
        /// Each call returns a new list holding the same pin objects, so callers can change the
        /// list without affecting FreeDigitalInputs.
        /// </summary>
        public List<IDigitalInput> GetAllInputs()
        {
            if (FreeDigitalInputs == null)
                return null;

            List<IDigitalInput> ret = new List<IDigitalInput>();
            ret.AddRange(FreeDigitalInputs);
            return ret;
        }


        public List<IDigitalOutput> GetAllOutputs()
        {
            if (FreeDigitalOutputs == null)
                return null;

            List<IDigitalOutput> ret = new List<IDigitalOutput>();
            ret.AddRange(FreeDigitalOutputs);
            return ret;
        }

        /// <summary>
        /// The lookup covers only the free input pins chosen by the options. The pins are passed by
        /// ref because the helper's signature requires it.
        /// </summary>
        public IDigitalInput GetInputPortByPinDescription(string pinDescription)
        {
            string className = TypeName;
            IEnumerable<DigitalInputProviderPin> pins = FreeDigitalInputs;
            return DigitalInputProviderPin.GetInputPortByPinDescription(className, ref pins, pinDescription);
        }

        public IDigitalOutput GetOutputPortByPinDescription(string pinDescription)
        {
            string className = TypeName;
            IEnumerable<DigitalOutputProviderPin> pins = FreeDigitalOutputs;
            return DigitalOutputProviderPin.GetOutputPortByPinDescription(className, ref pins, pinDescription);
        }
        #endregion IIOProvider

        #region IWorkholderForLeadframesAdjustable
        /// <summary>
        /// An AutoResetEvent, signalled on each change of LeadframeDetected. Each signal releases
        /// one waiting thread and then resets.
        /// </summary>
        public EventWaitHandle LeadframeDetectedChanged { get; private set; }

        private bool _leadframeDetected;
        public bool LeadframeDetected
        {
            get { return _leadframeDetected; }
            private set
            {
                if (_leadframeDetected != value)
                {
                    _leadframeDetected = value;
                    LeadframeDetectedChanged?.Set();
                    OnPropertyChanged("LeadframeDetected");
                }
            }
        }

        /// <summary>
        /// width is in meters, logged as millimeters; for example, 0.0254 is logged as 25.4 [mm].
        /// The length is not used by this method.
        /// </summary>
        public void CheckStripSize(double length, double width, out bool mustBeChanged)
        {
            Utils.LogFunctionCall("width: " + (1000d * width).ToString("F1", CultureInfo.InvariantCulture) + " [mm]", GetType());
            if (!Connected)
            {
                // Accumulate is set before throwing, so the exception is marked for accumulation.
                var ex = new SigmaTekNotConnectedException(deviceName + " on '" + IPAddressAsString + "' not connected or switched off");
                ex.Accumulate = true;
                throw ex;
            }

            // ServoController_Table exists only when the leadframe handling option is present;
            // mustBeChanged is reported by the servo controller, and without it no change is needed.
            if (ServoController_Table == null)
            {
                mustBeChanged = false;
                return;
            }
            ServoController_Table.CheckLeadframeWidth(width, out mustBeChanged);
        }
        /// <summary>
        /// Homing is checked before the connection. Without a servo controller, the method returns
        /// after these checks without moving anything.
        /// </summary>
        public void AdjustToStripSize(double length, double width, CancellationToken cancellationToken)
        {
            Utils.LogFunctionCall("width: " + (1000d * width).ToString("F1", CultureInfo.InvariantCulture) + " [mm]", GetType());
            if (MustBeHomed)
                throw new OptionalExtensionsException("The leadframe handling module should be homed first", ApplicationErrors.MustBeHomed);

            if (!Connected)
            {
                var ex = new SigmaTekNotConnectedException(deviceName + " on '" + IPAddressAsString + "' not connected or switched off");
                ex.Accumulate = true;
                throw ex;
            }

            ServoController_Table?.SetLeadframeWidth(width, cancellationToken);
        }
        #endregion IWorkholderForLeadframesAdjustable

        #region IWorkholderForLeadframes
        /// <summary>
        /// Forwards directly to the table servo controller, which exists only with the leadframe
        /// handling option.
        /// </summary>
        public void Stop()
        {
            Utils.LogFunctionCall(this);
            ServoController_Table.Stop();
        }

        /// <summary>
        /// clamp true lowers the mask and waits for MaskDown; false raises it and waits for MaskUp.
        /// Both sensors true is rejected before anything is written.
        /// </summary>
        public void ClampMask(bool clamp, CancellationToken cancellationToken)
        {
            Utils.LogFunctionCall("clamp: " + clamp, GetType());
            if (MaskDown && MaskUp)
                throw new OptionalExtensionsException("Sensors for mask up and down are both true. Please check", ApplicationErrors.MaskUpAndMaskDownSensorsBothTrue);

            if (clamp)
            {
                // When the mask is already in the target position, the output is not written and
                // no wait happens.
                if (MaskDown)
                {
                    Trace.WriteLine("  .. Ignoring (mask already down)");
                    return;
                }
                SystemMaster.SetOutput(tSystemOutputs.oClampMask, clamp);
                WaitMaskDown();
            }
            else
            {
                if (MaskUp)
                {
                    Trace.WriteLine("  .. Ignoring (mask already up)");
                    return;
                }
                SystemMaster.SetOutput(tSystemOutputs.oClampMask, clamp);
                WaitMaskUp();
            }
        }
        /// <summary>
        /// Writes the mask output without checking the sensors or waiting; both branches write the
        /// same value.
        /// </summary>
        public void ClampMaskUnconditionaly(bool clamp, CancellationToken cancellationToken = default)
        {
            Utils.LogFunctionCall("clamp: " + clamp, GetType());
            if (clamp)
                SystemMaster.SetOutput(tSystemOutputs.oClampMask, clamp);
            else
                SystemMaster.SetOutput(tSystemOutputs.oClampMask, clamp);
        }

        public void ClampGrippers(bool clamp, CancellationToken cancellationToken = default)
        {
            Utils.LogFunctionCall("clamp: " + clamp, GetType());
            // With the mask down, the grippers-open sensor is not relied on. The output is written
            // and a fixed 0.5 s wait follows instead.
            if (MaskDown)
            {
                Trace.WriteLine("  Mask down. Assume waffle tray and no sensor for 'grippers open'");
                SystemMaster.SetOutput(tSystemOutputs.oClampGrippers, clamp);
                // Waits up to 0.5 s but returns early if cancellation is requested, without
                // throwing.
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.5));
                return;
            }

            // Opening grippers that are already open is skipped. A clamp request is always
            // written.
            if (clamp == false && GrippersOpen)
            {
                Trace.WriteLine("  .. Ignoring (grippers already open)");
                return;
            }

            SystemMaster.SetOutput(tSystemOutputs.oClampGrippers, clamp);
            // Closing has no sensor, so only a fixed delay follows. Opening is confirmed by
            // polling GrippersOpen.
            if (clamp)
            {
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.5));
            }
            else
            {
                WaitGrippersOpen();
            }
        }
        #endregion IWorkholderForLeadframes

        #region IWorkholder
        /// <summary>
        /// The output is always written. The 0.5 s settle delay and the IsVacuumOn notification
        /// occur only on the first call or a change of state; two calls in a row with true skip the
        /// delay the second time.
        /// </summary>
        public void ClampLeadframeWithVacuum(bool clamp, CancellationToken cancellationToken = default)
        {
            Utils.LogFunctionCall("clamp: " + clamp, GetType());
            SystemMaster.SetOutput(tSystemOutputs.oClampLeadframeWithVacuum, clamp);
            if (!_vacuumState.HasValue || _vacuumState.Value != clamp)
            {
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.5));
                _vacuumState = clamp;
                OnPropertyChanged("IsVacuumOn");
            }
        }

        /// <summary>
        /// Releases the strip in this order: vacuum off, mask up, grippers open. Cancellation is
        /// checked after each step and throws OperationCanceledException, leaving the remaining
        /// steps undone.
        /// </summary>
        public void UnclampLeadframeFromWorkholder(CancellationToken cancellationToken)
        {
            ClampLeadframeWithVacuum(false, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            ClampMask(false, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            ClampGrippers(false, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
        }
        #endregion IWorkholder

        #region IMustBeHomed
        private bool _grippersOpen;
        public bool GrippersOpen
        {
            get { return _grippersOpen; }
            private set
            {
                if (_grippersOpen != value)
                {
                    _grippersOpen = value;
                    OnPropertyChanged("GrippersOpen");
                }
            }
        }

        private bool _maskUp;
        public bool MaskUp
        {
            get { return _maskUp; }
            private set
            {
                if (_maskUp != value)
                {
                    _maskUp = value;
                    OnPropertyChanged("MaskUp");
                }
            }
        }

        private bool _maskDown;
        public bool MaskDown
        {
            get { return _maskDown; }
            private set
            {
                if (_maskDown != value)
                {
                    _maskDown = value;
                    OnPropertyChanged("MaskDown");
                }
            }
        }

        /// <summary>
        /// Adds the leadframe module to the name only when SystemMaster exists and reports that
        /// option.
        /// </summary>
        string IMustBeHomed.Name
        {
            get
            {
                if (SystemMaster != null && SystemMaster.OptionLeadframeHandlingModulesPresent)
                    return "'" + GetType().Name + "' with Leadframe handling module";

                return GetType().Name;
            }
        }

        /// <summary>
        /// Starts as true. Once SystemMaster exists and leadframe handling is absent, the getter
        /// reports false whatever is stored; before Initialize, it reports the stored value.
        /// </summary>
        private bool _mustBeHomed = true;
        public bool MustBeHomed
        {
            get
            {
                if (SystemMaster != null && !SystemMaster.OptionLeadframeHandlingModulesPresent)
                    return false;

                return _mustBeHomed;
            }
            private set
            {
                if (_mustBeHomed != value)
                {
                    _mustBeHomed = value;
                    OnPropertyChanged("MustBeHomed");
                }
            }
        }

        /// <summary>
        /// Forwards directly to the table servo controller, so it needs the leadframe handling
        /// option.
        /// </summary>
        public void Home(CancellationToken cancellationToken)
        {
            Utils.LogFunctionCall(this);
            ServoController_Table.StartHoming(cancellationToken);
        }
        #endregion IMustBeHomed

        #region Check for positions of grippers and mask
        /// <summary>
        /// Polls GrippersOpen every checkIntervalClamp seconds until the deadline. This relies on
        /// HandleSystemInputsChanged updating the flag while the loop sleeps; if the grippers are
        /// already open, it returns at once.
        /// </summary>
        private void WaitGrippersOpen()
        {
            TimeSpan timeOut = TimeSpan.FromSeconds(MaxWaitTimeClampGrippers);
            DateTime deadline = DateTime.Now + timeOut;
            while (!GrippersOpen)
            {
                if (deadline - DateTime.Now < TimeSpan.FromSeconds(0))
                {
                    throw new LeadframeHandlingModuleTimeoutException(String.Format(CultureInfo.InvariantCulture,
                        "Timeout while waiting {0} [s] for grippers open detection", timeOut.TotalSeconds),
                        ApplicationErrors.TimeoutGrippersOpen);
                }
                Thread.Sleep(TimeSpan.FromSeconds(checkIntervalClamp));
            }
        }

        /// <summary>
        /// A timeout is thrown as a SubstrateLoadingException that wraps the timeout and forbids
        /// automatic unloading, since the strip may still be under the mask.
        /// </summary>
        private void WaitMaskDown()
        {
            TimeSpan timeOut = TimeSpan.FromSeconds(MaxWaitTimeClampMask);
            DateTime deadline = DateTime.Now + timeOut;
            while (!MaskDown)
            {
                if (deadline - DateTime.Now < TimeSpan.FromSeconds(0))
                {
                    LeadframeHandlingModuleTimeoutException inner = new LeadframeHandlingModuleTimeoutException(String.Format(CultureInfo.InvariantCulture,
                        "Timeout while waiting {0} [s] for mask down detection", timeOut.TotalSeconds),
                        ApplicationErrors.TimeoutMaskDown);
                    throw new SubstrateLoadingException("Mask clamping failed. Remove strip from workholder to avoid damage", SubstrateLoadingErrors.MaskClampingFailed, inner)
                    {
                        DoNotUnloadAutomatically = true
                    };
                }
                Thread.Sleep(TimeSpan.FromSeconds(checkIntervalClamp));
            }
        }

        /// <summary>
        /// Same polling as WaitMaskDown, but a timeout raises only the plain timeout exception.
        /// </summary>
        private void WaitMaskUp()
        {
            TimeSpan timeOut = TimeSpan.FromSeconds(MaxWaitTimeClampMask);
            DateTime deadline = DateTime.Now + timeOut;
            while (!MaskUp)
            {
                if (deadline - DateTime.Now < TimeSpan.FromSeconds(0))
                {
                    throw new LeadframeHandlingModuleTimeoutException(String.Format(CultureInfo.InvariantCulture,
                        "Timeout while waiting {0} [s] for mask up detection", timeOut.TotalSeconds),
                        ApplicationErrors.TimeoutMaskUp);
                }
                Thread.Sleep(TimeSpan.FromSeconds(checkIntervalClamp));
            }
        }
        #endregion Check for positions of grippers and mask

        #region IMustBeHomedEventHandler
        /// <summary>
        /// Stored through the private setter, which notifies only when the value changes.
        /// </summary>
        public void HandleMustBeHomedStateChanged(bool mustBeHomed)
        {
            MustBeHomed = mustBeHomed;
        }
        #endregion IMustBeHomedEventHandler

        #region ISaveConfigurationExternally
        /// <summary>
        /// Seconds between sensor polls in the Wait methods, so that a 2 s timeout allows about 20
        /// checks.
        /// </summary>
        const double checkIntervalClamp = 0.1;

        public event EventHandler<SaveConfigurationRequestEventArgs> SaveConfigurationRequested;
        /// <summary>
        /// Serializes the elements written by WriteXml, using the type name as the root name.
        /// </summary>
        public byte[] GetConfiguration()
        {
            return XmlUtils.GetConfiguration(WriteXml, GetType().Name);
        }
        public void SetConfiguration(byte[] bytes)
        {
            XmlUtils.SetConfiguration(bytes, ReadXml, GetType().Name);
        }
        #endregion ISaveConfigurationExternally

        #region API to allow saving of this class without external persist-service
        /// <summary>
        /// Sends the current configuration bytes under Name. With no subscriber, nothing is sent.
        /// </summary>
        internal void RequestSaveConfiguration()
        {
            SaveConfigurationRequested?.Invoke(this, new SaveConfigurationRequestEventArgs(Name, GetConfiguration()));
        }
        #endregion

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlUtils.ReadXml(reader, ReadXmlElement);
        }

        /// <summary>
        /// The "R" format with the invariant culture writes doubles so that ReadXmlElement parses
        /// back the same value; 2.5 is written as "2.5".
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("IPAddressAsString", IPAddressAsString);
            writer.WriteElementString("MaxWaitTimeClampGrippers", MaxWaitTimeClampGrippers.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MaxWaitTimeClampMask", MaxWaitTimeClampMask.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Assigns through the public setters, so each loaded value raises PropertyChanged when it
        /// differs. Non-numeric timeout text makes double.Parse throw FormatException.
        /// </summary>
        private void ReadXmlElement(XmlReader reader, string elementName)
        {
            switch (elementName)
            {
                case "IPAddressAsString":
                    IPAddressAsString = reader.ReadString();
                    break;
                case "MaxWaitTimeClampGrippers":
                    MaxWaitTimeClampGrippers = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;
                case "MaxWaitTimeClampMask":
                    MaxWaitTimeClampMask = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;
                default:
                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
                    break;
            }
        }
        #endregion IXmlSerializable
    }
}
