/*
 * Runs the tester side of a line-based TCP protocol with an external wafer loader. It listens on a
 * configured address, serves one connection at a time and turns each carriage-return-terminated,
 * comma-separated message into an action on the injected tester (_bondTester) plus a reply.
 * Incoming '@' messages are commands for ParseCommand; '#' messages answer the tester's own '@'
 * queries. Outgoing replies start with '#' and unsolicited events with '$'. The load/unload
 * handshake pushes status messages whose Idle/Action/Alarm value GetTesterStatus derives from
 * shared busy, wafer, alarm and report-idle flags.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net;
using System.Globalization;
using System.IO;
using WELRORA.CoreCondorSigma;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.MoveApi;
using WELRORA.Rorze.WaferLoader.Properties;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCTokenExportFormatter;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Utils = WELRORA.UtilsManaged45.Utils45;

namespace WELRORA.Rorze.WaferLoader
{
    /// <summary>
    /// Interaction with the wafer loader from RORZE (RR75xM)
    /// </summary>
    public class WaferLoader : SimpleINotifyPropertyChangedImplementation, ILaunchableAssembly
                                                                , IWaferLoader, IRemoteHost, IRemoteErrorDisplay, IRemoteOnline
                                                                , IRemoteOnlineLock, IPeripheral, ISupportsSanityCheck
                                                                , ISupportsReportConfiguration, ISupportsGetOverView, ISPCDataExport
                                                                , IDisposable
    {
        private const bool logByteArray = false;

        public string Name
        {
            get { return "Rorze waferloader"; }
        }

        /// <summary>
        /// One static encoding serves every instance and both directions: Parse decodes received
        /// bytes with it and the static Send encodes outgoing text with it, so changing it changes
        /// the wire format for all connections at once.
        /// </summary>
        public static Encoding Encoding = Encoding.UTF8;

        /// <summary>
        /// The tester facade every handler drives; set by InjectBondtester with an 'as' cast, so
        /// anything else yields null. SendStatus returns early on null, but most command handlers
        /// dereference it directly and fail into the error reply of ParseCommand.
        /// </summary>
        internal WELRORA.CoreCondorSigma.CoreCondorSigma _bondTester;
        /// <summary>
        /// Created once by InitializeTcpIp and reused by ListenLoop for every new connection;
        /// InitializeTcpIp returns early once it exists, so changes to Port or the address settings
        /// only take effect for a newly constructed instance.
        /// </summary>
        private TcpListener tcpListener;
        private static readonly string noAlarmMessage = "<No alarm>";
        private Exception lastException;

        /// <summary>
        /// Dedicated characters (wire format)
        /// </summary>
        public const char StartOfCommand = '@', StartOfEventSync = '#', StartOfEventAsync = '$', Terminator = '\r';

        /// <summary>
        /// sometimes the from Wafer Loader sends the same @Status request repeatedly. In such a case
        /// don't send back the status again (cause continuous status messages to the loader)
        /// </summary>
        private StatusCommandParameters previousStatusCommandParameters;

        private WaferLoader.CachedMethodExports cachedMethodExports;
        /// <summary>
        /// With FOSB the wafer loader determines the wafer type (Normal, Framed, etc)
        /// </summary>
        private WaferType waferType;

        /// <summary>
        /// Copy of the last value passed to ReportOnlineState; HandleUnloadWafer rejects motion
        /// commands while it is false.
        /// </summary>
        private bool onlineRemote = false;

        private IMapVariableNameToFieldNameServiceUI _mapVariableNameToFieldNameService;

        /// <summary>
        /// Stored by GetOverView and passed to each manual-mode control that UserControl creates;
        /// before GetOverView runs it is still null.
        /// </summary>
        private IUserRightsEvaluator userRightsEvaluator;

        /// <summary>
        /// Created by Init; InjectEvaluator and GetUserControlFormatSettings use it, so Init has to
        /// run before InjectEvaluator whenever an export format file exists.
        /// </summary>
        private SPCTokenFormatter formatter;

        /// <summary>
        /// The Wafer Loader may shut down socket connection, when tester reports 'idle'.
        /// Prevent that by reporting 'idle' only when both the socket has been opened by the RORZE and RORZE knows
        /// there is a wafer.
        /// </summary>
        private bool reportIdleToRorzeToAllowTransport = false;

        /// <summary>
        /// Set by Dispose; ListenLoop checks it on every pass of both its outer and inner loop.
        /// </summary>
        private bool _disposed;


        /// <summary>
        /// Raised from the Online setter, and only when the value really changes.
        /// </summary>
        public event EventHandler<EventArgs> OnlineStateChanged;
        public event EventHandler<EventArgs> OnlineRemoteIsLocked;

        private UserControl _userControlWaferLoaderProperties;

        /// <summary>
        /// When true, ReportOnlineState skips the wafer-present checks it would otherwise apply
        /// before handing control to the loader.
        /// </summary>
        public bool IgnoreWaferPresent {get;set;}

        /// <summary>
        /// Lazily builds a single properties control and hands back that same instance on every
        /// later read.
        /// </summary>
        public UserControl UserControlWaferLoaderProperties
        {
            get
            {
                if (_userControlWaferLoaderProperties == null)
                {
                    _userControlWaferLoaderProperties = new UserControlWaferLoaderProperties(this);
                }
                return _userControlWaferLoaderProperties;
            }
        }

        /// <summary>
        /// Each setting property reads straight from the persisted user settings; the setter
        /// writes, saves to disk and notifies only when the value differs, so repeated assignment
        /// of the same value costs nothing. This one is passed to the tester's
        /// PrepareToReceiveWafer.
        /// </summary>
        public bool ApplyVacuumToPinsBeforeReceivingWafer
        {
            get { return Settings.Default.ApplyVacuumToPinsBeforeReceivingWafer; }
            set { if (Settings.Default.ApplyVacuumToPinsBeforeReceivingWafer != value) { Settings.Default.ApplyVacuumToPinsBeforeReceivingWafer = value; Settings.Default.Save(); OnPropertyChanged("ApplyVacuumToPinsBeforeReceivingWafer"); } }
        }

        /// <summary>
        /// Read in HandlePutWaferFinish for lift-pin wafer types: true applies workholder vacuum
        /// before the pins go down, false only checks that it is off.
        /// </summary>
        public bool ApplyVacuumToWorkholderBeforePinsAreDown
        {
            get { return Settings.Default.ApplyVacuumToWorkholderBeforePinsAreDown; }
            set { if (Settings.Default.ApplyVacuumToWorkholderBeforePinsAreDown != value) { Settings.Default.ApplyVacuumToWorkholderBeforePinsAreDown = value; Settings.Default.Save(); OnPropertyChanged("ApplyVacuumToWorkholderBeforePinsAreDown"); } }
        }

        /// <summary>
        /// TCP port the listener binds to; read once when InitializeTcpIp builds the endpoint.
        /// </summary>
        public int Port
        {
            get { return Settings.Default.Port; }
            set { if (Settings.Default.Port != value) { Settings.Default.Port = value; Settings.Default.Save(); OnPropertyChanged("Port"); } }
        }

        /// <summary>
        /// True binds to all local IPv4 interfaces; false parses IPAddressAsString instead.
        /// </summary>
        public bool AnyIPAddress
        {
            get { return Settings.Default.AnyIPAddress; }
            set { if (Settings.Default.AnyIPAddress != value) { Settings.Default.AnyIPAddress = value; Settings.Default.Save(); OnPropertyChanged("AnyIPAddress"); } }
        }

        /// <summary>
        /// Used as the bind address only when AnyIPAddress is false; the constructor seeds it with
        /// the first suggested local IPv4 address when empty.
        /// </summary>
        public string IPAddressAsString
        {
            get { return Settings.Default.IPAddress; }
            set { if (Settings.Default.IPAddress != value) { Settings.Default.IPAddress = value; Settings.Default.Save(); OnPropertyChanged("IPAddressAsString"); } }
        }

        public bool SendIOStatusAsyncToWaferLoader
        {
            get { return Settings.Default.SendIOStatusAsyncToWaferLoader; }
            set { if (Settings.Default.SendIOStatusAsyncToWaferLoader != value) { Settings.Default.SendIOStatusAsyncToWaferLoader = value; Settings.Default.Save(); OnPropertyChanged("SendIOStatusAsyncToWaferLoader"); } }
        }

        /// <summary>
        /// When true, SendStatus reports a wafer as present if either the tester detects one or the
        /// loader handshake says one is in the system.
        /// </summary>
        public bool KeepTrackOfWafer
        {
            get { return Settings.Default.KeepTrackOfWafer; }
            set { if (Settings.Default.KeepTrackOfWafer != value) { Settings.Default.KeepTrackOfWafer = value; Settings.Default.Save(); OnPropertyChanged("KeepTrackOfWafer"); } }
        }

        /// <summary>
        /// Applied to each accepted socket and used as the size of the receive scratch buffer; a
        /// single read that fills it completely ends the session with an error.
        /// </summary>
        public int ReceiveBufferSize
        {
            get { return Settings.Default.ReceiveBufferSize; }
            set { if (Settings.Default.ReceiveBufferSize != value) { Settings.Default.ReceiveBufferSize = value; Settings.Default.Save(); OnPropertyChanged("ReceiveBufferSize"); } }
        }

        /// <summary>
        /// File name, relative to a fixed public documents folder, of the token export format
        /// loaded in InjectEvaluator; empty means results are sent in the built-in format.
        /// </summary>
        public string ExportFileFormatName
        {
            get { return Settings.Default.ExportFileFormatName; }
            set { if (Settings.Default.ExportFileFormatName != value) { Settings.Default.ExportFileFormatName = value; Settings.Default.Save(); OnPropertyChanged("ExportFileFormatName"); } }
        }

        /// <summary>
        /// Persisted and listed in the logged configuration by GetAppConfig.
        /// </summary>
        public string FormNameForLotIdWaferId
        {
            get { return Settings.Default.FormNameForLotIdWaferId; }
            set { if (Settings.Default.FormNameForLotIdWaferId != value) { Settings.Default.FormNameForLotIdWaferId = value; Settings.Default.Save(); OnPropertyChanged("FormNameForLotIdWaferId"); } }
        }

        public WaferTypeSupport WaferTypeSupport
        {
            get { return (WaferTypeSupport)Settings.Default.WaferTypeSupportValue; }
            internal set { if (Settings.Default.WaferTypeSupportValue != (int)value) { Settings.Default.WaferTypeSupportValue = (int)value; Settings.Default.Save(); OnPropertyChanged("WaferTypeSupport"); } }
        }

        private Socket _socket = null;
        /// <summary>
        /// The one live connection; Send skips writing while it is null, and
        /// ReportIOStatusWaferTable and InjectBondtester treat non-null as connected.
        /// </summary>
        public Socket Socket
        {
            get { return _socket; }
            set { if (_socket != value) { _socket = value; OnPropertyChanged("Socket"); } }
        }
        private bool _online = false;
        /// <summary>
        /// True while ListenLoop is serving a connection; the inner receive loop runs only while it
        /// stays true, so clearing it ends the session after the next received read.
        /// </summary>
        public bool Online
        {
            get { return _online; }
            set
            {
                if (_online != value)
                {

                    _online = value;
                    OnPropertyChanged("Online");
                    if (OnlineStateChanged != null)
                    {
                        OnlineStateChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        private bool _isRemoteLocked = false;
        public bool IsRemoteLocked
        {
            get { return _isRemoteLocked; }
            set
            {
                if (_isRemoteLocked != value)
                {
                    _isRemoteLocked = value;
                    OnPropertyChanged("IsRemoteLocked");
                    if (OnlineRemoteIsLocked != null)
                    {
                        OnlineRemoteIsLocked(this, EventArgs.Empty);
                    }
                }
            }
        }


        /// <summary>
        /// Fixed at false, so recipe starts from this loader need no host approval.
        /// </summary>
        public bool RecipeStartRequiresApprovalFromHost
        {
            get { return false; }
        }

        private bool _whenProcessFinishedMoveToUnloadAutomatically = true;
        public bool WhenProcessFinishedUnloadAutomatically
        {
            get { return _whenProcessFinishedMoveToUnloadAutomatically; }
            set
            {
                if (_whenProcessFinishedMoveToUnloadAutomatically != value)
                {
                    _whenProcessFinishedMoveToUnloadAutomatically = value;
                    OnPropertyChanged("WhenProcessFinishedUnloadAutomatically");
                }
            }
        }

        /// <summary>
        /// Constant true, so ReportOnlineState always goes through the move-to-load/unload step
        /// when going online remote.
        /// </summary>
        public bool MoveToUnloadAutomatically
        {
            get { return true; }
        }

        private string _lastMessageFromHost;
        /// <summary>
        /// Every change is written to the trace with the property name.
        /// </summary>
        public string LastMessageFromHost
        {
            get { return _lastMessageFromHost; }
            set
            {
                if (_lastMessageFromHost != value)
                {
                    _lastMessageFromHost = value;
                    OnPropertyChanged("LastMessageFromHost");
                    Trace.WriteLine(string.Format("{0} = {1}", WELRORA.UtilsManaged.Utils.MemberName(() => LastMessageFromHost), LastMessageFromHost));
                }
            }
        }

        private string _waferLoaderType;
        public string WaferLoaderType
        {
            get { return _waferLoaderType; }
            set
            {
                if (_waferLoaderType != value)
                {
                    _waferLoaderType = value;
                    OnPropertyChanged("WaferLoaderType");
                }
            }
        }

        private string _softwareVersionWaferLoader;
        public string SoftwareVersionWaferLoader
        {
            get { return _softwareVersionWaferLoader; }
            set
            {
                if (_softwareVersionWaferLoader != value)
                {
                    _softwareVersionWaferLoader = value;
                    OnPropertyChanged("SoftwareVersionWaferLoader");
                }
            }
        }

        private bool _waferLoaderAlarm;
        public bool WaferLoaderAlarm
        {
            get { return _waferLoaderAlarm; }
            set
            {
                if (_waferLoaderAlarm != value)
                {
                    _waferLoaderAlarm = value;
                    OnPropertyChanged("WaferLoaderAlarm");
                }
            }
        }


        private bool _waferInSystemAccordingToWaferLoaderModule;
        /// <summary>
        /// Set true when PutWaferFinish completes and false when GetWaferFinish completes;
        /// SendStatus uses it only when KeepTrackOfWafer is on.
        /// </summary>
        public bool WaferInSystemAccordingToWaferLoaderModule
        {
            get { return _waferInSystemAccordingToWaferLoaderModule; }
            set
            {
                if (_waferInSystemAccordingToWaferLoaderModule != value)
                {
                    _waferInSystemAccordingToWaferLoaderModule = value;
                    Trace.WriteLine(string.Format("{0} = {1}",
                        WELRORA.UtilsManaged.Utils.MemberName(() => WaferInSystemAccordingToWaferLoaderModule),
                        _waferInSystemAccordingToWaferLoaderModule));
                    OnPropertyChanged("WaferInSystemAccordingToWaferLoaderModule");
                }
            }
        }


        private bool _testerBusyAccordingToWaferLoaderModule;
        /// <summary>
        /// Makes GetTesterStatus report Action even when the machine itself is not busy; set around
        /// each motion handler by WrapAroundMachineBusy and during processing.
        /// </summary>
        public bool TesterBusyAccordingToWaferLoaderModule
        {
            get { return _testerBusyAccordingToWaferLoaderModule; }
            set
            {
                if (_testerBusyAccordingToWaferLoaderModule != value)
                {
                    _testerBusyAccordingToWaferLoaderModule = value;
                    // Any change to false, including the restore at the end of
                    // WrapAroundMachineBusy or the reset in ParseCommand's error path, also clears
                    // the report-idle flag, so the next status is no longer forced to Idle.
                    if (!_testerBusyAccordingToWaferLoaderModule)
                    {
                        reportIdleToRorzeToAllowTransport = false;
                    }
                    Trace.WriteLine(string.Format("{0} = {1}",
                                WELRORA.UtilsManaged.Utils.MemberName(() => TesterBusyAccordingToWaferLoaderModule),
                                _testerBusyAccordingToWaferLoaderModule));
                    OnPropertyChanged("TesterBusyAccordingToWaferLoaderModule");
                }
            }
        }


        private string _recipeName;
        public string RecipeName
        {
            get { return _recipeName; }
            set
            {
                if (_recipeName != value)
                {
                    _recipeName = value;
                    OnPropertyChanged("RecipeName");
                }
            }
        }

        /// <summary>
        /// Builds a fresh manual-mode control on every read.
        /// </summary>
        public UIElement UserControl
        {
            get { return new UserControlWaferLoaderManualMode(this, userRightsEvaluator); }
        }
        public string ExportTypeName
        {
            get { return "Rorze"; }
        }
        public string ExportDescription
        {
            get { return "Rorze"; }
        }
        /// <summary>
        /// Persisted flag checked by RunExport; false makes RunExport return false without sending
        /// anything.
        /// </summary>
        public bool EnableExport
        {
            get
            {
                return Settings.Default.SendMeasurementResultsToWaferLoader;
            }
            set
            {
                if (Settings.Default.SendMeasurementResultsToWaferLoader != value)
                {
                    Settings.Default.SendMeasurementResultsToWaferLoader = value;
                    Settings.Default.Save();
                    Trace.WriteLine(string.Format("{0} = {1}", WELRORA.UtilsManaged.Utils.MemberName(() => EnableExport), value));
                    OnPropertyChanged("EnableExport");
                }
            }
        }
        public bool ToClipBoard
        {
            // We're not interested in data, we need to know the end of the recipe run, that's it
            // See: CoreCondorSigma.OnExecuteSelectedRecipeCompleted -> wafer.Loader.ReportProcessingCompleted();
            get { return false; }
        }
        public bool AlwaysEnabled
        {
            get { return true; }
        }

        public ENExportModes ExportMode {get;set;}

        /// <summary>
        /// Runs once per process before the first use of the type, so settings are upgraded and
        /// logged before any instance reads them.
        /// </summary>
        static WaferLoader()
        {
            UpgradeUserSettings();
        }

        /// <summary>
        /// Seeds the bind address only when none is stored; a non-empty setting is left untouched.
        /// </summary>
        public WaferLoader()
        {
            if (string.IsNullOrEmpty(IPAddressAsString))
            {
                // Use "any" as default suggested address
                var possibleIPAddresses = WELRORA.UtilsManaged.Utils.GetPossibleIPAddresses(AddressFamily.InterNetwork);
                if (possibleIPAddresses != null)
                {
                    // Assigning through the property saves the settings, so the suggested address
                    // persists from the first run.
                    IPAddressAsString = possibleIPAddresses[0];
                }
            }
        }
        /// <summary>
        /// Must precede InjectEvaluator when an export format file is configured, because
        /// InjectEvaluator loads the file into this formatter.
        /// </summary>
        public void Init()
        {
            formatter = new SPCTokenFormatter();
        }

        /// <summary>
        /// Inject sigma evaluater
        /// </summary>
        public void InjectEvaluator(IEvaluator evaluator)
        {
            // The evaluator is static on the formatter type, so the first injected evaluator stays
            // in place for all formatters.
            if (SPCTokenFormatter.Evaluator == null)
            {
                SPCTokenFormatter.Evaluator = evaluator;
            }

            // An empty format name gives a null path, which keeps the built-in export.
            string sExportFileName = string.IsNullOrEmpty(this.ExportFileFormatName) ? null :
                System.IO.Path.Combine(@"C:\Users\Public\Documents\WELRORA\CondorSigma", this.ExportFileFormatName);

            if (sExportFileName == null)
            {
                Trace.WriteLine(string.Format("{0} =>Export Rorze: Export file name is not set. Default export will be used.", WELRORA.UtilsManaged.Utils.Timestamp));
            }
            else
            {
                if (File.Exists(sExportFileName))
                {
                    Trace.WriteLine(string.Format("{0} =>Export Rorze: Export file name is set. The file '{1}' does exist. Export format will be used."
                        , WELRORA.UtilsManaged.Utils.Timestamp, sExportFileName));
                    // Loading the file is the only place that switches RunExport to the formatter
                    // path; once set, useExportFormatter stays true for this instance.
                    formatter.LoadSPCTokenExport(sExportFileName, false, false);
                    useExportFormatter = true;
                }
                else
                {
                    Trace.WriteLine(string.Format("{0} =>Export Rorze: Export file name is set. The file '{1}' does not exist. Default export will be used."
                        , WELRORA.UtilsManaged.Utils.Timestamp, sExportFileName));
                }
            }
        }
        UIElement ISPCDataExport.GetUserControlExportSettings()
        {
            return new TextBlock { Text = "placeholder for '" + this.ExportTypeName + "'" };
        }

        /// <summary>
        /// Returns null until Init has created the formatter.
        /// </summary>
        public UIElement GetUserControlFormatSettings(IDictionary<string, object> dataSource)
        {
            if (formatter != null)
            {
                formatter.Data = dataSource;
                return formatter.GetUserControlSpcFormatterProperties(false);
            }
            return null;
        }

        /// <summary>
        /// False sends results in the built-in comma format; true hands them to the token
        /// formatter.
        /// </summary>
        private bool useExportFormatter = false;
        /// <summary>
        /// Hands all measurement dictionaries to the formatter at once and sends its single output
        /// as one '$Result' event. Returns true when the formatter and send complete; an exception
        /// from either propagates after the culture is restored.
        /// </summary>
        private bool ExportWithFormatter(IList<Dictionary<string, object>> dictionariesWithMeasurementData)
        {
            bool bIsExportOk = false;
            var backup = Thread.CurrentThread.CurrentCulture;
            // Invariant culture makes the formatter write numbers with '.' decimals regardless of
            // the machine's locale; the finally block puts back the caller's culture even when the
            // export throws.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                formatter.DataCollection = dictionariesWithMeasurementData;
                string sMessage;
                formatter.PerformExport(out sMessage);
                Trace.WriteLine(string.Format("{0} =>Export Rorze: message: '{1}'", WELRORA.UtilsManaged.Utils.Timestamp, sMessage));
                Send(MessagesToWaferLoader.Result, false, sMessage);
                bIsExportOk = true;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = backup;
            }
            return bIsExportOk;
        }
        /// <summary>
        /// Sends one '$Result' event per measurement dictionary and returns whether at least one
        /// was sent, so an empty list returns false.
        /// </summary>
        private bool ExportWithoutFormatter(IList<Dictionary<string, object>> dictionariesWithMeasurementData)
        {
            // Same content as supplied within the export format file of spc example:
            // Meas_SeqNr,Result_ForcePeakValue,"force",BP:GL350, 9.7 mil Capillary CD=38um,"Simple bond strength test using tweezers and LowPowerBallShear sensor"

            int iMeasurementSequenceNumber = 0;
            double dForceValueInNewton = 0.0;
            string sSensorName = String.Empty;
            string sMethodName = String.Empty;
            bool anyMessageSent = false;

            // The four values live outside the loop, so a key missing from one dictionary reuses
            // the value from the previous dictionary (or the initial 0 / empty string for the
            // first).
            foreach (var dictionary in dictionariesWithMeasurementData)
            {
                object val;
                if (dictionary.TryGetValue("Meas_SeqNr", out val))
                {
                    iMeasurementSequenceNumber = (int)val;
                }
                if(dictionary.TryGetValue("Result_ForcePeakValue", out val) && val != null)
                {
                    // The stored force is multiplied by the preset unit factor and the preset's
                    // unit name is sent next to it, so the loader receives the value in the user's
                    // display unit rather than newtons.
                    dForceValueInNewton = UnitForcePreset.Factor * (double)val;
                }
                if (dictionary.TryGetValue("Meas_SensorName", out val) && val != null)
                {
                    sSensorName = (string)val;
                }
                if (dictionary.TryGetValue("Meas_MethodName", out val) && val != null)
                {
                    sMethodName = (string)val;
                }
                // Example: sequence 3, a scaled force of 0.25 and recipe "R1" give
                // "3,0.25,<unit>,<sensor>,<method>,R1", sent as "$Result,0,3,0.25,...". Invariant
                // culture keeps the decimal point from clashing with the comma separators.
                string sMessage = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", 
                    iMeasurementSequenceNumber, dForceValueInNewton, UnitForcePreset.Unit, sSensorName, sMethodName, RecipeName);
                Trace.WriteLine(string.Format("{0} =>Export Rorze: Export message without export formatter: '{1}'", WELRORA.UtilsManaged.Utils.Timestamp, sMessage));
                Send(MessagesToWaferLoader.Result, false, sMessage);
                anyMessageSent = true;
            }

            return anyMessageSent;
        }

        /// <summary>
        /// Entry point for exported measurement data; the picture file arguments are not used here.
        /// </summary>
        public bool RunExport(IList<Dictionary<string, object>> dictionariesWithMeasurementData, 
                                    string samplepicturefilename = null, 
                                    IEnumerable<string> measpictfilenamelist = null)
        {
            if (EnableExport)
            {
                Trace.WriteLine(string.Format("{0} =>Export Rorze: Export is enabled. Use export formatter is set to'{1}'", WELRORA.UtilsManaged.Utils.Timestamp, useExportFormatter));
                if (useExportFormatter)
                {
                    return ExportWithFormatter(dictionariesWithMeasurementData);
                }
                return ExportWithoutFormatter(dictionariesWithMeasurementData);
            }
            return false;
        }
        /// <summary>
        /// Returns a new, unconfigured instance after preparing the shared tokens from the given
        /// data; the constructor may still seed the address setting.
        /// </summary>
        public ISPCDataExport GetSampleExport(IDictionary<string, object> datadictionary)
        {
            // This type of export does require a formatter
            var sampleRorzeExport = new WaferLoader();
            if (datadictionary != null)
            {
                SPCTokenFormatter.PrepareTokens(datadictionary);
            }
            return sampleRorzeExport;
        }

        /// <summary>
        /// Starts the listener only when it does not exist yet; InjectBondtester can start it too,
        /// whichever runs first.
        /// </summary>
        public void Initialize(CancellationToken cancellationToken)
        {
            Utils.LogFunctionCall(this);
            if (tcpListener == null)
            {
                InitializeTcpIp(cancellationToken);
            }
        }

        /// <summary>
        /// Builds the endpoint, starts the listener and launches ListenLoop on a long-running task.
        /// A SocketException from Start is only logged and the loop is still launched; accepting on
        /// an unstarted listener then throws InvalidOperationException, which ListenLoop reports
        /// before it stops.
        /// </summary>
        private void InitializeTcpIp(CancellationToken cancellationToken)
        {
            Utils.LogFunctionCall(this);
            if (tcpListener != null)
                return;


            try
            {
                IPEndPoint localEndPoint;

                if (AnyIPAddress)
                {
                    localEndPoint = new IPEndPoint(IPAddress.Any, Port);
                }
                else
                {
                    localEndPoint = new IPEndPoint(IPAddress.Parse(IPAddressAsString), Port);
                }

                tcpListener = new TcpListener(localEndPoint);

                try
                {
                    tcpListener.Start();
                }
                catch (SocketException ex)
                {
                    WELRORA.UtilsManaged.Utils.HandleExpectedException(ex);
                }

                // The token only prevents the task from starting; once ListenLoop runs, it stops
                // on the disposed flag, not on this token.
                Task.Factory.StartNew(ListenLoop, cancellationToken, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
            }
            catch (SocketException ex)
            {
                throw new WaferLoaderException("The network configuration for the waferloader may have changed. Please change the IP address to listen to (info screen, right mouse click on waferloader, select any suggested address from the combobox)"
                    , ApplicationErrors.NetworkConfigurationMayHaveChanged, ex) { ErrorSeverity = WELRORA.UtilsManaged.ErrorSeverity.HandleErrorWithSystemError };
            }
        }

        /// <summary>
        /// Keeps the evaluator for later manual-mode controls before building the overview control.
        /// </summary>
        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            this.userRightsEvaluator = userRightsEvaluator;
            IPeripheral peripheral = this;
            return new UserControlPeripheralOverview(ref peripheral, ref userRightsEvaluator);
        }

        /// <summary>
        /// Writes one empty WaferLoader element carrying only this type's full name.
        /// </summary>
        public void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("WaferLoader");
            writer.WriteAttributeString("type", GetType().FullName);
            writer.WriteEndElement();
        }

        public void SanityCheck()
        {
        }

        public void ReportBarcode(string barcode)
        {
        }

        public void ReportException(Exception ex)
        {
            try
            {
                lastException = ex;
                try
                {
                    // Raising the flag first makes GetTesterStatus return Alarm for this one
                    // status; clearing it right after means the next status reflects the normal
                    // state again.
                    WaferLoaderAlarm = true;

                    SendStatus(true);

                    WaferLoaderAlarm = false;
                }
                catch (NoWaferTableConfiguredException noWaferTableConfiguredException)
                {
                    WELRORA.UtilsManaged.Utils.HandleExpectedException(noWaferTableConfiguredException, true, true);
                }
            }
            catch (Exception exception)
            {
                WELRORA.UtilsManaged.Utils.HandleException(exception, true);
            }
        }

        public void ReportMaterialReceived()
        {
        }

        public void ReportMaterialRemoved()
        {
        }

        public void ReportMethodParameters(IMethodExport methodExport)
        {
        }

        /// <summary>
        /// Tells the loader whether the tester is online remote and prepares the hardware for the
        /// loader to take over. Online: pushers up, cleaner down, pins lowered, move to the
        /// load/unload position after confirmation, refuse if a wafer is still on the workholder,
        /// verify the load position, then report Idle. Offline: release pins, leave automatic
        /// operation and lower the pins. Failures while going online are reported as a two-letter
        /// error; failures while going offline go through the normal handler.
        /// </summary>
        public void ReportOnlineState(bool onlineRemote)
        {
            this.onlineRemote = onlineRemote;

            // Example: going online remote sends "$Auto,0,1", going offline "$Auto,0,0".
            SendEventAsync(string.Format("{0},{1},{2}", MessagesToWaferLoader.Auto, BoolToRorze(false), BoolToRorze(onlineRemote)));

            // Clearing the busy flag here also clears the report-idle flag, so status starts from
            // the machine's real busy state.
            TesterBusyAccordingToWaferLoaderModule = false;

            try
            {
                if (onlineRemote)
                {
                    // pushers up
                    if (_bondTester.WaferPusher != null)
                    {
                        try
                        {
                            _bondTester.WaferPusher.MovePushersUp();
                        }
                        catch (Exception e)
                        {
                            throw new WaferLoaderException("The pusher cannot be moved to a safe position", ApplicationErrors.PusherCannotBeMovedToSafePosition, e);
                        }
                    }
                    if (_bondTester.WaferTableCleaner != null)
                    {
                        try
                        {
                            _bondTester.WaferTableCleaner.MoveCleanerDown(false);
                        }
                        catch (Exception e)
                        {
                            throw new WaferLoaderException("The cleaner cannot be moved to a safe position", ApplicationErrors.CleanerCannotBeMovedToSafePosition, e);
                        }
                    }

                    if (_bondTester.WaferTable != null)
                    {
                        // Lowers the lift pins (eject false) with a check before any position or
                        // wafer checks.
                        _bondTester.WaferTable.EjectWaferPins(false, true);

                        // only the ones that expose this are clamped up
                        if (!_bondTester.WaferTable.BypassAnyWaferOnWorkholder)
                        {
                            _bondTester.WaferTable.CheckConditionsForGiveControlToWaferLoader(IgnoreWaferPresent);
                        }
                    }
                    else
                    {
                        // A missing wafer table is accumulated as an expected error and the
                        // procedure continues, so the remaining steps that need the table are
                        // skipped.
                        var waferLoaderRelatedException = new WaferLoaderRelatedException("No wafer table configured", SubstrateLoadingErrors.NoWaferTableConfigured);
                        waferLoaderRelatedException.Accumulate = true;
                        WELRORA.UtilsManaged.Utils.HandleExpectedException(waferLoaderRelatedException);
                    }

                    // Special positions are re-evaluated first so AtPosition reflects the current
                    // stage position before deciding whether to move.
                    if (MoveToUnloadAutomatically)
                    {
                        _bondTester.EvaluateSpecialPositions();
                        Trace.WriteLine(string.Format("{0}: {1}", WELRORA.UtilsManaged.Utils.MemberName(()=>_bondTester.SpecialPositionRobotLoadUnload), _bondTester.SpecialPositionRobotLoadUnload.AtPosition));
                        if (!_bondTester.SpecialPositionRobotLoadUnload.AtPosition)
                        {
                            if (MessageBoxResult.OK != WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow("About to move to the load/unload position. Is that OK? Is it safe?"
                                , MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.OK))
                            {
                                // Cancelling stops here without sending a status; the pusher,
                                // cleaner and pin steps above have already run.
                                return;
                            }

                            // The move runs on its own task and is waited for up to 50 seconds;
                            // errors inside the task are handled there, so Wait only returns false
                            // on timeout, and the task itself keeps running after the exception
                            // below is thrown.
                            if (!Task.Factory
                                .StartNew(() =>
                                {
                                    Utils.LogStartBackgroundTask(this, "Go to wafer unload position", "ReportOnlineState");
                                    try
                                    {
                                        _bondTester.GotoNamedSpecialPosition(_bondTester.SpecialPositionRobotLoadUnload.Name);
                                    }
                                    catch (Exception e)
                                    {
                                        WELRORA.UtilsManaged.Utils.HandleException(e);
                                    }
                                }
                                , CancellationToken.None
                                , TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach
                                , TaskScheduler.Default
                                ).Wait(TimeSpan.FromSeconds(50)))
                            {
                                throw new WaferLoaderException(string.Format(CultureInfo.InvariantCulture, "Moving to the wafer unload position takes longer as expected (max {0:F0} [s])", 50.0),
                                    ApplicationErrors.MoveToWaferLoadUnloadTakesTooLong);
                            }
                        }
                    }

                    if (_bondTester.WaferTable != null)
                    {

                        // The workholder check is skipped when the operator ignores wafer presence
                        // or the table bypasses wafer detection on the workholder.
                        if (!IgnoreWaferPresent && !_bondTester.WaferTable.BypassAnyWaferOnWorkholder && _bondTester.WaferTable.AnyWaferOnWorkholder)
                        {
                            throw new WaferLoaderException("Please remove the wafer from the workholder. Cannot go online remote to receive a wafer", ApplicationErrors.CannotGoOnlineRemoteSinceThereIsAWaferOnTheWorkholder)
                            {
                                ShowInMessageBox = true
                            };
                        }

                        // Verifies the load position and then calls HoldWaferToWorkholder with
                        // hold false and check true before Idle is reported.
                        _bondTester.WaferTable.PerformLoadpositionVerification();
                        // hold the wafer temporarily, releasing it again at the start of receiving the wafer
                        _bondTester.WaferTable.HoldWaferToWorkholder(hold: false, check: true);

                        // Report Idle to loader, because in Online Remote the MachineBusy flag will not come down during substrate loading
                        // It may happen that after ExchangeRemoteOnline messege reportidle is sent but itester has machinebusy since it doing transfer sequence from deviceunload position to waferload position
                        // In this case the wafer loader will bring another wafer. Sigma4 tester will try to pick that wafer with robot and produce a collision cause
                        // the wafer is still present on the chuck
                        reportIdleToRorzeToAllowTransport = true;
                        SendStatus(true);
                    }
                }
                else if (_bondTester.WaferTable != null)
                {
                    // Going offline leaves the wafer table for manual use: pin vacuum off and
                    // automatic mode off, both without checks, then the pins are lowered.
                    _bondTester.WaferTable.HoldWaferToPins(hold: false, check: false);
                    _bondTester.WaferTable.ConfigureForAutomaticOperation(false);
                    // ejected (will ypReleaseVac)
                    _bondTester.WaferTable.EjectWaferPins(false, check: false);
                }
            }
            catch (Exception ex)
            {
                // Errors while going online are reported but not rethrown, because the loader may
                // already be delivering the next wafer and can retry on the next online
                // transition.
                if (onlineRemote)
                {
                    // may occur because the next wafer is dropped already. That's fine. When The tester gets onlineRemote again. The next wafer may come then.
                    WELRORA.UtilsManaged.Utils.ReportError(new WaferLoaderRelatedExceptionWithTwoLetterAbbreviation("??", "Cannot give control to wafer loader", SubstrateLoadingErrors.CannotGiveControlToWaferLoader, ex));
                }
                else
                {
                    WELRORA.UtilsManaged.Utils.HandleException(ex);
                }
            }
        }

        public void ReportProcessingCompleted()
        {
        }

        public void ReportProcessingStopped()
        {
        }

        public void ReportProcessStarted()
        {
        }

        public void ReportRecipeDeleted(string recipeName)
        {
            Utils.LogFunctionCall(string.Format("{0}: '{1}'", WELRORA.UtilsManaged.Utils.MemberName(() => recipeName), recipeName));
        }

        public void ReportRecipeInserted(string recipeName)
        {
            Utils.LogFunctionCall(string.Format("{0}: '{1}'", WELRORA.UtilsManaged.Utils.MemberName(() => recipeName), recipeName));
        }

        public void ReportRecipeUpdated(string recipeName)
        {
            Utils.LogFunctionCall(string.Format("{0}: '{1}'", WELRORA.UtilsManaged.Utils.MemberName(() => recipeName), recipeName));
        }

        public void ReportSelectedRecipe(string recipeName)
        {
        }

        public void ReportStripIdFail()
        {
        }

        public void ReportStripUnloaded()
        {
        }

        public void RequestApprovalToStartRecipeFromHost(string recipeName)
        {
        }

        public void SetMaterialDesignType(string materialDesignType)
        {
        }

        /// <summary>
        /// Ensures a wafer type is known before unloading: NormalOnly support forces Normal,
        /// otherwise an Unknown type is asked from the operator in a dialog owned by parent, and a
        /// still Unknown type (dialog cancelled or nothing chosen) throws.
        /// </summary>
        public void SolveAnyIssues(Window parent)
        {
            if (WaferTypeSupport == WaferTypeSupport.NormalOnly)
            {
                waferType = WaferType.Normal;
            }
            else
            {
                if (waferType == WaferType.Unknown)
                {
                    var windowMessageBoxAskWaferType = new WindowMessageBoxAskWaferType();
                    windowMessageBoxAskWaferType.Owner = parent;

                    if (windowMessageBoxAskWaferType.ShowDialog().GetValueOrDefault(false))
                    {
                        waferType = windowMessageBoxAskWaferType.SelectedWaferType;
                    }

                    if (waferType == WaferType.Unknown)
                    {
                        throw new WaferTypeUnknownException("Wafer type not known", ApplicationErrors.WaferTypeNotKnown);
                    }
                }
            }
        }

        public void UnselectRecipe()
        {
        }

        public void ClearError()
        {
            Utils.LogFunctionCall(this);
        }

        public string GetLastMessageAndClear()
        {
            return LastMessageFromHost;
        }

        public void PerformBeforeUnloading()
        {
        }

        public UIElement GetUIElementManualControl(IUserRightsEvaluator userRightsEvaluator)
        {
            return new UserControlWaferLoaderManualMode(this, userRightsEvaluator);
        }

        /// <summary>
        /// Prepares the wafer table for the loader to collect the wafer and tells the loader what
        /// to do next. With recovery it sends UnloadWafer; without recovery, and unless the loader
        /// itself asked for the unload, it sends ProcessFinish with the recipe result. In every
        /// path that does not throw it finishes by reporting Idle so the loader may start its
        /// transport.
        /// </summary>
        public void GetReadyToUnload(bool recovery, bool explicitCommandToRecoverFromWaferLoader)
        {
            Utils.LogFunctionCall(string.Format("{0}: {1}, {2}: {3}"
                , WELRORA.UtilsManaged.Utils.MemberName(() => recovery), recovery
                , WELRORA.UtilsManaged.Utils.MemberName(() => explicitCommandToRecoverFromWaferLoader), explicitCommandToRecoverFromWaferLoader));

            // A framed-capable setup cannot unload without knowing the wafer type, because the
            // lift-pin handling depends on it.
            if (WaferTypeSupport != WaferTypeSupport.NormalOnly
                && waferType == WaferType.Unknown)
            {
                throw new WaferTypeUnknownException("Wafer type not known", ApplicationErrors.WaferTypeNotKnown);
            }
            Trace.WriteLine(string.Format("{0}: {1}", WELRORA.UtilsManaged.Utils.MemberName(() => waferType), waferType));

            SendStatus(true);

            IWaferTable waferTable = _bondTester.WaferTable;
            if (waferTable != null)
            {
                _bondTester.EvaluateSpecialPositions();
                // The stage must already be at the robot load/unload position; this method does
                // not move it.
                if (!_bondTester.SpecialPositionRobotLoadUnload.AtPosition)
                {
                    throw new WaferLoaderRelatedExceptionWithTwoLetterAbbreviation("SP", "The Sigma's stage is not at load/unload position for robot loader. Move stage and retry", SubstrateLoadingErrors.TesterNotInLoadPosition);
                }

                // MachineBusy is forced on only while the table prepares to release the wafer and
                // is then restored to its earlier value, even if preparation or the vacuum check
                // throws.
                bool mb = _bondTester.MachineBusy;
                _bondTester.MachineBusy = true;
                try
                {
                    waferTable.PrepareToReleaseWafer(WaferTypeHelper.WaferType2LiftWafer(waferType));

                    // When the vacuum check on the lifting pins is neither skipped nor bypassed, a
                    // set GPSafetySwitch3 is taken as missing pin vacuum and unloading stops with
                    // "NV".
                    if (!waferTable.SkipVacuumDetectionLiftingPins && _bondTester.GPSafetySwitch3 && !waferTable.ByPassVacuum1Detection)
                    {
                        throw new WaferLoaderRelatedExceptionWithTwoLetterAbbreviation("NV", "No vacuum on wafer lifting pins. Unloading might damage the wafer", SubstrateLoadingErrors.NoVacuumOnWaferLiftingPins);
                    }
                }
                finally
                {
                    _bondTester.MachineBusy = mb;
                }

                // Pin vacuum is then released with a check, and the remote lock is raised until
                // GetWaferFinish clears it.
                waferTable.HoldWaferToPins(hold: false, check: true);
                IsRemoteLocked = true;
            }

            // Framed-capable setups append the wafer type to UnloadWafer so the loader knows which
            // handling to use.
            if (recovery)
            {
                if (WaferTypeSupport == WaferTypeSupport.NormalOnly)
                {
                    Send(MessagesToWaferLoader.UnloadWafer);
                }
                else
                {
                    Send(MessagesToWaferLoader.UnloadWafer, false, WaferTypeHelper.WaferType2a(waferType));
                }
            }
            else if (!explicitCommandToRecoverFromWaferLoader)
            {
                // If reading the recipe result throws, ProcessFinish is still sent, but with the
                // error flag and the exception message.
                string recipeExecutionResult;
                try
                {
                    recipeExecutionResult = _bondTester.GetRecipeExecutionResult;
                    Send(MessagesToWaferLoader.ProcessFinish, false, recipeExecutionResult);
                }
                catch (Exception ex)
                {
                    Send(MessagesToWaferLoader.ProcessFinish, true, ex.Message);
                }
            }

            // finally make sure the Wafer loader knows the tester is now idle so that it may decide to initiate a transport move
            reportIdleToRorzeToAllowTransport = true;
            // Setting the report-idle flag before this status makes GetTesterStatus return Idle
            // even though the busy flags may still be set.
            SendStatus(true);

            WELRORA.UtilsManaged.Utils.ReportProgress("Waiting for loader to collect wafer");
        }

        public void InjectMapVariableNamesToFieldNamesService(object mapVariableNamesToFieldNamesObject)
        {
            IMapVariableNameToFieldNameServiceUI mapVariableNameToFieldNameService = mapVariableNamesToFieldNamesObject as IMapVariableNameToFieldNameServiceUI;

            if (mapVariableNameToFieldNameService != null)
            {
                _mapVariableNameToFieldNameService = mapVariableNameToFieldNameService;
            }
        }

        /// <summary>
        /// Stores the tester and starts the listener if needed; if a connection already exists, it
        /// immediately re-sends the online-remote state so the loader catches up.
        /// </summary>
        public void InjectBondtester(object bondTester)
        {
            Utils.LogFunctionCall(this);
            _bondTester = bondTester as WELRORA.CoreCondorSigma.CoreCondorSigma;
            if (tcpListener == null)
            {
                InitializeTcpIp(CancellationToken.None);
            }
            else
            {
                // Only done with a live socket, since ReportOnlineState also drives hardware.
                if (Socket != null)
                {
                    // At least indicate current remote online status
                    ReportOnlineState(_bondTester != null && _bondTester.OnlineRemote);
                }
            }
        }

        /// <summary>
        /// Clearing the busy flag also clears the report-idle flag, so this status reflects the
        /// machine's own busy state.
        /// </summary>
        public void WaferloaderMayMoveInWithAnotherWafer()
        {
            TesterBusyAccordingToWaferLoaderModule = false;
            SendStatus(true);
            Trace.WriteLine("The loader may start bringing another wafer");
        }

        /// <summary>
        /// Set after the first connection ends; nothing shown reads it.
        /// </summary>
        private bool listenLoopStartedAtLeastOnce = false;
        private readonly string hostName = "wafer loader";

        /// <summary>
        /// This loop does the following:
        /// 1. Waits for a connection
        /// 2. Starts reception of commands from the 'Wafer loader'
        /// 3. Upon reception the function Parse sees what needs to be done
        /// 4. Step 2 is repeated as long as the connection is openend (socket)
        /// When connection drops the socket is dropped. The wait repeats again at step 2.
        /// </summary>
        private async void ListenLoop()
        {
            // Accepts one loader connection after another until the instance is disposed, and for
            // each connection queries the loader's machine type and software version, sends the
            // online state and then parses received messages. Errors inside a session end that
            // session and the loop accepts again; a stopped listener or a missing network adapter
            // ends the loop.
            Utils.LogStartBackgroundTask((string)null);

            // Back-off in seconds for unexpected errors outside a session; it grows by one each
            // time and is not reset, so after sleeps of 1 to 60 seconds (60 errors, 1830 s in
            // total) the loop gives up.
            int sleepTime = 1;

            while (!_disposed)
            {
                try
                {
                    Trace.WriteLine(string.Format("Waiting for '{0}' @{1}:{2} ({3}: {4})", hostName, IPAddressAsString, Port, "AnyIPAddress", AnyIPAddress));
                    // blocks thread until connection is made
                    var socket = await tcpListener.AcceptSocketAsync().ConfigureAwait(false);
                    
                    // Assigning through the property publishes the socket to the UI and to every
                    // Send call.
                    Socket = socket;
                    Socket.ReceiveBufferSize = Settings.Default.ReceiveBufferSize;

                    Trace.WriteLine(string.Format("{0} = {1} [bytes]", WELRORA.UtilsManaged.Utils.MemberName(() => Socket.ReceiveBufferSize), Socket.ReceiveBufferSize));
                    Trace.WriteLine(string.Format("{0}    = {1} [bytes]", WELRORA.UtilsManaged.Utils.MemberName(() => Socket.SendBufferSize), Socket.SendBufferSize));

                    WELRORA.UtilsManaged.Utils.ReportProgress(string.Format("{0} connected @ '{1}'", hostName, Socket.RemoteEndPoint));

                    // Online must be true before the inner loop starts, because the loop condition
                    // reads it.
                    Online = true;

                    TesterBusyAccordingToWaferLoaderModule = false;

                    try
                    {
                        // Both queries are answered with '#' replies that ParseReply stores in
                        // WaferLoaderType and SoftwareVersionWaferLoader.
                        Send(CommandFromSigmaToWaferLoader.MachineType);
                        Send(CommandFromSigmaToWaferLoader.SoftwareVersion);

                        ReportOnlineState(_bondTester != null && _bondTester.OnlineRemote);

                        // Bytes received after the last terminator are kept here until a later
                        // read completes the message.
                        var pending = new List<byte>();
                        while (Online && !_disposed)
                        {
                            // A fresh buffer per read, sized from the socket's current receive
                            // buffer size.
                            byte[] scratch = new byte[Socket.ReceiveBufferSize];

                            // blocking call waiting for a message from loader
                            int ReceivedBytes = Socket.Receive(scratch);

                            // A read that fills the whole buffer is treated as possibly truncated
                            // and ends the session rather than risking a split message.
                            if (ReceivedBytes == Socket.ReceiveBufferSize)
                            {
                                throw new WaferLoaderException(String.Format("Receiving {0} [bytes]. This is the max bufer size. The message has probably not been received completely", ReceivedBytes), ApplicationErrors.SocketReceiveBufferTooSmall);
                            }

                            // Zero bytes from a blocking Receive means the peer closed the
                            // connection.
                            if (ReceivedBytes == 0)
                            {
                                throw new WaferLoaderException("The 'wafer loader' has been disconnected (it may be shutdown)", ApplicationErrors.RemoteHostHasShutDownSocket);
                            }

                            // A message cut across two reads waits for its terminator; only
                            // complete messages are parsed.
                            pending.AddRange(scratch.Take(ReceivedBytes));
                            // Example: pending holds "@Status,0\r@Hel"; the last terminator is at
                            // index 9, so the first 10 bytes are parsed and "@Hel" stays pending.
                            int lastTerminator = pending.LastIndexOf((byte)Terminator);
                            if (lastTerminator < 0)
                            {
                                continue;
                            }
                            // Everything up to and including the last terminator is parsed in one
                            // batch; any incomplete tail stays in pending for the next read.
                            byte[] byteArrayOfSocketContents = pending.GetRange(0, lastTerminator + 1).ToArray();
                            pending.RemoveRange(0, lastTerminator + 1);

                            try
                            {
                                // parse the message(s), it may contain multiple <CR> terminated command messages.
                                Parse(byteArrayOfSocketContents);
                            }
                            catch (RorzeCommunicationException rorzeCommsException)
                            {
                                Trace.WriteLine("Binary content causing parsing error with Rorze:");
                                Trace.WriteLine(WELRORA.UtilsManaged.Utils.byteArray2aWithAscii(byteArrayOfSocketContents, byteArrayOfSocketContents.Length));
                                WELRORA.UtilsManaged.Utils.HandleException(rorzeCommsException);
                            }
                            catch (Exception ex)
                            {
                                WELRORA.UtilsManaged.Utils.HandleException(ex);
                            }
                        }
                    }
                    catch (SocketException ex)
                    {
                        WELRORA.UtilsManaged.Utils.HandleExpectedException(ex);
                    }
                    catch (ObjectDisposedException ex)
                    {
                        WELRORA.UtilsManaged.Utils.HandleExpectedException(ex);
                    }
                    catch (Exception ex)
                    {
                        WELRORA.UtilsManaged.Utils.HandleException(ex);
                    }
                    finally
                    {
                        // Ends the session state on every exit path so the outer loop waits for a
                        // new connection.
                        Online = false;
                        if (!listenLoopStartedAtLeastOnce)
                        {
                            listenLoopStartedAtLeastOnce = true;
                        }
                    }
                }
                catch (ObjectDisposedException odex)
                {
                    // Stopping the listener in Dispose makes the pending accept throw here, which
                    // ends the loop for good.
                    Trace.WriteLine(this.GetType().Name + "." + WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction(nameof(ListenLoop)) + ": " + odex.Message);
                    WELRORA.UtilsManaged.Utils.HandleExpectedException(odex);
                    break;
                }
                catch (InvalidOperationException ex)
                {
                    // occurs when tcp listener wants to use an IP that no longer is on the system (by other adapter?)
                    WELRORA.UtilsManaged.Utils.ReportError(new WaferLoaderException("Possibly no network adapter matches the IP address configured for the Rorze", ApplicationErrors.ConfigureNetworkAdapter, ex));
                    // Ends the loop for good; also reached when the listener never started because
                    // InitializeTcpIp only logged the start failure.
                    break;
                }
                catch (Exception ex)
                {
                    // Any other error outside a session waits for the growing back-off before
                    // accepting again.
                    WELRORA.UtilsManaged.Utils.HandleException(ex);
                    Thread.Sleep(TimeSpan.FromSeconds(sleepTime++));
                    if (sleepTime > 60)
                    {
                        Trace.WriteLine("Too many errors, give up");
                        break;
                    }
                }
            }
        }

        private void Parse(byte[] bytes)
        {
            string[] messages = Encoding.GetString(bytes).TrimEnd(Terminator).Split(Terminator);

            foreach (var message in messages)
            {
                ParseEnumeratableMessage(message);
            }
        }

        /// <summary>
        /// Dispatches one message by its first character: '@' to ParseCommand, '#' to ParseReply,
        /// anything else is rejected. Any failure here, such as an unknown command name or an empty
        /// message, is logged and answered with an unknown-command reply.
        /// </summary>
        private void ParseEnumeratableMessage(string message)
        {
            LogReceive(message);

            try
            {
                // Field 0 holds the marker and the name; parameters start at index 2, index 1 is
                // not read by the handlers shown.
                string[] receivedStrings = message.Split(',');
                char character = receivedStrings[0][0];
                string cmt = receivedStrings[0];
                // TrimStart removes every leading copy of the marker, so "@@Status" parses the
                // same as "@Status".
                cmt = cmt.TrimStart(character);

                if (character == StartOfCommand)
                {
                    // Enum.Parse is case sensitive and throws for names outside
                    // CommandFromWaferLoader, which leads to the unknown-command reply below.
                    CommandFromWaferLoader c = (CommandFromWaferLoader)Enum.Parse(typeof(CommandFromWaferLoader), cmt);
                    ParseCommand(c, receivedStrings);
                }
                else if (character == StartOfEventSync)
                {
                    CommandFromSigmaToWaferLoader r = (CommandFromSigmaToWaferLoader)Enum.Parse(typeof(CommandFromSigmaToWaferLoader), cmt);
                    ParseReply(r, receivedStrings);
                }
                else
                {
                    throw new RorzeCommunicationException(string.Format("'{0}' is not recognized as a normal message", message), ApplicationErrors.MessageFromWaferLoaderNotAcceptable);
                }
            }
            catch (Exception e)
            {
                WELRORA.UtilsManaged.Utils.HandleException(e);

                // The reply echoes the whole message, marker included: "@Foo,0" is answered with
                // "#@Foo,0,1,Unknown command".
                SendErrorUnknownCommand(message);
            }
        }

        /// <summary>
        /// Wafer loader reports on msg assync request from tester
        /// </summary>
        /// <param name="commandFromSigmaToWaferLoader"></param>
        private void ParseReply(CommandFromSigmaToWaferLoader commandFromSigmaToWaferLoader, string[] receivedStrings)
        {
            try
            {
                switch (commandFromSigmaToWaferLoader)
                {
                    case CommandFromSigmaToWaferLoader.MachineType:
                        // The loader's reply carries its value in field 2, e.g.
                        // "#MachineType,0,<type>" stores "<type>".
                        WaferLoaderType = receivedStrings[2];
                        Trace.WriteLine(string.Format("{0}: {1}", WELRORA.UtilsManaged.Utils.MemberName(() => WaferLoaderType), WaferLoaderType));
                        break;

                    case CommandFromSigmaToWaferLoader.SoftwareVersion:
                        SoftwareVersionWaferLoader = receivedStrings[2];
                        Trace.WriteLine(string.Format("{0}: {1}", WELRORA.UtilsManaged.Utils.MemberName(() => SoftwareVersionWaferLoader), SoftwareVersionWaferLoader));
                        break;

                    default:
                        throw new WaferLoaderException(string.Format("'{0}' is not implemented", commandFromSigmaToWaferLoader), ApplicationErrors.MessageFromWaferLoaderNotAcceptable); 
                }
            }
            catch (Exception e)
            {
                WELRORA.UtilsManaged.Utils.HandleException(e);
            }
        }

        /// <summary>
        /// Wafer loader wants something
        /// </summary>
        /// <param name="commandFromWaferLoader"></param>
        /// <param name="receivedStrings"></param>
        private void ParseCommand(CommandFromWaferLoader commandFromWaferLoader, string[] receivedStrings)
        {
            try
            {
                // Runs one loader command and answers it with a '#' reply named after the command
                // and an error flag. Motion commands run inside WrapAroundMachineBusy so status
                // reports Action while they execute. Any exception is logged, answered with
                // "#<command>,1,<message>" and clears the busy flag.
                switch (commandFromWaferLoader)
                {
                    case CommandFromWaferLoader.Alarm:

                        // Reports the pending exception once: application exceptions as "Code
                        // <category>.<number>: <message>", others as "Code 0.0: <message>", and
                        // with nothing pending "Code 0.0: <No alarm>".
                        if (lastException != null)
                        {
                            var applicationException = lastException as WELRORA.UtilsManaged.WELRORAApplicationException;

                            if (applicationException != null)
                            {
                                Send(commandFromWaferLoader, string.Format("Code {0}.{1}: {2}", (int)applicationException.ErrorCategory, applicationException.ErrorNumber, applicationException.Message));
                            }
                            else
                            {
                                Send(commandFromWaferLoader, string.Format("Code 0.0: {0}", lastException.Message));
                            }
                            lastException = null;
                        }
                        else
                        {
                            Send(commandFromWaferLoader, string.Format("Code 0.0: {0}", noAlarmMessage));
                        }

                        // Once the alarm has been read, the Alarm status is cleared and a fresh
                        // asynchronous status follows.
                        WaferLoaderAlarm = false;

                        // Provide the latest status
                        SendStatus();
                        break;

                    case CommandFromWaferLoader.Hello:

                        // brings it up to tester supplied:
                        // ::WaferLoaderType = Rorze
                        // ::SoftwareVersionWaferLoader = RR75XM_6.xxx

                        try
                        {
                            // The status goes out before the acknowledgement; a missing wafer
                            // table is logged as expected so the handshake still completes.
                            SendStatus();
                        }
                        catch (NoWaferTableConfiguredException notExpected)
                        {
                            WELRORA.UtilsManaged.Utils.HandleExpectedException(notExpected, true);
                        }



                        // With no error the text is dropped, so the acknowledgement is just
                        // "#Hello,0".
                        Send(commandFromWaferLoader, false, "");
                        break;

                    case CommandFromWaferLoader.Stop:
                    case CommandFromWaferLoader.Abort:
                        // Stop and Abort both stop the selected recipe, waiting synchronously for
                        // the stop to complete. Errors are handled inside the action, so the
                        // loader gets neither the acknowledgement nor an error reply when stopping
                        // fails.
                        WrapAroundMachineBusy(() =>
                        {
                            try
                            {
                                _bondTester.StopSelectedRecipe(this, "Stopping the selected recipe").GetAwaiter().GetResult();
                                SendStatus();
                                Send(commandFromWaferLoader, false, "");
                            }
                            catch (Exception ex)
                            {
                                WELRORA.UtilsManaged.Utils.HandleExpectedException(ex, true);
                            }
                        });
                        break;

                    case CommandFromWaferLoader.Pause:

                        // Unlike Stop, errors from pausing or resuming escape to this method's
                        // catch and are answered with an error reply.
                        WrapAroundMachineBusy(() =>
                        {
                            _bondTester.PauseSelectedRecipe(this);
                            SendStatus();
                            Send(commandFromWaferLoader, false, "");
                        });

                        break;

                    case CommandFromWaferLoader.Resume:

                        WrapAroundMachineBusy(() =>
                        {
                            _bondTester.ResumeSelectedRecipe(this);
                            SendStatus();
                            Send(commandFromWaferLoader, false, "");
                        });
                        break;

                    case CommandFromWaferLoader.MachineType:
                        // Answers with the entry assembly's name, e.g. "#MachineType,0,<name>".
                        Send(commandFromWaferLoader, WELRORA.UtilsManaged.Utils.GetEntryAssemblyName());
                        break;

                    case CommandFromWaferLoader.SoftwareVersion:
                        Send(commandFromWaferLoader, WELRORA.UtilsManaged.Utils.GetEntryAssemblyVersion());
                        break;

                    // A requested status is a synchronous '#' reply, always sent and never skipped
                    // as a duplicate.
                    case CommandFromWaferLoader.Status:
                        // Wafer loader requests our status and we deliver back:
                        SendStatus(false);
                        break;

                    case CommandFromWaferLoader.RecipeList:
                        // Recipe list and recipe transfer commands run without
                        // WrapAroundMachineBusy, so they do not change the reported status.
                        HandleRecipeList(commandFromWaferLoader);
                        break;

                    case CommandFromWaferLoader.StoreRecipe:
                        {
                            // Fields 2 and 3 are the file name and recipe name; a shorter message
                            // fails with an index error and an error reply.
                            string fileName = receivedStrings[2];
                            string recipeName = receivedStrings[3];
                            HandleStoreRecipe(commandFromWaferLoader, fileName, recipeName);
                            break;
                        }

                    case CommandFromWaferLoader.PrepareToReceiveWafer:
                        // A wafer-type field switches the persisted support to NormalAndFramed;
                        // its absence switches it back to NormalOnly with a Normal wafer, so the
                        // last handshake decides what GetReadyToUnload requires.
                        if (receivedStrings.Length > 2)
                        {
                            waferType = WaferTypeHelper.a2WaferType(receivedStrings[2]);
                            WaferTypeSupport = WaferTypeSupport.NormalAndFramed;
                        }
                        else
                        {
                            waferType = WaferType.Normal;
                            WaferTypeSupport = WaferTypeSupport.NormalOnly;
                        }

                        IWaferTable waferTable4PrepareToReceiveWafer = _bondTester.WaferTable;

                        if (waferTable4PrepareToReceiveWafer != null)
                        {
                            // Table cleaning happens before the busy wrapper, so the status during
                            // cleaning comes from the machine itself.
                            if (waferTable4PrepareToReceiveWafer.CleanWaferTableBeforeLoad)
                            {
                                // Upon request CoreCondorSigma.WaferTableCleaner will clean the wafer table using settings from:
                                // WELRORA.CoreCondorSigma.Properties.Settings.Default.WaferLoad_WaferTableCleaningEnabled etc
                                _bondTester.CleanWaferOrWaferTable();
                            }
                        }

                        WrapAroundMachineBusy(() => HandlePrepareToReceiveWafer(commandFromWaferLoader, waferType));
                        break;

                    case CommandFromWaferLoader.PutWaferFinish:
                        {
                            // gets called 'Wafer Loader relesase wafer to workholder
                            // implemented in Sigma/Condor as "WaferLoaderIn" stateId
                            int waferSize = 0;
                            // The wafer size is optional; 0 is passed to the pusher when the
                            // loader omits it.
                            if (receivedStrings.Length > 2)
                            {
                                waferSize = int.Parse(receivedStrings[2]);
                            }
                            WrapAroundMachineBusy(() => HandlePutWaferFinish(commandFromWaferLoader, waferSize));
                            break;
                        }

                    case CommandFromWaferLoader.ProcessWafer:
                        {
                            string fmt = "{0,-11}: '{1}'";
                            // "M" or "m" in field 2 selects manual processing; anything else
                            // expects a recipe name in field 3.
                            bool processWaferManually = receivedStrings[2].ToUpper() == "M";
                            Trace.WriteLine(string.Format(fmt, WELRORA.UtilsManaged.Utils.MemberName(() => processWaferManually), processWaferManually));
                            RecipeName = null;
                            if (!processWaferManually)
                            {
                                RecipeName = receivedStrings[3];
                                Trace.WriteLine(string.Format(fmt, WELRORA.UtilsManaged.Utils.MemberName(() => RecipeName), RecipeName));
                                // The mapping is reset first so values from the previous wafer
                                // cannot satisfy this wafer's required variables.
                                _mapVariableNameToFieldNameService.ResetMapping();
                                IEnumerable<string> variableNames = _mapVariableNameToFieldNameService.GetVariableNames();
                                Dictionary<string, string> metaData = new Dictionary<string, string>();

                                // when testing offline the Rorze may pass an empty string which causes an index out of bounds exception
                                if (receivedStrings.Length > 4)
                                {
                                    if (variableNames != null)
                                    {
                                        // Values from field 4 on are paired with the variable
                                        // names in order. Example: names [LotId, WaferId] and
                                        // "@ProcessWafer,0,A,R1,L7,W3" give LotId=L7 and
                                        // WaferId=W3; surplus values are dropped and missing ones
                                        // leave their names unset.
                                        int receivedStringsIndex = 4;
                                        foreach (var variableName in variableNames)
                                        {
                                            if (receivedStringsIndex < receivedStrings.Length)
                                            {
                                                metaData.Add(variableName, receivedStrings[receivedStringsIndex]);
                                            }
                                            receivedStringsIndex++;
                                        }
                                    }
                                }

                                _mapVariableNameToFieldNameService.SetValuesForVariables(metaData);

                                // Processing starts only when the mapping service reports every
                                // required variable set; otherwise the exception becomes an error
                                // reply to the loader.
                                if (_mapVariableNameToFieldNameService.AreAllRequiredVariablesSet())
                                {
                                    HandleProcessWafer(commandFromWaferLoader, processWaferManually, RecipeName, _mapVariableNameToFieldNameService.GetValuesForFieldNames());
                                }
                                else
                                {
                                    throw new Exception(string.Format("Some of the required variables are not set. Wafer loader delivered {0} parameters. Mapping service is setup for {1} variables."
                                        , receivedStrings.Length-3, metaData.Count));
                                }
                            }
                            else
                            {
                                // Manual processing sends the same handshake but starts no recipe.
                                HandleProcessWafer(commandFromWaferLoader, processWaferManually);
                            }

                            break;
                        }

                    // Like the other pin and vacuum commands below, these run inside
                    // WrapAroundMachineBusy so the loader sees Action while the table moves.
                    case CommandFromWaferLoader.GetWaferFinish:
                        // Wafer Loader reports it has picked up the wafer
                        WrapAroundMachineBusy(() => HandleGetWaferFinish(commandFromWaferLoader));
                        break;

                    case CommandFromWaferLoader.UnloadWafer:
                        // Move to position that robot loader can unload the wafer
                        WrapAroundMachineBusy(() => HandleUnloadWafer(commandFromWaferLoader));
                        break;

                    case CommandFromWaferLoader.HoldWaferToLiftingPins:
                        {
                            // Flags arrive as integers; only 1 means true, and a non-numeric value
                            // throws FormatException, which is answered as an error.
                            bool hold = int.Parse(receivedStrings[2]) == 1;
                            bool check = int.Parse(receivedStrings[3]) == 1;
                            WrapAroundMachineBusy(() => HandleHoldWaferToLiftingPins(commandFromWaferLoader, hold, check));

                            break;
                        }

                    case CommandFromWaferLoader.HoldWaferToWorkholder:
                        {
                            bool hold = int.Parse(receivedStrings[2]) == 1;
                            bool check = int.Parse(receivedStrings[3]) == 1;
                            WrapAroundMachineBusy(() => HandleHoldWaferToWorkholder(commandFromWaferLoader, hold, check));
                            break;
                        }

                    case CommandFromWaferLoader.EjectWaferLiftingPins:
                        {
                            bool eject = int.Parse(receivedStrings[2]) == 1;
                            bool check = int.Parse(receivedStrings[3]) == 1;
                            WrapAroundMachineBusy(() => HandleEjectWaferLiftingPins(commandFromWaferLoader, eject, check));
                            break;
                        }

                    case CommandFromWaferLoader.SendIOStatus:
                        HandleSendIOStatus(commandFromWaferLoader);
                        break;

                    case CommandFromWaferLoader.DeleteRecipeByName:
                        {
                            string recipeName = receivedStrings[2];
                            HandleDeleteRecipeByName(commandFromWaferLoader, recipeName);
                            break;
                        }

                    case CommandFromWaferLoader.DeleteAllRecipes:
                        HandleDeleteAllRecipes(commandFromWaferLoader);
                        break;

                    case CommandFromWaferLoader.SendRecipeFromEqToEfem:
                        {
                            string recipeName = receivedStrings[2];
                            HandleSendRecipeFromEqToEfem(commandFromWaferLoader, recipeName);
                            break;
                        }

                    case CommandFromWaferLoader.SendRecipeFromEfemToEq:
                        {
                            string recipeName = receivedStrings[2];
                            // The recipe body travels as Base64 in field 3 so its bytes cannot
                            // collide with commas or the terminator.
                            byte[] bytes = Convert.FromBase64String(receivedStrings[3]);
                            HandleSendRecipeFromEfemToEq(commandFromWaferLoader, recipeName, bytes);
                            break;
                        }

                    case CommandFromWaferLoader.EnableMoveToUnloadAutomatically:
                        // Only the flag is updated; "1" enables it, any other integer disables it.
                        WhenProcessFinishedUnloadAutomatically = int.Parse(receivedStrings[2]) == 1;
                        break;

                    case CommandFromWaferLoader.GetParameters:
                        {
                            // At least a recipe name (field 2) and one parameter name (field 3)
                            // are needed before HandleGetParameters is called.
                            if (receivedStrings.Length < 4)
                            {
                                throw new WaferLoaderException("Pass recipe name and at least one parameter name", ApplicationErrors.PassRecipeNameAndAtLeastOneParameterName);
                            }

                            string recipeName = receivedStrings[2];
                            var parameterNames = new List<string>();
                            for (int parameterIndex = 3; parameterIndex < receivedStrings.Length; parameterIndex++)
                            {
                                parameterNames.Add(receivedStrings[parameterIndex]);
                            }
                            HandleGetParameters(commandFromWaferLoader, recipeName, parameterNames);
                            break;
                        }

                    case CommandFromWaferLoader.RecipeBody:
                         if (receivedStrings.Length < 3)
                         {
                             throw new WaferLoaderException("Pass recipe name ", ApplicationErrors.PassRecipeNameAndAtLeastOneParameterName);
                         }
                         HandleGetRecipeBodyParameters(commandFromWaferLoader, receivedStrings[2]);
                         break;

                    case CommandFromWaferLoader.ECID:
                         if (receivedStrings.Length < 2)
                         {
                             throw new WaferLoaderException("Pass ECID", ApplicationErrors.PassRecipeNameAndAtLeastOneParameterName);
                         }
                         HandleECID(commandFromWaferLoader, receivedStrings);
                         break;

                    case CommandFromWaferLoader.GetNumberOfMethods:
                        {
                            string recipeName = receivedStrings[2];
                            HandleGetNumberOfMethods(commandFromWaferLoader, recipeName);
                            break;
                        }

                    case CommandFromWaferLoader.GetParametersMethodNr:
                        {
                            // Method numbers are 1-based and refer to the recipe cached by the
                            // last GetNumberOfMethods.
                            int methodNr = int.Parse(receivedStrings[2].Trim());
                            var parameterNames = new List<string>();
                            for (int parameterIndex = 3; parameterIndex < receivedStrings.Length; parameterIndex++)
                            {
                                parameterNames.Add(receivedStrings[parameterIndex]);
                            }
                            HandleGetParametersMethodNr(commandFromWaferLoader, methodNr, parameterNames);
                            break;
                        }

                    case CommandFromWaferLoader.ModeLock:
                        {
                            // "1" raises the remote lock, any other integer releases it.
                            bool @lock = int.Parse(receivedStrings[2]) == 1;
                            HandleModeLock(commandFromWaferLoader, @lock);
                            break;
                        }

                    default:
                        throw new WaferLoaderException(string.Format("'{0}' is not implemented", commandFromWaferLoader), ApplicationErrors.MessageFromWaferLoaderNotAcceptable);
                }
            }
            catch (Exception e)
            {
                // Handlers may already have sent a status or acknowledgement before failing; the
                // loader still receives this error reply afterwards.
                WELRORA.UtilsManaged.Utils.HandleException(e);
                Send(commandFromWaferLoader, true, e.Message);
                TesterBusyAccordingToWaferLoaderModule = false;
            }
        }

        /// <summary>
        /// Reply with an optional error text: the text is appended only when error is true.
        /// Example: (Stop, false, "x") sends "#Stop,0", (Stop, true, "x") sends "#Stop,1,x".
        /// </summary>
        private void Send(CommandFromWaferLoader commandFromWaferLoader, bool error = false, string msg = "")
        {
            string message = string.Format("{0},{1}", commandFromWaferLoader, BoolToRorze(error));

            if (error)
            {
                message += ",";
                message += msg;
            }

            SendEventSync(message);
        }
        /// <summary>
        /// Success reply carrying data: "#RecipeList,0,A,B" for data "A,B"; a null message sends
        /// just "#RecipeList,0".
        /// </summary>
        private void Send(CommandFromWaferLoader commandFromWaferLoader, string message)
        {
            bool error = false;
            SendEventSync(string.Format("{0},{1}{2}", commandFromWaferLoader, BoolToRorze(error), message == null ? "" : "," + message));
        }
        private void SendErrorUnknownCommand(string unknownCommand)
        {
            bool error = true;
            SendEventSync(string.Format("{0},{1},Unknown command", unknownCommand, BoolToRorze(error)));
        }

        /// <summary>
        /// Unsolicited '$' event, e.g. (Result, false, "3,0.25") gives "$Result,0,3,0.25".
        /// </summary>
        private void Send(MessagesToWaferLoader messageToWaferLoader, bool error = false, string message = null)
        {
            // send a message asynchronously to the loader
            SendEventAsync(string.Format("{0},{1}{2}", messageToWaferLoader, BoolToRorze(error), message == null ? "" : "," + message));
        }

        private void Send(CommandFromSigmaToWaferLoader commandFromSigmaToWaferLoader, bool error = false)
        {
            Send(Socket, string.Format("{0}{1},{2}", StartOfCommand, commandFromSigmaToWaferLoader, BoolToRorze(error)));
        }

        /// <summary>
        /// Every message is logged, encoded with the shared encoding and followed by a single
        /// carriage return. With no connection the message is only logged and then dropped.
        /// </summary>
        private static void Send(Socket socket, string data)
        {
            LogSend(data);

            var messageBytes = new List<byte>(Encoding.GetBytes(data)) { (byte)Terminator };

            if (socket != null)
            {
                socket.Send(messageBytes.ToArray());
            }
        }

        /// <summary>
        /// The marker prefix is the only difference between event and reply messages on the wire.
        /// </summary>
        private void SendEventAsync(string msg)
        {
            Send(Socket, StartOfEventAsync + msg);
        }

        private void SendEventSync(string msg)
        {
            Send(Socket, StartOfEventSync + msg);
        }

        /// <summary>
        /// Only sends while connected; the I/O status part is further gated by
        /// SendIOStatusAsyncToWaferLoader.
        /// </summary>
        public void ReportIOStatusWaferTable()
        {
            if (Socket != null)
            {
                SendStatus(true);
                SendIOStatus(true);
            }
        }

        private void SendStatus(bool @async = true)
        {
            if (_bondTester == null)
            {
                return;
            }

            bool machineBusy;
            bool waferPresent;
            _bondTester.GetMachineStatus(out machineBusy, out waferPresent);

            const bool networkError = false;

            // Example: the tester sees no wafer but PutWaferFinish has completed and
            // GetWaferFinish has not; with KeepTrackOfWafer the message still says wafer present
            // (1).
            if (KeepTrackOfWafer)
            {
                // configurable: enable/disable, such that during aligning and measuring the wafer can be measured multiple times without being picked up (while Sigma's machineBusy = false)
                waferPresent = waferPresent || WaferInSystemAccordingToWaferLoaderModule;
            }

            // The status number is the integer value of the TesterStatus chosen by
            // GetTesterStatus.
            var messageData = new StatusCommandParameters
            {
                Error = BoolToRorze(networkError),
                WaferPresent = BoolToRorze(waferPresent),
                Status = (int)GetTesterStatus(machineBusy, WaferLoaderAlarm),
            };

            string msg = string.Format("{0},{1},{2},{3}", MessagesToWaferLoader.Status, messageData.Error, messageData.WaferPresent, messageData.Status);

            if (@async)
            {
                // the Rorze System sometimes keeps asking for a status report over and over: Status report are the same, there is no need to send them again and again.
                // async = request by Wafer Loader. For now me means that async = "status report coming from Wafer Loader.
                // not async (replying to Wafer loader)
                if (!Equals(previousStatusCommandParameters, messageData))
                {
                    // Only asynchronous sends update the remembered status; synchronous replies do
                    // not affect duplicate suppression.
                    previousStatusCommandParameters = messageData;
                    SendEventAsync(msg);
                }
                else
                {
                    Trace.WriteLine(string.Format("Skip sending status '{0}'", messageData));
                }
            }
            else
            {
                SendEventSync(msg);
            }
        }

        /// <summary>
        /// Reports, as 0/1 fields after the error flag: vacuum 1 detected, wafer on workholder,
        /// pins down, pins up. Requires a tester with a wafer table; unlike SendStatus it has no
        /// null check.
        /// </summary>
        private void SendIOStatus(bool @async = true)
        {
            const bool networkError = false;

            // NB: if relevant (depending on hardware config) use normal (non accumulated) signals!
            var waferTable = _bondTester.WaferTable;

            string msg = string.Format("{0},{1},{2},{3},{4},{5}",
                CommandFromWaferLoader.SendIOStatus,
                BoolToRorze(networkError),
                BoolToRorze(waferTable.Vacuum1Detected),
                BoolToRorze(waferTable.AnyWaferOnWorkholder),
                BoolToRorze(waferTable.WaferPinsDown),
                BoolToRorze(waferTable.WaferPinsUp));

            if (@async)
            {
                if (SendIOStatusAsyncToWaferLoader)
                {
                    SendEventAsync(msg);
                }
            }
            else
            {
                // this is a reply to the loader's request
                SendEventSync(msg);
            }
        }




        /// <summary>
        /// Replies with all automation recipe names in one comma-separated list, or an empty list
        /// when the tester returns none. Before a tester is injected it throws, which becomes an
        /// error reply asking the loader to retry.
        /// </summary>
        private void HandleRecipeList(CommandFromWaferLoader commandFromWaferLoader)
        {
            Utils.LogFunctionCall(this);

            if (_bondTester == null)
            {
                throw new WaferLoaderException("System not yet initialized. The Rorze system should wait and retry", ApplicationErrors.BondtesterNotYetInitialized);
            }

            List<AutomationRecipe> recipes = _bondTester.GetAutomationRecipes();

            if (recipes != null)
            {
                Trace.WriteLine("received recipes:" + Environment.NewLine + WELRORA.UtilsManaged.Utils.ToString(recipes));
                // Recipe names are joined with commas, so the loader can split them only if no
                // name contains a comma.
                string recipeNames = AutomationRecipes2ReplyMessage(recipes);
                Send(commandFromWaferLoader, recipeNames);
                WELRORA.UtilsManaged.Utils.ReportProgress("Recipes sent to loader");
            }
            else
            {
                Send(commandFromWaferLoader, String.Empty);
            }
        }

        /// <summary>
        /// Stores the named recipe from the given file and acknowledges with no data.
        /// </summary>
        private void HandleStoreRecipe(CommandFromWaferLoader commandFromWaferLoader, string fileName, string recipeName)
        {
            _bondTester.StoreRecipe(fileName, recipeName);
            Send(commandFromWaferLoader, false, "");
        }


        /// <param name="commandFromWaferLoader"></param>
        /// <param name="waferType">Derived from @ReceiveWafer,16 (Normal) or @ReceiveWafer,17 (Framed)</param>
        private void HandlePrepareToReceiveWafer(CommandFromWaferLoader commandFromWaferLoader, WaferType waferType)
        {
            // Gets the tester ready to receive a wafer, checks the conditions for accepting one,
            // then reports Idle so the loader may transport it in, acknowledges, and locks remote
            // mode until PutWaferFinish. Because it runs inside WrapAroundMachineBusy, restoring
            // the earlier busy value afterwards can clear the report-idle flag set here.
            Utils.LogFunctionCall(string.Format("{0}: {1}", WELRORA.UtilsManaged.Utils.MemberName(()=>waferType), waferType));

            // Stored in the field so later handshakes (PutWaferFinish, GetReadyToUnload) use the
            // same wafer type.
            this.waferType = waferType;

            SendStatus(true);

            // The lift-wafer flag derived from the type decides whether the pins take part in
            // receiving the wafer.
            _bondTester.PrepareToReceiveWafer(WaferTypeHelper.WaferType2LiftWafer(waferType), ApplyVacuumToPinsBeforeReceivingWafer, CancellationToken.None);

            // Perform various checks before
            // 1. the robot cobots
            // 2. the wafer loader releases the wafer

            _bondTester.CheckConditionsForAcceptingAWafer();

            // Idle is reported only after all checks pass, so a failed check leaves the status at
            // Action and the loader gets an error reply instead.
            reportIdleToRorzeToAllowTransport = true;
            SendStatus(true);



            Send(commandFromWaferLoader, false, "");

            // The lock is raised after the acknowledgement; an exception earlier leaves it
            // unchanged.
            IsRemoteLocked = true;

            WELRORA.UtilsManaged.Utils.ReportProgress("Waiting for a wafer from the loader");
        }

        /// <summary>
        /// Called after the loader has set the wafer down. For lift-pin wafer types the wafer is
        /// taken over from the pins onto the workholder first; then vacuum is applied, the wafer is
        /// pushed into place if required, vacuum is verified and the wafer's presence confirmed.
        /// Finally it reports Idle with a wafer in the system and acknowledges. The remote lock is
        /// cleared even when a step throws.
        /// </summary>
        private void HandlePutWaferFinish(CommandFromWaferLoader commandFromWaferLoader, int waferSize)
        {
            Utils.LogFunctionCall(this);
            try
            {
                CancellationToken none = CancellationToken.None;

                SendStatus(true);

                IWaferTable waferTable = _bondTester.WaferTable;
                if (waferTable != null)
                {
                    // Only lift-pin wafer types go through the pins; other types are held on the
                    // workholder directly.
                    if (WaferTypeHelper.WaferType2LiftWafer(waferType))
                    {
                        // Lift wafer from workholder, read any measured vacuum values
                        waferTable.HoldWaferToPins(hold: true, check: true, none);

                        // a typical Wafer Loader applies vacuum to workholder before pins are lowered.
                        if (ApplyVacuumToWorkholderBeforePinsAreDown)
                        {
                            // apply vacuum
                            waferTable.HoldWaferToWorkholder(true, false, none);
                        }
                        else
                        {
                            // don't apply vacuum and check, it was not on
                            waferTable.HoldWaferToWorkholder(false, true, none);
                        }

                        // Case seen: first Normal Wafer Loader "[SendIOStatus,0,1,1,1,1]", asks "ReceiveWafer,16", later Framed Wafer Loader: "SendIOStatus,0,0,1,1,1", asks "ReceiveWafer,17"
                        waferTable.EjectWaferPins(eject: false, check: true, cancellationToken: none);
                        // After the pins are down their vacuum is released without a check,
                        // leaving the wafer on the workholder.
                        waferTable.HoldWaferToPins(hold: false, check: false, cancellationToken: none);
                    }

                    // Verify and/or apply vacuum to the workholder
                    waferTable.HoldWaferToWorkholder(hold: true, check: false, cancellationToken: none);

                    // if wafer loaderfixture is used, pusher should have pushed wafer into workholder
                    // rather expensive, so it is a "switch" (configuration)
                    if (_bondTester.WaferMustBePushed)
                    {
                        // With no pusher configured the push is skipped silently even when pushing
                        // is required.
                        if (_bondTester.WaferPusher != null)
                        {
                            Utils.LogFunctionCall(string.Format("{0}: {1}", WELRORA.UtilsManaged.Utils.MemberName(() => waferSize), waferSize));

                            WELRORA.UtilsManaged.Utils.ReportProgress(Resources.Pushing_wafer);

                            var pusherPosition = _bondTester.SpecialPositionWaferPush;
                            // The stage moves at full speed to the push position and AtPosition is
                            // re-evaluated; pushing starts only when the stage arrived.
                            _bondTester.GotoPositionMaxSpeed(pusherPosition.Position);
                            _bondTester.EvaluateSpecialPositions();
                            if (!pusherPosition.AtPosition)
                            {
                                throw new WaferLoaderRelatedException("Not in position for pusher", SubstrateLoadingErrors.TesterNotInBackPushPosition);
                            }

                            try
                            {
                                // The pusher stroke depends on the wafer size sent by the loader;
                                // the finally block raises the pushers again even if the stroke or
                                // the vacuum check fails.
                                _bondTester.WaferPusher.MovePusherDown(waferSize);

                                // pushing motion may have pushed wafer out of position
                                if (_bondTester.WaferTable != null)
                                {
                                    _bondTester.WaferTable.HoldWaferToWorkholder(hold: true, check: true, cancellationToken: CancellationToken.None);
                                }

                            }
                            finally
                            {
                                _bondTester.WaferPusher.MovePushersUp();
                            }

                            WELRORA.UtilsManaged.Utils.ReportProgress(Resources.Pushing_wafer_ready);
                        }
                    }

                    // Verify and/or apply vacuum to the workholder
                    waferTable.HoldWaferToWorkholder(hold: true, check: true, cancellationToken: none);

                    // The final vacuum-checked hold is followed by a presence check; no wafer
                    // means an error reply and no Idle.
                    if (!waferTable.AnyWaferOnWorkholder)
                    {
                        throw new WaferLoaderException("No wafer detected", ApplicationErrors.NoWaferDetected);
                    }
                }
                else
                {
                    Trace.WriteLine(String.Format("{0}: No waferTable configured. That is OK when running StandAloneServerForWaferLoader", Utils.GetNameOfCallingFunction(nameof(HandlePutWaferFinish))));
                }

                // Report-idle plus wafer-in-system makes the next status Idle with a wafer
                // present, so the loader may continue.
                reportIdleToRorzeToAllowTransport = true;
                WaferInSystemAccordingToWaferLoaderModule = true;
                SendStatus(true);

                Send(commandFromWaferLoader, false, "");

                WELRORA.UtilsManaged.Utils.ReportProgress("Wafer received from loader");
            }
            finally
            {
                // Runs whether or not the handover succeeded, so a failed load does not leave the
                // tester locked.
                IsRemoteLocked = false;
            }
        }

        /// <summary>
        /// Selects the recipe (unless manual), acknowledges, marks the tester busy and sends
        /// ProcessStart, then runs the recipe on a background task so the receive loop is free for
        /// further commands. The busy flag set here is what keeps the status at Action until the
        /// unload handshake.
        /// </summary>
        private void HandleProcessWafer(CommandFromWaferLoader commandFromWaferLoader, bool processWaferManually
            , string recipeName = null, IDictionary<string, string> metaData = null)
        {
            Utils.LogFunctionCall(string.Format("{0}: {1}, {2}: '{3}'"
                , WELRORA.UtilsManaged.Utils.MemberName(() => processWaferManually), processWaferManually
                , WELRORA.UtilsManaged.Utils.MemberName(() => recipeName), recipeName));


            // The recipe is selected by name before the acknowledgement, so an unknown recipe
            // fails into an error reply without ProcessStart being sent.
            if (!processWaferManually)
            {
                _bondTester.SelectRecipeForExecution(SelectAutomationRecipyBy.Name, recipeName);
            }
            else
            {
                WELRORA.UtilsManaged.Utils.ReportProgress("Process this wafer manually");
            }

            // Two statuses are sent around the busy change: the first before the acknowledgement,
            // the second showing Action after it.
            SendStatus(true);

            Send(commandFromWaferLoader, false, "");

            // Set outside any busy wrapper, so nothing restores it when this method returns.
            TesterBusyAccordingToWaferLoaderModule = true;

            SendStatus(true);

            // Before execution: the MachineBusy turns off at end of the recipe.
            // ImportantX: Do not forget to send ProcessFinish!!!
            Send(MessagesToWaferLoader.ProcessStart);

            // Recipe errors on the background task are only handled there; the loader is not told
            // through this method.
            if (!processWaferManually)
            {
                Task.Factory
                    .StartNew(() =>
                        {
                            Utils.LogStartBackgroundTask(this, "Started automated test controlled by wafer loader");
                            try
                            {
                                if (processWaferManually)
                                {
                                    WELRORA.UtilsManaged.Utils.ReportProgress("Start processing wafer manually");
                                }
                                else
                                {
                                    WELRORA.UtilsManaged.Utils.ReportProgress("Start processing wafer with automation '" + recipeName + "'");
                                }
                                // Remote online control is exchanged before the selected recipe is
                                // executed.
                                _bondTester.ExchangeRemoteOnline(this);

                                _bondTester.ExecuteSelectedRecipe(this, null);
                            }
                            catch (Exception ex)
                            {
                                WELRORA.UtilsManaged.Utils.HandleException(ex);
                            }
                        }
                        , CancellationToken.None
                        , TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach
                        , TaskScheduler.Default
                        );
            }
        }

        /// <summary>
        /// Wafer Loader reports that the Sigma may release the wafer (it has a firm grip)
        /// </summary>
        /// <param name="commandFromWaferLoader"></param>
        private void HandleGetWaferFinish(CommandFromWaferLoader commandFromWaferLoader)
        {
            // Called when the loader holds the wafer. It tells the tester the wafer is gone,
            // clears the wafer-in-system flag, ends the busy state unless post-unload cleaning
            // will run, acknowledges, and then clears the report-idle flag so the next status
            // follows the busy flags again. The remote lock is cleared in every case.
            Utils.LogFunctionCall(this);
            try
            {
                // Busy is raised first so the statuses sent while the tester updates its state
                // show Action.
                TesterBusyAccordingToWaferLoaderModule = true;

                SendStatus(true);

                // now we know for sure that the wafer is removed from the fixtures chuck
                _bondTester.WaferHasBeenRemoved();

                SendStatus(true);

                // Cleared after WaferHasBeenRemoved, so with KeepTrackOfWafer the statuses sent
                // earlier still report a wafer.
                WaferInSystemAccordingToWaferLoaderModule = false;

                // When cleaning after unloading is enabled the busy flag stays set, so the status
                // stays Action until the busy flag is cleared elsewhere.
                if (!_bondTester.WaferTableCleaningEnabledAndMustBeCleanedAfterUnloading)
                {
                    // let the tester be idle right away
                    // the end of the cleaning cycle is reported by the cleaner
                    TesterBusyAccordingToWaferLoaderModule = false;
                }

                SendStatus(true);

                Send(commandFromWaferLoader, false, "");

                WELRORA.UtilsManaged.Utils.ReportProgress("The wafer loader has collected the wafer");

                // perform checks before loader releases its grip on the wafer, when the ready-to-transport flag is set the wafer loader downward robot may collect the wafer before Sigma loader has released the Wafer
                reportIdleToRorzeToAllowTransport = false;
            }
            finally
            {
                // Runs whether or not the handshake succeeded.
                IsRemoteLocked = false;
            }
        }

        /// <summary>
        /// Unloads on request of the loader: only allowed while online remote, it locks remote
        /// mode, runs the tester's unload as an explicit loader request, reports Idle, checks the
        /// unloading conditions and acknowledges.
        /// </summary>
        private void HandleUnloadWafer(CommandFromWaferLoader commandFromWaferLoader)
        {
            Utils.LogFunctionCall(this);

            if (!onlineRemote)
            {
                throw new WaferLoaderException(string.Format("Cannot accept commands (like '{0}') that cause motion when not OnlineRemote", commandFromWaferLoader), ApplicationErrors.CannotAcceptCommandsThatCauseMotionWhenNotOnlineRemote);
            }

            SendStatus(true);

            IsRemoteLocked = true;

            // explicitCommandToRecoverFromWaferLoader true matters when the tester's unload
            // reaches GetReadyToUnload: that path then sends no ProcessFinish, because the loader
            // started the unload itself.
            _bondTester.UnloadSubstrate(recovery: false, explicitCommandToRecoverFromWaferLoader: true);

            reportIdleToRorzeToAllowTransport = true;

            SendStatus(true);

            if (_bondTester.WaferTable != null)
            {
                _bondTester.WaferTable.CheckConditionsForUnloadingAWafer();
            }

            Send(commandFromWaferLoader, false, "");
        }

        private void HandleHoldWaferToLiftingPins(CommandFromWaferLoader commandFromWaferLoader, bool hold, bool check)
        {
            Utils.LogFunctionCall(string.Format("{0}: {1}, {2}: {3}"
                , WELRORA.UtilsManaged.Utils.MemberName(() => hold), hold
                , WELRORA.UtilsManaged.Utils.MemberName(() => check), check));

            // Passes hold and check straight to the table and acknowledges; any failure is
            // answered as an error.
            _bondTester.WaferTable.HoldWaferToPins(hold, check, cancellationToken: CancellationToken.None);

            Send(commandFromWaferLoader, false, "");
        }

        private void HandleHoldWaferToWorkholder(CommandFromWaferLoader commandFromWaferLoader, bool hold, bool check)
        {
            Utils.LogFunctionCall(string.Format("{0}: {1}, {2}: {3}"
                , WELRORA.UtilsManaged.Utils.MemberName(() => hold), hold
                , WELRORA.UtilsManaged.Utils.MemberName(() => check), check));

            _bondTester.WaferTable.HoldWaferToWorkholder(hold: hold, check: check, cancellationToken: CancellationToken.None);

            Send(commandFromWaferLoader, false, "");
        }

        private void HandleEjectWaferLiftingPins(CommandFromWaferLoader commandFromWaferLoader, bool eject, bool check)
        {
            Utils.LogFunctionCall(string.Format("{0}: {1}, {2}: {3}"
                , WELRORA.UtilsManaged.Utils.MemberName(() => eject), eject
                , WELRORA.UtilsManaged.Utils.MemberName(() => check), check));

            _bondTester.WaferTable.EjectWaferPins(eject, check, cancellationToken: CancellationToken.None);

            Send(commandFromWaferLoader, false, "");
        }

        /// <summary>
        /// The command argument is not used; the reply is always the synchronous I/O status.
        /// </summary>
        private void HandleSendIOStatus(CommandFromWaferLoader ignored)
        {
            Utils.LogFunctionCall(this);

            SendIOStatus(async: false);// reply to '@SendIOStatus' request
        }

        private void HandleDeleteRecipeByName(CommandFromWaferLoader commandFromWaferLoader, string recipeName)
        {
            Utils.LogFunctionCall(string.Format("{0}: '{1}'", WELRORA.UtilsManaged.Utils.MemberName(() => recipeName), recipeName));

            _bondTester.DeleteRecipeByName(recipeName);

            Send(commandFromWaferLoader, false, "");
        }

        private void HandleDeleteAllRecipes(CommandFromWaferLoader commandFromWaferLoader)
        {
            Utils.LogFunctionCall(this);

            _bondTester.ClearAllRecipes();

            Send(commandFromWaferLoader, false, "");
        }

        private void HandleSendRecipeFromEqToEfem(CommandFromWaferLoader commandFromWaferLoader, string recipeName)
        {
            Utils.LogFunctionCall(string.Format("{0}: '{1}'", WELRORA.UtilsManaged.Utils.MemberName(() => recipeName), recipeName));

            // The recipe bytes are Base64 encoded before sending, so the reply stays free of
            // commas and terminators.
            Byte[] recipeBytes = _bondTester.GetRecipeByName(recipeName);

            Send(commandFromWaferLoader, Convert.ToBase64String(recipeBytes));
        }

        private void HandleSendRecipeFromEfemToEq(CommandFromWaferLoader commandFromWaferLoader, string recipeName, byte[] bytes)
        {
            Utils.LogFunctionCall(string.Format("{0}: '{1}', {2} [bytes]", WELRORA.UtilsManaged.Utils.MemberName(() => recipeName), recipeName, bytes.Length));
            // Hands the decoded bytes to the tester for import under the given name and
            // acknowledges.
            _bondTester.UploadRecipeToImport(recipeName, bytes);

            Send(commandFromWaferLoader, false, "");
        }

        /// <summary>
        /// Looks the name up in lower case, so "TestSpeed" finds "testspeed". A missing name, or no
        /// dictionary at all, yields the literal text "null" so the reply keeps one field per
        /// requested parameter.
        /// </summary>
        private static string GetParameterValue(string parameterName, Dictionary<string, string> methodParameters)
        {
            if (methodParameters != null)
            {
                try
                {
                    return methodParameters[parameterName.ToLower()];
                }
                catch (KeyNotFoundException ex)
                {
                    WELRORA.UtilsManaged.Utils.HandleExpectedException(new WaferLoaderException("Key parameter '" + parameterName + "' not found", ApplicationErrors.KeyParameterNotFound, ex));
                }
                catch (Exception ex)
                {
                    WELRORA.UtilsManaged.Utils.HandleException(new WaferLoaderException("Key parameter '" + parameterName + "' not found", ApplicationErrors.KeyParameterNotFound, ex) { ErrorSeverity = WELRORA.UtilsManaged.ErrorSeverity.NotifyError, Accumulate = true });
                }
            }

            return "null";
        }

        /// <summary>
        /// Answers "#GetParameters,0,&lt;recipe&gt;,&lt;v1&gt;,&lt;v2&gt;..." with values taken
        /// only from the recipe's first method.
        /// </summary>
        private void HandleGetParameters(CommandFromWaferLoader commandFromWaferLoader, string recipeName, IEnumerable<string> parameterNames)
        {
            Utils.LogFunctionCall(string.Format("{0}: '{1}'", WELRORA.UtilsManaged.Utils.MemberName(() => recipeName), recipeName));

            List<IMethodExport> methodExports = _bondTester.GetKeyParameters(recipeName);

            if (methodExports == null)
            {
                throw new WaferLoaderException("The recipe '" + recipeName + "' seems to have no test method defined", ApplicationErrors.RecipeDoesNotHaveATestMethod);
            }
            // Only a null method list is rejected with its own message; every requested name is
            // then resolved against the first method.
            var methodParameters = MethodParametersToDictionary(methodExports[0]);

            var foundParameterValues = new List<string>();
            foreach (var parameterName in parameterNames)
            {
                foundParameterValues.Add(GetParameterValue(parameterName, methodParameters));
            }

            Send(commandFromWaferLoader, string.Format("{0},{1}", recipeName, string.Join(",", foundParameterValues)));
        }

        /// <summary>
        /// Replies with the fixed eight-value body of the recipe's first method, comma separated
        /// and without the recipe name.
        /// </summary>
        private void HandleGetRecipeBodyParameters(CommandFromWaferLoader commandFromWaferLoader, string recipeName)
        {
            Utils.LogFunctionCall(string.Format("{0}: '{1}'", WELRORA.UtilsManaged.Utils.MemberName(() => recipeName), recipeName));
            List<IMethodExport> methodExports = _bondTester.GetKeyParameters(recipeName);

            if (methodExports == null)
            {
                throw new WaferLoaderException("The recipe '" + recipeName + "' seems to have no test method defined", ApplicationErrors.RecipeDoesNotHaveATestMethod);
            }

            List<string> foundParameterValues = RecipeBodyParametersToDictionary(methodExports[0]);

            Send(commandFromWaferLoader, string.Join(",", foundParameterValues));
        }

        /// <summary>
        /// This method gets the parameters for the method number
        /// </summary>
        /// <param name="commandFromWaferLoader">Command from the wafer Loader</param>
        /// <param name="methodNr">methodnumber in the recipe</param>
        /// <param name="parameterNames"></param>
        private void HandleGetParametersMethodNr(CommandFromWaferLoader commandFromWaferLoader, int methodNr, IEnumerable<string> parameterNames)
        {
            // Resolves parameter values from the method chosen by number in the recipe cached by
            // the last GetNumberOfMethods; the reply starts with that number.
            Utils.LogFunctionCall(string.Format("{0}: '{1}'", WELRORA.UtilsManaged.Utils.MemberName(() => methodNr), methodNr));

            if (cachedMethodExports == null)
            {
                throw new WaferLoaderException("GetNumberOfMethods should be called first", ApplicationErrors.GetNumberOfMethodsShouldBeCalledFirst);
            }

            List<IMethodExport> methodExports = cachedMethodExports.MethodExports;

            if (methodExports == null || methodExports.Count == 0)
            {
                throw new WaferLoaderException("The recipe '" + cachedMethodExports.RecipeName + "' seems to have no test method defined", ApplicationErrors.RecipeDoesNotHaveATestMethod);
            }

            // Example: with 3 cached methods, 0 or 4 is rejected, while 2 selects index 1 below.
            if (methodNr < 1)
            {
                throw new WaferLoaderException(string.Format(" You are asking for method nr {0} of [1..{1}]", methodNr, methodExports.Count), ApplicationErrors.MethodNumberOutOfRange);
            }

            if (methodNr > methodExports.Count)
            {
                throw new WaferLoaderException(string.Format("The recipe '{0}' only has {1} methods. You are asking for method nr {2} of [1..{3}]", cachedMethodExports.RecipeName, methodExports.Count, methodNr, methodExports.Count), ApplicationErrors.MethodNumberOutOfRange);
            }

            var methodParameters = MethodParametersToDictionary(methodExports[methodNr - 1]);

            var foundParameterValues = new List<string>();
            foreach (var parameterName in parameterNames)
            {
                foundParameterValues.Add(GetParameterValue(parameterName, methodParameters));
            }

            Send(commandFromWaferLoader, string.Format("{0},{1}", methodNr, string.Join(",", foundParameterValues)));
        }

        /// <summary>
        /// This method veryfies if a recipe is valid and returns back the number of methods within the recipe 
        /// </summary>
        /// <param name="commandFromWaferLoader">Command from the wafer Loader</param>
        /// <param name="recipeName">The name of the recipe</param>
        private void HandleGetNumberOfMethods(CommandFromWaferLoader commandFromWaferLoader, string recipeName)
        {
            Utils.LogFunctionCall(string.Format("{0}: '{1}'", WELRORA.UtilsManaged.Utils.MemberName(() => recipeName), recipeName));
            // The method list is cached even when it is null, so a later GetParametersMethodNr
            // fails with the no-method message rather than the call-first message.
            List<IMethodExport> methodExports = _bondTester.GetKeyParameters(recipeName);

            cachedMethodExports = new CachedMethodExports() { RecipeName = recipeName, MethodExports = methodExports };

            // Example: "#GetNumberOfMethods,0,R1,3"; a recipe without method exports answers 0.
            Send(commandFromWaferLoader, string.Format("{0},{1}", recipeName, methodExports == null ? 0 : methodExports.Count));
        }

        /// <summary>
        /// This method handles the mode lock coming from the wafer loader
        /// </summary>
        /// <param name="commandFromWaferLoader">The command from the wafer loader</param>
        /// <param name="lock">bool that determines the state of the modelock</param>
        private void HandleModeLock(CommandFromWaferLoader commandFromWaferLoader, bool @lock)
        {
            Utils.LogFunctionCall(string.Format("{0}: '{1}'", WELRORA.UtilsManaged.Utils.MemberName(() => @lock), @lock));

            // Sets the lock directly; the setter raises OnlineRemoteIsLocked only when the value
            // changes.
            IsRemoteLocked = @lock;

            Send(commandFromWaferLoader, false, "");
        }

        /// <summary>
        /// Replies with 18 comma-separated machine constants in a fixed order: work-area minima X,
        /// Y, Z; maxima X, Y, Z; user maximum speeds X, Y, Z; the camera-move optimisation flag as
        /// 1/0; the rotation-Z and park-Z positions; then the robot load/unload and wafer pusher
        /// positions as x, y, z each.
        /// </summary>
        private void HandleECID(CommandFromWaferLoader commandFromWaferLoader, string[] receivedStrings)
        {
            Utils.LogFunctionCall(string.Format("{0}: '{1}'", WELRORA.UtilsManaged.Utils.MemberName(() => receivedStrings), receivedStrings));

            // The first linear axis with each id is used; numbers are written with invariant
            // culture so decimals cannot clash with the comma separators.
            var linearAxisX = _bondTester.LinearAxes.FirstOrDefault(x => x.AxisId == MotionAxes.X);
            var linearAxisY = _bondTester.LinearAxes.FirstOrDefault(x => x.AxisId == MotionAxes.Y);
            var linearAxisZ = _bondTester.LinearAxes.FirstOrDefault(x => x.AxisId == MotionAxes.Z);

            var extraData = new List<string>()
            {
                linearAxisX.WorkAreaSetMin.ToString(CultureInfo.InvariantCulture),
                linearAxisY.WorkAreaSetMin.ToString(CultureInfo.InvariantCulture),
                linearAxisZ.WorkAreaSetMin.ToString(CultureInfo.InvariantCulture),

                linearAxisX.WorkAreaSetMax.ToString(CultureInfo.InvariantCulture),
                linearAxisY.WorkAreaSetMax.ToString(CultureInfo.InvariantCulture),
                linearAxisZ.WorkAreaSetMax.ToString(CultureInfo.InvariantCulture),

                linearAxisX.MaxSpeedUser.ToString(CultureInfo.InvariantCulture),
                linearAxisY.MaxSpeedUser.ToString(CultureInfo.InvariantCulture),
                linearAxisZ.MaxSpeedUser.ToString(CultureInfo.InvariantCulture),

                _bondTester.OptimizeMuWhenMovingToCameraPosition ? "1" : "0",

                _bondTester.AbsPositionRmuRotationZ.ToString(CultureInfo.InvariantCulture),
                _bondTester.AbsPositionParkZ.ToString(CultureInfo.InvariantCulture),
                _bondTester.AbsPositionRobotLoadUnload.x.ToString(CultureInfo.InvariantCulture),
                _bondTester.AbsPositionRobotLoadUnload.y.ToString(CultureInfo.InvariantCulture),
                _bondTester.AbsPositionRobotLoadUnload.z.ToString(CultureInfo.InvariantCulture),

                _bondTester.AbsPositionWaferPusher.x.ToString(CultureInfo.InvariantCulture),
                _bondTester.AbsPositionWaferPusher.y.ToString(CultureInfo.InvariantCulture),
                _bondTester.AbsPositionWaferPusher.z.ToString(CultureInfo.InvariantCulture),
            };

            Send(commandFromWaferLoader, string.Join(",", extraData));
        }

        /// <summary>
        /// Remembers which recipe the cached method list belongs to, for error messages.
        /// </summary>
        private class CachedMethodExports
        {
            public string RecipeName;
            public List<IMethodExport> MethodExports;
        }

        /// <summary>
        /// When the persisted upgrade flag is set, copies settings from an earlier installation,
        /// clears the flag and saves, so this happens once; the current configuration is traced
        /// each time.
        /// </summary>
        private static void UpgradeUserSettings()
        {
            var settings = WELRORA.Rorze.WaferLoader.Properties.Settings.Default;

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
        /// Lists the persisted settings one per line with names padded to 47 columns; string values
        /// are quoted.
        /// </summary>
        private static string GetAppConfig()
        {
            var settings = WELRORA.Rorze.WaferLoader.Properties.Settings.Default;

            StringBuilder sb = new StringBuilder();

            const string integerFormat = "{0,-47}: {1}";
            const string stringFormat = "{0,-47}: '{1}'";

            sb.AppendLine(string.Format(integerFormat, WELRORA.UtilsManaged.Utils.MemberName(() => settings.Port), settings.Port));
            sb.AppendLine(string.Format(integerFormat, WELRORA.UtilsManaged.Utils.MemberName(() => settings.AnyIPAddress), settings.AnyIPAddress));
            sb.AppendLine(string.Format(stringFormat, WELRORA.UtilsManaged.Utils.MemberName(() => settings.IPAddress), settings.IPAddress));
            sb.AppendLine(string.Format(integerFormat, WELRORA.UtilsManaged.Utils.MemberName(() => settings.ApplyVacuumToPinsBeforeReceivingWafer), settings.ApplyVacuumToPinsBeforeReceivingWafer));
            sb.AppendLine(string.Format(integerFormat, WELRORA.UtilsManaged.Utils.MemberName(() => settings.ApplyVacuumToWorkholderBeforePinsAreDown), settings.ApplyVacuumToWorkholderBeforePinsAreDown));
            sb.AppendLine(string.Format(integerFormat, WELRORA.UtilsManaged.Utils.MemberName(() => settings.SendMeasurementResultsToWaferLoader), settings.SendMeasurementResultsToWaferLoader));
            sb.AppendLine(string.Format(integerFormat, WELRORA.UtilsManaged.Utils.MemberName(() => settings.SendIOStatusAsyncToWaferLoader), settings.SendIOStatusAsyncToWaferLoader));
            sb.AppendLine(string.Format(integerFormat, WELRORA.UtilsManaged.Utils.MemberName(() => settings.KeepTrackOfWafer), settings.KeepTrackOfWafer));
            sb.AppendLine(string.Format(integerFormat, WELRORA.UtilsManaged.Utils.MemberName(() => settings.ReceiveBufferSize), settings.ReceiveBufferSize));
            sb.AppendLine(string.Format(stringFormat, WELRORA.UtilsManaged.Utils.MemberName(() => settings.FormNameForLotIdWaferId), settings.FormNameForLotIdWaferId));
            // Append instead of AppendLine keeps the enum name on the same line, e.g.
            // "WaferTypeSupportValue ...: <n> = (<name>)".
            sb.Append(string.Format(integerFormat, WELRORA.UtilsManaged.Utils.MemberName(() => settings.WaferTypeSupportValue), settings.WaferTypeSupportValue));
            sb.AppendLine(string.Format(" = ({0})", (WaferTypeSupport)settings.WaferTypeSupportValue));

            return sb.ToString();
        }

        /// <summary>
        /// Builds the lower-case name-to-value map used by the parameter queries. Test distance and
        /// speed are always present; optional values are added only when set, and shear, pull and
        /// pinch methods add their own entries, so a name missing for this method type resolves to
        /// "null".
        /// </summary>
        private static Dictionary<string, string> MethodParametersToDictionary(IMethodExport methodExport)
        {
            var methodParameters = new Dictionary<string, string>()
            {
                {"testdistance", methodExport.TestDistance.ToString(CultureInfo.InvariantCulture)},
                {"testspeed", methodExport.TestSpeed.ToString(CultureInfo.InvariantCulture)},
            };

            if (methodExport.TouchdownForce.HasValue)
            {
                methodParameters.Add("touchdownforce", methodExport.TouchdownForce.Value.ToString(CultureInfo.InvariantCulture));
            }

            if (methodExport.TouchdownDistance.HasValue)
            {
                methodParameters.Add("touchdowndistance", methodExport.TouchdownDistance.Value.ToString(CultureInfo.InvariantCulture));
            }

            if (methodExport.TouchdownSpeed.HasValue)
            {
                methodParameters.Add("touchdownspeed", methodExport.TouchdownSpeed.Value.ToString(CultureInfo.InvariantCulture));
            }

            if (methodExport.FallbackForce.HasValue)
            {
                methodParameters.Add("fallbackforce", methodExport.FallbackForce.Value.ToString(CultureInfo.InvariantCulture));
            }
            
            // Shear methods answer both "shearheightdistance" and "shearheight" from
            // ShearHeightDistance.
            var methodExportShear = methodExport as IMethodExportShear;
            if(methodExportShear != null)
            {
                methodParameters.Add("shearheightdistance", methodExportShear.ShearHeightDistance.ToString(CultureInfo.InvariantCulture));
                methodParameters.Add("shearheight", methodExportShear.ShearHeightDistance.ToString(CultureInfo.InvariantCulture));
            }
                       
            var methodExportPull = methodExport as IMethodExportPull;
            if (methodExportPull != null)
            {
                methodParameters.Add("pullheight", methodExportPull.PullHeightOffset.ToString(CultureInfo.InvariantCulture));
            }

            var methodExportPinch = methodExport as IMethodExportPinch;
            if (methodExportPinch != null)
            {
                if (methodExportPinch.PinchForce.HasValue)
                {
                    methodParameters.Add("tweezerforce", methodExportPinch.PinchForce.Value.ToString(CultureInfo.InvariantCulture));
                }
            }

            return methodParameters;
        }

        /// <summary>
        /// Produces the RecipeBody values in a fixed positional order: speed, distance, force
        /// correlation, destructive flag, touchdown force, shear height distance, fallback force,
        /// clean surface distance. Values a method lacks are sent as 0 so positions never shift.
        /// </summary>
        private static List<string> RecipeBodyParametersToDictionary(IMethodExport methodExport)
        {
            var methodParameters = new List<string>()
            {
                {methodExport.TestSpeed.ToString(CultureInfo.InvariantCulture)},
                {methodExport.TestDistance.ToString(CultureInfo.InvariantCulture)},
                {methodExport.ForceCorrelation.ToString(CultureInfo.InvariantCulture)},
                {methodExport.Destructive.ToString()},
            };

            double touchDownForce = methodExport.TouchdownForce.HasValue ? methodExport.TouchdownForce.Value : 0.0;
            methodParameters.Add(touchDownForce.ToString(CultureInfo.InvariantCulture));


            var methodExportShear = methodExport as IMethodExportShear;
            double shearHeightDistance = (methodExportShear != null) ? methodExportShear.ShearHeightDistance : 0.0;
            methodParameters.Add(shearHeightDistance.ToString(CultureInfo.InvariantCulture));

            double fallbackForce = methodExport.FallbackForce.HasValue ? methodExport.FallbackForce.Value : 0.0;
            methodParameters.Add(fallbackForce.ToString(CultureInfo.InvariantCulture));

            double cleanSurfaceDistance = methodExport.CleanSurfaceDistance.HasValue ? methodExport.CleanSurfaceDistance.Value : 0.0;
            methodParameters.Add(cleanSurfaceDistance.ToString(CultureInfo.InvariantCulture));

            return methodParameters;
        }

        // Status Check
        private TesterStatus GetTesterStatus(bool machineBusy, bool alarm)
        {
            // Priority order: Alarm first, then a set report-idle flag forces Idle, then the
            // machine or busy flag gives Action, else Idle. Example: machine busy with report-idle
            // set reports Idle, which lets the loader start its transport while the tester
            // finishes moving.
            if (alarm)
            {
                return TesterStatus.Alarm;
            }
            else if (reportIdleToRorzeToAllowTransport)
            {
                return TesterStatus.Idle;
            }
            else if (machineBusy || TesterBusyAccordingToWaferLoaderModule)
            {
                return TesterStatus.Action;
            }

            return TesterStatus.Idle;
        }

        /// <summary>
        /// Outgoing and incoming lines are traced with '&gt;' and '&lt;' after the timestamp so
        /// both directions read as one conversation.
        /// </summary>
        private static void LogSend(string msg)
        {
            Trace.WriteLine(WELRORA.UtilsManaged.Utils.Timestamp + " > WaferLoaderRorze." + msg);
        }

        private static void LogReceive(string msg)
        {
            Trace.WriteLine(WELRORA.UtilsManaged.Utils.Timestamp + " < WaferLoaderRorze." + msg);
        }

        /// <summary>
        /// All protocol flags travel as 1 for true and 0 for false.
        /// </summary>
        public static int BoolToRorze(bool b)
        {
            return b == true ? 1 : 0;
        }

        /// <summary>
        /// Example: recipes "A" and "B" become "A,B".
        /// </summary>
        private static string AutomationRecipes2ReplyMessage(IEnumerable<AutomationRecipe> automationRecipes)
        {
            return string.Join(",", automationRecipes.Select(p => p.Name));
        }

        /// <summary>
        /// Marks the tester busy for the loader while the action runs inside the tester's own busy
        /// wrapper, then restores the earlier value even when the action throws. Restoring false
        /// also clears the report-idle flag, so an Idle set inside the action does not survive this
        /// wrapper.
        /// </summary>
        public void WrapAroundMachineBusy(Action action)
        {
            bool backup = TesterBusyAccordingToWaferLoaderModule;
            TesterBusyAccordingToWaferLoaderModule = true;

            try
            {
                _bondTester.WrapAroundMachineBusy(action);
            }
            finally
            {
                TesterBusyAccordingToWaferLoaderModule = backup;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The trace is flushed on every call, also when already disposed.
            Trace.Flush();

            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        if (tcpListener != null)
                        {
                            // Stopping the listener makes the pending accept in ListenLoop throw
                            // ObjectDisposedException, which ends that loop.
                            tcpListener.Stop();
                        }
                    }
                    catch (Exception ex)
                    {
                        WELRORA.UtilsManaged.Utils.HandleException(ex);
                    }

                    // Settings are saved once more on explicit disposal.
                    WELRORA.Rorze.WaferLoader.Properties.Settings.Default.Save();
                }
            }

            // Set even when called without disposing, so ListenLoop stops in either case.
            _disposed = true;
        }

        /// <summary>
        /// Standard dispose pattern; suppressing finalization is harmless here because no finalizer
        /// is defined in this class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
