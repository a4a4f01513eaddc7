/*
 * Connects to a PLC through the LasalDllWrapper library and exposes its identity, health values
 * and variables as change-notifying properties and read/write calls. Initialize opens one
 * connection handle and goes online; the public overload also reads the PLC info block and checks
 * the application name. Reads and writes resolve variable names to addresses through a
 * per-instance cache, and CheckConnection reconnects before each access. One shared lock
 * serializes all use of the handle and of the refresh list, whose callback data indexes
 * variableNames. File save and load on the PLC back the storage and firmware-backup members, and
 * Dispose destroys the refresh list and closes the handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Xml;
using MvvmFoundation.Wpf;
using OnlineSigmatek;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using LasalDllWrapper = OnlineSigmatek.LasalDllWrapper;


namespace WELRORA.SigmaTek.Base {
    /// <summary>
    /// Abstract class for all SigmaTek PLCs
    /// </summary>
    public abstract class SigmaTekBase : SimpleINotifyPropertyChangedImplementation, IStoreFiles, IBackupFirmware, IHasSerialNumber, IDisposable {

        #region Properties

        /// <summary>
        /// The full path of the directory where New Firmware are initially stored in the machine
        /// </summary>
        #region DirectoryFirmware

        public string DirectoryFirmware {

            // Returns a fixed path; GetFirmware and RestoreFirmwareFromDirectory combine it with
            // each firmware file name to form the path on the PLC, e.g. "c:\lslwork\project.lob".
            get {
                // on machine
                string answer = @"c:\lslwork";
                return answer;
            }
        }

        #endregion

        /// <summary>
        /// The names of the files in 'DirectoryFirmware' with the firmware.
        /// </summary>
        #region FirmwareFileNames

        public List<string> FirmwareFileNames {

            get {

                // A new list is built on every access, so changing the result does not affect
                // later reads; RestoreFirmwareFromDirectory matches disk file names against these
                // exactly and case-sensitively.
                return new List<string> {
                                            "project.idx",
                                            "project.lob",
                                        };

            }
        }

        #endregion

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Used to build the "TCP:&lt;address&gt;" connection string for going online and for the
        /// refresh list, and shown in error messages.
        /// </summary>
        public abstract string IPAddressAsString { get; set; }
        public abstract void ParseIncomingmessage(string variableName, uint uiData);

        #endregion

        #region Connected

        private bool _connected;

        /// <summary>
        /// Like the other notifying properties below, the setter raises PropertyChanged only when
        /// the value changes. Set true at the end of Initialize and false in Dispose; Write,
        /// ServerWrite and ReadAllBytes refuse to run while it is false.
        /// </summary>
        public bool Connected {
            get => _connected;
            set {
                if (_connected != value) {
                    _connected = value;
                    OnPropertyChanged(nameof(Connected));
                }
            }
        }

        #endregion

        #region Online

        private bool _online;

        /// <summary>
        /// Mirrors the last result of IsOnline, which updates it each time the connection is
        /// checked before an access.
        /// </summary>
        public bool Online {
            get => _online;
            set {
                if (_online != value) {
                    _online = value;
                    OnPropertyChanged(nameof(Online));
                }
            }
        }

        #endregion

        #region ProjectRevision

        private string _projectRevision;

        public string ProjectRevision
        {
            get => _projectRevision;
            set {
                if (_projectRevision != value) {
                    _projectRevision = value;
                    OnPropertyChanged(nameof(ProjectRevision));
                }
            }
        }

        #endregion

        #region ProjectRevisionNumber

        private uint _projectRevisionNumber;

        /// <summary>
        /// Raw revision value read from the PLC; ProjectRevision holds the same value as hex text.
        /// </summary>
        public uint ProjectRevisionNumber
        {
            get => _projectRevisionNumber;
            set {
                if (_projectRevisionNumber != value) {
                    _projectRevisionNumber = value;
                    OnPropertyChanged(nameof(ProjectRevisionNumber));
                }
            }
        }

        #endregion

        #region AppliName

        private string _appliName;

        /// <summary>
        /// Compared against the expected name by the public Initialize and used in logs, error
        /// messages and ReportConfiguration.
        /// </summary>
        public string AppliName
        {
            get => _appliName;
            set {
                if (_appliName != value) {
                    _appliName = value;
                    OnPropertyChanged(nameof(AppliName));
                }
            }
        }

        #endregion

        #region SerialNumber

        private string _serialNumber;

        public string SerialNumber
        {
            get => _serialNumber;
            set {
                if (_serialNumber != value) {
                    _serialNumber = value;
                    OnPropertyChanged(nameof(SerialNumber));
                }
            }
        }

        #endregion

        #region CpuName

        private string _cpuName;

        public string CpuName
        {
            get => _cpuName;
            set
            {
                if (_cpuName != value) {
                    _cpuName = value;
                    OnPropertyChanged(nameof(CpuName));
                }
            }
        }

        #endregion

        #region BatteryOk

        private bool _batteryOk;

        public bool BatteryOk
        {
            get => _batteryOk;
            set {
                if (_batteryOk != value) {
                    _batteryOk = value;
                    OnPropertyChanged(nameof(BatteryOk));
                }
            }
        }

        #endregion

        #region Supply24VOk

        private bool _supply24VOk;

        public bool Supply24VOk
        {
            get => _supply24VOk;
            set {
                if (_supply24VOk != value) {
                    _supply24VOk = value;
                    OnPropertyChanged(nameof(Supply24VOk));
                }
            }
        }

        #endregion

        #region CpuState

        private OnlineSigmatek.LasalDllWrapper.CpState _cpuState;

        /// <summary>
        /// Set once during Initialize; nothing in this class refreshes it afterwards.
        /// </summary>
        public OnlineSigmatek.LasalDllWrapper.CpState CpuState
        {
            get => _cpuState;
            set {
                if (_cpuState != value) {
                    _cpuState = value;
                    OnPropertyChanged(nameof(CpuState));
                }
            }
        }

        #endregion

        #region UserControlSigmaTekBase

        private UserControl _userControlSigmaTekBase;

        public UserControl UserControlSigmaTekBase
        {
            // Created lazily on first access with this instance as its view model; the same
            // control is returned on every later access.
            get {
                if (_userControlSigmaTekBase is null) {
                    var vm = this;
                    _userControlSigmaTekBase = new UserControlSigmaTekBase(vm);
                }
                return _userControlSigmaTekBase;
            }
        }

        #endregion

        #region PlcInfoRead

        private bool _plcInfoRead;

        /// <summary>
        /// Becomes true only after the public Initialize has read the PLC info block without
        /// throwing.
        /// </summary>
        public bool PlcInfoRead
        {
            get => _plcInfoRead;
            set {
                if (_plcInfoRead != value) {
                    _plcInfoRead = value;
                    OnPropertyChanged(nameof(PlcInfoRead));
                }
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Makes Dispose idempotent: after the first call, later calls only log.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected implementation of Dispose pattern. 
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            Utils45.LogFunctionCall(this);

            if (!_disposed) {

                // Teardown runs whenever a handle was opened, even if going online failed
                // afterwards; an instance without a handle only gets marked as disposed.
                if (disposing && (Connected || this.ocbNum >= 0)) {

                    // Dispose of managed resources here by destroying the refresh list and closing the ocb num
                    lock (syncObjectWriteDataToSigmaTek) {
                        // The connection is checked first so the teardown calls below run on an
                        // online handle. A failure to reconnect is handled as expected, so the
                        // refresh list and the handle are still released.
                        try {
                            if (Connected) {
                                CheckConnection();
                            }
                        }
                        catch (SigmaTekNotConnectedException ex) {
                            Utils.HandleExpectedException(ex, true);
                        }
                        // With create false the other arguments are ignored; this destroys the
                        // refresh list only if one exists. The nested lock is taken again by the
                        // same thread, which Monitor allows.
                        CreateRefreshList(false, variableNames, 0, null);
                        OcbClose(ocbNum);
                        // Clearing Connected makes later Write, ServerWrite and ReadAllBytes calls
                        // fail at once instead of using the closed handle.
                        Connected = false;
                    }
                }

                _disposed = true;
            }
        }
        #endregion

        #region Dependent Methods

        /// <summary>
        /// Single lock that serializes all use of the connection handle and the refresh list.
        /// Monitor locks are reentrant, so a method holding it can call another that takes it, e.g.
        /// Dispose calling CreateRefreshList.
        /// </summary>
        protected readonly object syncObjectWriteDataToSigmaTek = new LockClass();

        /// <summary>
        /// Connection handle from OcbOpen; it stays at ocbNumNeverInitialized (-2) until Initialize
        /// runs, which lets Dispose tell whether a handle was ever opened.
        /// </summary>
        protected int ocbNum = ocbNumNeverInitialized;
        /// <summary>
        /// Handle of the active refresh list, or null when none exists; a non-null value turns
        /// further create requests into no-ops.
        /// </summary>
        private int? ocbNumRefreshList = null;

        /// <summary>
        /// Prefix for every log line and for most exception messages; replaced by the name passed
        /// to Initialize.
        /// </summary>
        public string deviceName = "SigmaTek";
        /// <summary>
        /// Names of monitored objects in registration order; the index of each name is the callback
        /// data given to the refresh list, so a callback can map its data back to a name.
        /// </summary>
        protected List<string> variableNames;

        /// <summary>
        /// The level of this switch, configured under the name logPLCCommunication, gates all
        /// LogSend and LogReceive output.
        /// </summary>
        private static readonly System.Diagnostics.TraceSwitch tslogPLCCommunication 
            = new System.Diagnostics.TraceSwitch("logPLCCommunication", "");

        protected const int ocbNumNeverInitialized = -2;
        private const int callBackData = 1000;
        /// <summary>
        /// Keeps the callback delegate referenced by this instance, so the garbage collector cannot
        /// reclaim it while the native refresh list may still call it.
        /// </summary>
        private LasalDllWrapper.CB_RLADD_FUNCTYPE refreshListCallbackManaged;

        private class LockClass {
        }

        #region Miscellaneous functions

        /// <summary>
        /// Opens a handle, goes online and reads the CPU state, all under the lock; Connected
        /// becomes true only if all three steps succeed. An ArgumentException from going online is
        /// rethrown as a not-connected error with the NoNetworkAdapterConfigured code.
        /// </summary>
        protected void Initialize(string deviceName) {
            this.deviceName = deviceName;

            lock (syncObjectWriteDataToSigmaTek) {
                this.ocbNum = OcbOpen();

                // A handle of -1 throws; 0 and other values below 1 are only reported, so
                // execution continues with that handle.
                CheckOcbNum(this.ocbNum);

                try {
                    this.OnlineH(this.ocbNum, this.IPAddressAsString);
                }
                catch (ArgumentException ex) {
                    throw new SigmaTekNotConnectedException(
                        deviceName + ": No network adapter configured in the address range " +
                        this.IPAddressAsString
                        , ApplicationErrors.NoNetworkAdapterConfigured, ex);
                }

                this.CpuState = this.GetCpuStatusH(this.ocbNum);
                
                this.Connected = true;
            }
        }


        // for backward compatibility with old config files
        public virtual void Initialize(string expectedApplicationName, string namePlcInfo, string deviceName, bool assertApplicationName = true) {

            // Performs the same connection steps as the protected overload, then reads and
            // validates the PLC info block, which throws if 24 V or the battery is reported not
            // OK. The application name check runs after the lock is released.
            this.deviceName = deviceName;

            lock (syncObjectWriteDataToSigmaTek) {
                this.ocbNum = OcbOpen();

                CheckOcbNum(this.ocbNum);

                try {
                    this.OnlineH(this.ocbNum, this.IPAddressAsString);
                }
                catch (ArgumentException ex) {
                    throw new SigmaTekNotConnectedException(
                        deviceName + ": No network adapter configured in the address range " +
                        this.IPAddressAsString
                        , ApplicationErrors.NoNetworkAdapterConfigured, ex);
                }

                this.CpuState = this.GetCpuStatusH(this.ocbNum);

                this.Connected = true;

                // Any failing read or health check throws here, leaving PlcInfoRead false while
                // Connected is already true.
                this.ReadPLCInfo(namePlcInfo);

                Trace.WriteLine(this.GetSummaryOfMachine());

                this.PlcInfoRead = true;
            }

            // Ordinal comparison, so names that differ only in case count as a mismatch; with
            // assertApplicationName false a mismatch is accepted silently.
            if (this.AppliName != expectedApplicationName) {
                if (assertApplicationName) {
                    throw new SigmaTekException(
                        $"This system is configured for a '{expectedApplicationName}' SigmaTek PLC application. " +
                        $"This PLC runs a {this.AppliName} application", ApplicationErrors.WrongApplicationName) { ShowInMessageBox = true }
                    ;
                }
            }
        }

        /// <summary>
        /// Reads numeric fields as "&lt;namePlcInfo&gt;.&lt;field&gt;" and string fields as
        /// "&lt;namePlcInfo&gt;\&lt;field&gt;.Data". The 24 V supply is checked before the battery,
        /// and each failed check throws at once, so later fields such as serial number, CPU name
        /// and application name stay unset.
        /// </summary>
        private void ReadPLCInfo(string namePlcInfo)
        {
            Utils45.LogFunctionCall(namePlcInfo, this.GetType());
            uint projectRevisionNumber = this.ServerRead($"{namePlcInfo}.ProjectRevision");
            this.ProjectRevisionNumber = projectRevisionNumber;
            // Formatted as at least four uppercase hex digits: 258 becomes "0102", while 0x12345
            // becomes "12345".
            this.ProjectRevision = $"{projectRevisionNumber:X4}";

            // Any nonzero value counts as OK.
            this.Supply24VOk = this.ServerRead($"{namePlcInfo}.Supply24VOk") != 0;
            if (!this.Supply24VOk) {
                throw new SigmaTekException($"24V power supply not OK on '{this.deviceName}'", ApplicationErrors.Supply24VNotOk);
            }

            this.BatteryOk = this.ServerRead($"{namePlcInfo}.BatteryOk") != 0;
            if (!this.BatteryOk) {
                throw new SigmaTekException($"Battery not OK '{this.deviceName}'", ApplicationErrors.BatteryNotOk);
            }

            // Both values are discarded; reading them only puts them into the communication log
            // when logging is enabled.
            this.ServerRead($"{namePlcInfo}.TemperatureOk");
            this.ServerRead($"{namePlcInfo}.CPUTemperature");

            this.SerialNumber = this.ServerReadString($"{namePlcInfo}\\String0.Data");
            this.CpuName = this.ServerReadString($"{namePlcInfo}\\String1.Data");
            this.AppliName = this.ServerReadString($"{namePlcInfo}\\AppliName.Data");
        }

        /// <summary>
        /// Builds a multi-line block for the trace log, with each label left-aligned in a
        /// 20-character column; a null name or serial number shows as "(Null)".
        /// </summary>
        private string GetSummaryOfMachine()
        {
            var builder = new StringBuilder();
            builder.AppendLine(Utils.Separator2);
            builder.AppendLine("PLC summary");
            builder.AppendLine($"{nameof(this.AppliName),-20}: '{(this.AppliName ?? "(Null)")}'");
            builder.AppendLine($"{nameof(this.SerialNumber),-20}: '{(this.SerialNumber ?? "(Null)")}'");
            builder.AppendLine($"{nameof(this.ProjectRevision),-20}: '{this.ProjectRevision}'");
            builder.AppendLine(Utils.Separator2);
            return builder.ToString();
        }

        /// <summary>
        /// Numbers the names from 1: for "Srv" and n = 3 it returns "Srv.Input1", "Srv.Input2" and
        /// "Srv.Input3"; an n of zero or less gives an empty list.
        /// </summary>
        protected static List<string> GetObjectNamesToMonitor(string serverName, int n)
        {
            List<string> objectNamesToMonitor = new List<string>();

            for (var i = 0; i < n; i++) {
                objectNamesToMonitor.Add($"{serverName}.Input{i + 1}");
            }

            return objectNamesToMonitor;
        }


        /// <summary>
        /// Creates and starts a refresh list for the given objects, or with create false destroys
        /// the existing one. Creation is skipped when a list already exists, so the first list,
        /// with its period and callback, stays in effect until it is destroyed.
        /// </summary>
        protected void CreateRefreshList(bool create, IList<SigmaTekObject> objectsToMonitor,
        uint period, LasalDllWrapper.CB_RLADD_FUNCTYPE refreshListCallback) {
            lock (syncObjectWriteDataToSigmaTek) {
                Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}(create: {create})");

                if (create) {
                    if (!this.ocbNumRefreshList.HasValue) {
                        // The delegate is stored only when a new list is created, so it is the one
                        // the native list keeps.
                        this.refreshListCallbackManaged = refreshListCallback;
                        this.variableNames = new List<string>();

                        // The list is created from the TCP address rather than from ocbNum; a
                        // returned handle of 0 means it could not be created.
                        this.ocbNumRefreshList = LasalDllWrapper.LslRefreshListCreateExt(@"TCP:" + this.IPAddressAsString, 0, 0, 0, null,
                            refreshListCallback, callBackData, 10000U); // 10000 = 10 sec. address table buffer

                        var ocbNumRefreshListInt = this.ocbNumRefreshList.Value;

                        if (ocbNumRefreshListInt == 0) {
                            throw new SigmaTekException("Cannot monitor inputs etc.", ApplicationErrors.CannotCreateRefreshList);
                        }

                        LasalDllWrapper.SRLVarInfo srlVarInfo = new LasalDllWrapper.SRLVarInfo();

                        // Limits the extra diagnostic line about the list's online state to the
                        // first unrecognized object.
                        bool alreadyReportedIncorrectList = false;

                        for (int i = 0; i < objectsToMonitor.Count; i++) {
                            // FullName takes precedence; ObjectName is used only when FullName is
                            // null.
                            var name = objectsToMonitor[i].FullName ?? objectsToMonitor[i].ObjectName;
                            // Added before registration so the list index stays equal to the
                            // callback data even when registration fails: for objects A, B and C
                            // with B unknown, variableNames is A, B, C, and only data 0 and 2 are
                            // registered.
                            this.variableNames.Add(name);

                            try {
                                Check(LasalDllWrapper.LslRefreshListGetVarInfo(ocbNumRefreshListInt, name, ref srlVarInfo), ApplicationErrors.CannotCreateRefreshList, nameof(LasalDllWrapper.LslRefreshListGetVarInfo));
                                var callbackData = (uint)i;
                                Check(LasalDllWrapper.LslRefreshListAdd(
                                    ocbNumRefreshListInt, ref srlVarInfo, callbackData, period, (LasalDllWrapper.CpReflist)0x10000),
                                    ApplicationErrors.CannotCreateRefreshList, nameof(LasalDllWrapper.LslRefreshListAdd));
                            }
                            catch (SigmaTekException ex) {
                                Trace.WriteLine($"Object '{name}' is not recognized by '{this.AppliName}'");
                                if (!alreadyReportedIncorrectList) {
                                    Trace.WriteLine($"ocbNumRefreshListInt = {ocbNumRefreshListInt}, LslRefreshListIsOnline(ocbNumRefreshList) = {LasalDllWrapper.LslRefreshListIsOnline(ocbNumRefreshListInt)}");
                                    alreadyReportedIncorrectList = true;
                                }
                                // The failure is handled and the loop continues, so one unknown
                                // name does not stop the other objects from being monitored.
                                Utils.HandleException(ex, false);
                            }
                        }

                        // The list is started only after every object has been tried.
                        Check(LasalDllWrapper.LslRefreshListStart(ocbNumRefreshListInt, ((LasalDllWrapper.CpReflist)0x10000)), ApplicationErrors.CannotCreateRefreshList, nameof(LasalDllWrapper.LslRefreshListStart));
                    }
                }
                else {
                    // Releases the native list and clears the handle, so a later call with create
                    // true builds a new list.
                    if (this.ocbNumRefreshList != null) {
                        LasalDllWrapper.LslRefreshListDestroy(this.ocbNumRefreshList.Value);
                        this.ocbNumRefreshList = null;
                    }
                }
            }
        }

        /// <summary>
        /// Works like the overload above, but takes plain names and logs each unrecognized name
        /// without the extra list-state line.
        /// </summary>
        protected void CreateRefreshList(bool create, IList<string> objectNamesToMonitor,
            uint period, LasalDllWrapper.CB_RLADD_FUNCTYPE refreshListCallback) {
            lock (syncObjectWriteDataToSigmaTek) {
                Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}(create: {create})");

                if (create) {
                    if (!this.ocbNumRefreshList.HasValue) {
                        this.refreshListCallbackManaged = refreshListCallback;
                        this.variableNames = new List<string>();

                        this.ocbNumRefreshList = LasalDllWrapper.LslRefreshListCreateExt(@"TCP:" + this.IPAddressAsString, 0, 0, 0, null,
                            refreshListCallback, callBackData, 10000U); // 10000 = 10 sec. address table buffer

                        var ocbNumRefreshListInt = this.ocbNumRefreshList.Value;

                        if (ocbNumRefreshListInt == 0) {
                            throw new SigmaTekException("Cannot monitor inputs etc.", ApplicationErrors.CannotCreateRefreshList);
                        }

                        LasalDllWrapper.SRLVarInfo srlVarInfo = new LasalDllWrapper.SRLVarInfo();
                        for (int i = 0; i < objectNamesToMonitor.Count; i++) {
                            var name = objectNamesToMonitor[i];
                            this.variableNames.Add(name);

                            try {
                                Check(LasalDllWrapper.LslRefreshListGetVarInfo(ocbNumRefreshListInt, name, ref srlVarInfo), ApplicationErrors.CannotCreateRefreshList, nameof(LasalDllWrapper.LslRefreshListGetVarInfo));
                                var callbackData = (uint)i;
                                Check(LasalDllWrapper.LslRefreshListAdd(
                                    ocbNumRefreshListInt, ref srlVarInfo, callbackData, period, (LasalDllWrapper.CpReflist)0x10000),
                                    ApplicationErrors.CannotCreateRefreshList, nameof(LasalDllWrapper.LslRefreshListAdd));
                            }
                            catch (SigmaTekException ex) {
                                Trace.WriteLine($"Object '{name}' is not recognized by '{this.AppliName}'");
                                Utils.HandleException(ex, false);
                            }
                        }

                        Check(LasalDllWrapper.LslRefreshListStart(ocbNumRefreshListInt, ((LasalDllWrapper.CpReflist)0x10000)), ApplicationErrors.CannotCreateRefreshList, nameof(LasalDllWrapper.LslRefreshListStart));
                    }
                }
                else {
                    if (this.ocbNumRefreshList != null) {
                        LasalDllWrapper.LslRefreshListDestroy(this.ocbNumRefreshList.Value);
                        this.ocbNumRefreshList = null;
                    }
                }
            }
        }

        /// <summary>
        /// Writes only when the new value differs from the cached Value, and updates the cache
        /// after the write returns. A failed write therefore keeps the old value, and a later call
        /// with the same value tries again.
        /// </summary>
        public void UpdateServerChannel(SigmaTekObjectUInt sigmaTekObject, uint newValue) {

            if (sigmaTekObject.Value != newValue) {
                this.Write(sigmaTekObject, newValue, log: true);
                sigmaTekObject.Value = newValue;
            }
        }

        public void UpdateServerChannel(SigmaTekObjectInt sigmaTekObject, int newValue) {

            if (sigmaTekObject.Value != newValue) {
                // The int is sent as its 32-bit pattern in an unchecked context, e.g. -1 goes out
                // as 0xFFFFFFFF.
                this.Write(sigmaTekObject, (uint)newValue, log: true);
                sigmaTekObject.Value = newValue;
            }
        }

        /// <summary>
        /// Stores the handle in ocbNum as well as returning it; -1 from the library throws here,
        /// and other values are left to CheckOcbNum.
        /// </summary>
        protected int OcbOpen() {

            this.LogSend(TraceLevel.Verbose, Utils45.GetNameOfCallingFunction());

            this.ocbNum = LasalDllWrapper.OcbOpen();

            if (this.ocbNum == -1) {
                throw new SigmaTekException($"SigmaTek PLC ('{this.deviceName}') not connected? (ocbNum = {this.ocbNum})", ApplicationErrors.OcbNumError);
            }
            Trace.WriteLine($"SigmaTek: ocbNum = {this.ocbNum}");
            return this.ocbNum;
        }

        protected void OcbClose(int ocbNum) {

            this.LogSend(TraceLevel.Verbose, Utils45.GetNameOfCallingFunction());
            LasalDllWrapper.OcbClose(ocbNum);
        }

        /// <summary>
        /// Goes online with "TCP:&lt;ip&gt;", logging each failed attempt and retrying after half a
        /// second, then confirms the result with IsOnline.
        /// </summary>
        protected void OnlineH(int ocbNum, string ipAddress) {

            var szComm = $"TCP:{ipAddress}";
            this.LogSend(TraceLevel.Verbose, $"{Utils45.GetNameOfCallingFunction()}(ocbNum: {ocbNum}, szComm: {szComm})");

            const int maxTriesWhenConnecting = 1;
            int attempt = 0;

            while (true) {

                try {
                    Check(LasalDllWrapper.OnlineH(ocbNum, szComm, 0, 0, 0, 0), ApplicationErrors.CannotGetOnline, nameof(LasalDllWrapper.OnlineH));
                }
                catch (SigmaTekException ex) {
                    Trace.WriteLine("Error " + ((ApplicationErrors)ex.ErrorNumber));
                    // With maxTriesWhenConnecting = 1 the call is made at most twice: the first
                    // failure sets attempt to 1 and retries, and the second sets it to 2 and
                    // throws.
                    if (++attempt > maxTriesWhenConnecting) {
                        throw new SigmaTekNotConnectedException(
                            this.deviceName + " on '" + ipAddress + "' not connected or switched off",
                            ApplicationErrors.PLCNotConnected, ex)
                        {
                            Accumulate = true
                        };
                    }

                    Trace.WriteLine($"Retry attempt {attempt} of max {maxTriesWhenConnecting} times ...");
                    Thread.Sleep(TimeSpan.FromSeconds(0.5));
                    continue;
                }

                break;
            }

            // Even a successful call is verified, and IsOnline also updates the Online property; a
            // handle that is still not online throws.
            if (!this.IsOnline(ocbNum)) {
                throw new SigmaTekNotConnectedException(this.deviceName +
                                                        " on '" + ipAddress +
                                                        "' not connected or switched off") {Accumulate = true};
            }
        }


        /// <summary>
        /// Any exception from going offline is wrapped as a not-connected error with the
        /// PLCReportedError code.
        /// </summary>
        protected void OfflineH(int ocbNum) {

            this.LogSend(TraceLevel.Verbose, $"{Utils45.GetNameOfCallingFunction()}(ocbNum: {ocbNum})");

            try {
                LasalDllWrapper.OfflineH(ocbNum);
            }
            catch (Exception ex) {
                throw new SigmaTekNotConnectedException(this.deviceName + " disconnect failed"
                    , ApplicationErrors.PLCReportedError, ex);
            }
        }

        /// <summary>
        /// The state is returned only when the library reports success; otherwise Check throws with
        /// the CannotGetCpuStatus code.
        /// </summary>
        protected LasalDllWrapper.CpState GetCpuStatusH(int ocbNum) {
            LasalDllWrapper.CpState cpuState = default(LasalDllWrapper.CpState);
            Check(LasalDllWrapper.GetCpuStatusH(ocbNum, ref cpuState), ApplicationErrors.CannotGetCpuStatus, nameof(LasalDllWrapper.GetCpuStatusH));
            this.LogReceive(TraceLevel.Verbose, $"{Utils45.GetNameOfCallingFunction()}(): {cpuState}");
            return cpuState;
        }

        /// <summary>
        /// Queries the handle's online state and caches it in Online, which raises PropertyChanged
        /// when it changes.
        /// </summary>
        private bool IsOnline(int ocbNum)
        {
            this.Online = LasalDllWrapper.IsOnlineH(ocbNum);
            return this.Online;
        }


        /// <summary>
        /// This function retrieves the value of a data point on the PLC
        /// </summary>
        /// <param name="objectName">name of the variable or structure field, for example: "taskControl.variables.offsetX"</param>
        /// <param name="log"></param>
        /// <returns> value of specified object</returns>
        public uint ServerRead(string objectName, bool log = true) {
            // Holds the lock across reconnecting, resolving the address and reading, so no other
            // call can use the handle in between.
            lock (this.syncObjectWriteDataToSigmaTek) {
                this.LogSend($"{Utils45.GetNameOfCallingFunction()}('{objectName}')");

                this.CheckConnection();

                // Resolved through the per-instance cache, with retries; see GetServerAddress.
                uint address = this.GetServerAddress(objectName);

                uint uiData;
                if (!LasalDllWrapper.CallReadMethodOfServerH(this.ocbNum, out uiData, address)) {
                    throw new SigmaTekException($"Error while reading '{objectName}'", ApplicationErrors.ReadError);
                }

                if (log) {
                    // Logs both decimal and eight-digit hex, e.g. 255 as "255 (= 0x000000FF)".
                    this.LogReceive($"'{objectName}': {uiData} (= 0x{uiData:X08})");
                }

                return uiData;
            }
        }

        public void Write(SigmaTekObject sigmaTekObject, uint data, string description=null, bool log = true) {
            // Checked before taking the lock, so a disconnected instance fails without waiting for
            // other callers.
            if (!this.Connected) {
                throw new SigmaTekNotConnectedException(this.deviceName +
                                                        " on '" + this.IPAddressAsString +
                                                        "' not connected or switched off") {Accumulate = true};
            }

            lock (this.syncObjectWriteDataToSigmaTek) {
                this.CheckConnection();
                // Address 0 marks an object whose address has not been resolved, and writing to it
                // is refused.
                if (sigmaTekObject.Address == 0) {
                    throw new SigmaTekException(this.deviceName + ": Address for '" + sigmaTekObject.ObjectName
                                                + "' not yet resolved. Try to restart the Sigma application",
                        ApplicationErrors.AddressNotYetResolved);
                }

                // Shows data as signed and as hex, e.g. 0xFFFFFFFF logs as "-1 (= 0xFFFFFFFF)"; a
                // given description is appended inside the parentheses.
                var logMessage = description == null
                    ? $"'{sigmaTekObject.FullName}': {(int)data} (= 0x{data:X08})"
                    : $"'{sigmaTekObject.FullName}': {(int)data} (= 0x{data:X08} = {description})";

                if (log) {
                    this.LogSend(logMessage);
                }

                this.ServerWrite(sigmaTekObject.Address, data);
            }
        }

        /// <summary>
        /// Logs before locking, then resolves the name through the cached lookup and writes to that
        /// address.
        /// </summary>
        protected void ServerWrite(string objectName, uint data) {
            this.LogSend($"'{objectName}': {data}");

            lock (this.syncObjectWriteDataToSigmaTek) {
                uint address = this.GetServerAddress(objectName);

                this.ServerWrite(address, data);
            }
        }

        /// <summary>
        /// Tries up to three writes 50 ms apart, reconnecting first if needed. The loop ends early
        /// when the library sets accessDenied, which leads to AccessDeniedSigmaTekException;
        /// otherwise the third failure throws a write error.
        /// </summary>
        protected void ServerWrite(uint address, uint data) {
            const int maxAttempts = 3;
            bool accessDenied = false;

            if (!this.Connected) {
                throw new SigmaTekException("The requested PLC is not connected or does not run the right program", ApplicationErrors.WrongApplicationName);
            }

            int attemptNum = 0;

            do {
                this.CheckConnection();

                if (LasalDllWrapper.CallWriteMethodOfServerH(this.ocbNum, data, address, ref accessDenied)) {
                    return;
                }

                // Failures one and two set attemptNum to 1 and 2 and retry; the third sets it to 3
                // and throws, unless accessDenied has already ended the loop.
                if (++attemptNum >= maxAttempts) {
                    throw new SigmaTekException($"Error while writing to address '{address}'", ApplicationErrors.WriteError);
                }

                Thread.Sleep(TimeSpan.FromSeconds(0.05));

                Trace.WriteLine($"Retry no {attemptNum} calling 'CallWriteMethodOfServerH'");
            } while (!accessDenied);

            throw new AccessDeniedSigmaTekException($"Access denied error while writing to address '{address}'");
        }

        /// <summary>
        /// Any nonzero value reads as true.
        /// </summary>
        protected bool ReadDigitalInput(string objectName) {
            this.LogSend($"{Utils45.GetNameOfCallingFunction()}({objectName})");

            return this.ServerRead(objectName) != 0;
        }

        protected void WriteDigitalOutput(string objectName, bool value) {
            // true is written as 1 and false as 0.
            this.WriteIntegerOutput(objectName, value ? (uint)1 : 0);
        }

        protected void WriteIntegerOutput(string objectName, uint value) {
            this.LogSend($"{Utils45.GetNameOfCallingFunction()}({objectName}, {value})");

            this.ServerWrite(objectName, value);
        }

        /// <summary>
        /// Resolves the address with GetLasalIdH on every call, bypassing addressLookup and its
        /// retries, and throws a read error when the library reports failure.
        /// </summary>
        internal string ServerReadString(string objectName) {
            this.LogSend($"{Utils45.GetNameOfCallingFunction()}('{objectName}')");
            uint address = LasalDllWrapper.GetLasalIdH(this.ocbNum, objectName);

            string value;
            var status = LasalDllWrapper.ReadStringH(this.ocbNum, out value, address);
            if (!status) {
                throw new SigmaTekException($"Error while reading '{objectName}'", ApplicationErrors.ReadError);
            }
            this.LogReceive($"{objectName}: '{value}'");
            return value;
        }

        /// <summary>
        /// Values of 1 and above pass. -1 throws, while 0 and other values below 1 are only
        /// reported and the caller continues.
        /// </summary>
        protected static void CheckOcbNum(int ocbNum)
        {
            if (ocbNum < 1) {
                // ReSharper disable once ConvertIfStatementToSwitchStatement
                if (ocbNum == -1) {
                    throw new SigmaTekException("SigmaTek PLC not connected? (ocbNum = -1)", ApplicationErrors.ObjectNotFound);
                }
                else {
                    Utils.ReportError(new SigmaTekException("SigmaTek PLC not connected? (ocbNum = 0)", ApplicationErrors.ObjectNotFound));
                }
            }
        }

        /// <summary>
        /// Reconnects only when the handle is not online; OnlineH throws if reconnecting fails, so
        /// callers continue only with an online handle.
        /// </summary>
        private void CheckConnection() {
            if (!this.IsOnline(this.ocbNum)) {
                this.OnlineH(this.ocbNum, this.IPAddressAsString);
            }
        }

        /// <summary>
        /// TraceLevel values rise from Off to Verbose, so a message passes when its level is at or
        /// below the switch level; e.g. Verbose messages pass only when the switch is at Verbose.
        /// </summary>
        protected void LogSend(TraceLevel level, string msg) {
            if (level <= tslogPLCCommunication.Level) {
                this.LogSend(msg);
            }
        }

        /// <summary>
        /// Writes only when the switch level is Info or higher; "&gt;" marks data sent to the PLC.
        /// </summary>
        protected void LogSend(string msg) {
            if (tslogPLCCommunication.TraceInfo) {
                Trace.WriteLine(Utils.Timestamp + " > " + this.deviceName + "." + msg);
            }
        }

        public void LogReceive(TraceLevel level, string msg) {
            if (level <= tslogPLCCommunication.Level) {
                this.LogReceive(msg);
            }
        }

        /// <summary>
        /// Uses the same gate as LogSend; "&lt;" marks data received from the PLC.
        /// </summary>
        public void LogReceive(string msg) {
            if (tslogPLCCommunication.TraceInfo) {
                Trace.WriteLine(Utils.Timestamp + " < " + this.deviceName + "." + msg);
            }
        }

        /// <summary>
        /// On failure, reads the last error code recorded for the calling thread. A zero code gives
        /// an exception with msg alone. A code found in SigmaTekSpecificErrorMessage gets that
        /// text, and any other code gets the system message from Utils.FormatMessage. Every
        /// exception thrown here is marked Accumulate.
        /// </summary>
        private static void Check(bool succeeded, ApplicationErrors applicationError, string msg) {
            if (!succeeded) {
                // for some functions the error code is not automatically set to that reported by the
                // SigmaTek library; you have to call the function GetLastError(); this includes, most 
                // probably 'LslRefreshListGetVarInfo'
                int errorCode = Marshal.GetLastWin32Error();

                if (errorCode == 0) {
                    throw new SigmaTekException(msg, applicationError) {Accumulate = true};
                }

                string message = SigmaTekSpecificErrorMessage(errorCode);
                if (message == null) {
                    // it's not my error code; get the LastErrors message
                    message = Utils.FormatMessage(errorCode);
                }

                // The code is shown as eight hex digits, e.g. 0x20000011 appears as "20000011"
                // together with "A connection could not be established".
                throw new SigmaTekException($"SigmaTek fatal error {errorCode:X8}: '{msg}' ('{message}')", applicationError) {Accumulate = true};
            }
        }

        /// <summary>
        /// Maps the library's error codes to text; unknown codes return null, so Check falls back
        /// to the system message.
        /// </summary>
        private static string SigmaTekSpecificErrorMessage(int errorCode) {
            switch (errorCode)
            {
                case unchecked((int)0x20000001):
                    return "Access to the interface is denied";
                case unchecked((int)0x20000002):
                    return "No connection was opened when Online was called";
                case unchecked((int)0x20000003):
                    return "Online was called before the connection with the Offline call was completed";
                case unchecked((int)0x20000004):
                    return "The function does not support the interface";
                case unchecked((int)0x20000005):
                    return "The parameter is incorrect";
                case unchecked((int)0x20000006):
                    return "A write timeout is triggered";
                case unchecked((int)0x20000007):
                    return "A read timeout is triggered";
                case unchecked((int)0x20000008):
                    return "A send process has malfunctioned";
                case unchecked((int)0x20000009):
                    return "A read process has malfunctioned";
                case unchecked((int)0x2000000C):
                    return "An existing connection was made";
                case unchecked((int)0x2000000D):
                    return "A callback function indicates that a transfer should be aborted";
                case unchecked((int)0x2000000E):
                    return "The remote PLC shows an error message";
                case unchecked((int)0x2000000F):
                    return "A function was called that is not supported by the remote PLC";
                case unchecked((int)0x20000010):
                    return "An unknown general error has occurred";
                case unchecked((int)0x20000011):
                    return "A connection could not be established";
                case unchecked((int)0x20000012):
                    return "Unallowed function";
                case unchecked((int)0x20000013):
                    return "Timeout waiting for a specific CPU status";
                case unchecked((int)0x20000014):
                    return "No memory available";
                case unchecked((int)0x20000015):
                    return "Max. number of connections reached";
                case unchecked((int)0x20000016):
                    return "Invalid ocb number";
                case unchecked((int)0x20000017):
                    return "Invalid project status";
                case unchecked((int)0x20000018):
                    return "Buffer is too small";
                case unchecked((int)0x20000019):
                    return "Buffer is too small (2)";
                case unchecked((int)0x2000001A):
                    return "Incorrect RLB (RefreshListBlock)";
                case unchecked((int)0x2000001B):
                    return "The maximum length was exceeded";
                case unchecked((int)0x2000001C):
                    return "Incorrect variable type";
                case unchecked((int)0x2000001D):
                    return "Incorrect length";
                case unchecked((int)0x2000001F):
                    return "TxCommand failed ((1) CPU switched off, (2) cable disconnected, " +
                    "(3) IP has changed, (4) another reason for connection timeout)";
                default:
                    return null;
            }
        }

        #endregion

        #region GetServerAddress
        /// <summary>
        /// Retries lookups that fail with CannotFindAddressSigmaTekException, 20 ms apart, and
        /// turns the final failure into PLCBootErrorOrWrongFirmware; other exceptions pass through
        /// at once. With maxTries = 2 the lookup runs at most three times: failures set attempt to
        /// 1 and 2 and retry, and the third sets it to 3 and throws.
        /// </summary>
        protected internal uint GetServerAddress(string objectName) {

            const int maxTries = 2;
            uint address = 0;
            int attempt = 0;

            while(true) { 
                try {
                    address = this.GetServerAddressWitoutRetries(objectName);
                }
                catch (CannotFindAddressSigmaTekException ex) {

                    // probably the FW is transitioning or corrupted

                    if (++attempt > maxTries) {
                        throw new PLCBootErrorOrWrongFirmware(
                            "The PLC does not run the expected firmware (restart may solve boot error)", ex);
                    }

                    Utils.HandleExpectedException(ex, false);
                    Thread.Sleep(TimeSpan.FromMilliseconds(20));
                    continue;
                }
                break;
            }

            return address;
        }

        #region GetServerAddressWitoutRetries
        /// <summary>
        /// Reconnects if needed, then returns the cached address or asks the PLC for one. Because
        /// the value is unsigned, the check fails only for 0, and a failed name is not cached, so
        /// each retry asks the PLC again.
        /// </summary>
        private uint GetServerAddressWitoutRetries(string objectName) {
            this.CheckConnection();

            uint address;
            if (!addressLookup.TryGetValue(objectName, out address)) {

                address = LasalDllWrapper.GetLasalIdH(this.ocbNum, objectName);
                if (address <= 0) {
                    throw new CannotFindAddressSigmaTekException(
                        "No '" + objectName + "' in this PLC ('"
                        + this.deviceName + "' on '" + this.IPAddressAsString + "')");
                }

                addressLookup[objectName] = address;
            }

            return address;
        }
        #endregion
        #endregion

        /// <summary>
        /// Name-to-address cache for this instance; entries are only ever added, so each name is
        /// resolved on the PLC once per instance.
        /// </summary>
        private readonly Dictionary<string, uint> addressLookup = new Dictionary<string, uint>();

        #endregion

        #region IStoreFile Members

        /// <summary>
        /// Writes the identity values read by the public Initialize as three child elements, in a
        /// fixed order.
        /// </summary>
        public void ReportConfiguration(XmlWriter writer, PLC_Info plc_info) {
            writer.WriteElementString("AppliName", this.AppliName);
            writer.WriteElementString("SerialNumber", this.SerialNumber);
            writer.WriteElementString("ProjectRevision", this.ProjectRevision);
        }

        private const string directoryOnPlc = @"C:\"; // NOT LOWERCASE (C:\lslwork => lslwork\)

        public void WriteAllBytes(string key, byte[] bytes) {
            // The key is lowercased and placed directly under the PLC's C: root, e.g.
            // "Settings.XML" becomes "C:\settings.xml".
            string fileNameOnPlc = key.ToLower();
            string pathOnPlc = Path.Combine(directoryOnPlc, fileNameOnPlc);
            // fileNameOnPlc is supposed to be lower case already, but let's still do that
            this.WriteFile(pathOnPlc, bytes);
        }

        public byte[] ReadAllBytes(string key) {
            string fileNameOnPlc = key.ToLower();

            Utils.ReportProgress($"Loading '{key}' from {this.deviceName}");

            // Unlike WriteAllBytes, loading requires Connected before any PLC call is made.
            if (!this.Connected) {
                throw new SigmaTekNotConnectedException(this.deviceName + " not connected") {Accumulate = true};
            }

            string pathOnPlc = Path.Combine(directoryOnPlc, fileNameOnPlc);

            return this.ReadFile(pathOnPlc);
        }

        /// <summary>
        /// Saves the whole buffer in one call, without retry; any failure throws with the
        /// PLCSwitchedOff code and a message naming the path.
        /// </summary>
        internal void WriteFile(string pathOnPlc, byte[] bytes) {
            Utils.ReportProgress($"Saving '{pathOnPlc}' on {this.deviceName}");

            this.CheckConnection();

            var errorMessage = $"{this.deviceName}: Cannot save '{pathOnPlc}'. " +
                                 $"This happens when the {this.deviceName} is switched off";

            Check(LasalDllWrapper.FileSaveH(this.ocbNum, pathOnPlc, bytes, (uint)bytes.Length, null, 0), ApplicationErrors.PLCSwitchedOff, errorMessage);

            Utils.ReportProgress($"Saved '{pathOnPlc}' on {this.deviceName}");
        }

        /// <summary>
        /// Queries the file size first, allocates exactly that many bytes, then loads the file into
        /// the buffer. Up to two attempts are made, half a second apart; the second failure is
        /// rethrown as FileNotFoundException with the not-yet-configured explanation.
        /// </summary>
        internal byte[] ReadFile(string pathOnPlc) {
            this.CheckConnection();

            var errorMessage = $"{this.deviceName}: Cannot load '{pathOnPlc}'. "
                                 + "This happens on a new PLC that has not yet been configured ";

            const int maxAttempts = 2;
            int attempts = 0;

            do {
                try {
                    uint size = 0;
                    uint creationTime = 0;
                    uint changeTime = 0;
                    LasalDllWrapper.DDeAttribute ddeAttribute = default(LasalDllWrapper.DDeAttribute);
                    Check(LasalDllWrapper.FileInfoH(this.ocbNum,
                                    pathOnPlc,
                                    ref size, ref creationTime, ref changeTime, ref ddeAttribute),
                                ApplicationErrors.PlcNotYetConfigured,
                                errorMessage);

                    // A size of 0 yields an empty array, which is still passed to the load call.
                    byte[] bytes = new byte[size];

                    Check(LasalDllWrapper.FileLoadH(this.ocbNum, bytes,
                                pathOnPlc,
                                (uint)bytes.Length,
                                null, 0),
                                ApplicationErrors.PlcNotYetConfigured,
                                errorMessage);
                    Utils.ReportProgress($"Loaded '{pathOnPlc}' from {this.deviceName}");
                    return bytes;
                }
                catch (SigmaTekException ex) {

                    Utils.HandleExpectedException(ex, false);

                    if (++attempts >= maxAttempts) {
                        throw new FileNotFoundException(errorMessage, ex);
                    }

                    // After the first failure attempts is 1, so this logs "Attempt 2 of 2" before
                    // the final try.
                    Trace.WriteLine($"Attempt {1 + attempts} of {maxAttempts}");
                    Thread.Sleep(TimeSpan.FromSeconds(0.5));
                }
            }
            while (true);
        }

        #endregion

        #region IBackupFirmware Members

        #region SetFirmware()

        public void SetFirmware(IEnumerable<FileSpecifier> fileSpecifiers) {
            // Setting firmware through this interface always throws; RestoreFirmwareFromDirectory
            // is the internal way to write firmware files.
            throw new NotSupportedException();
        }
        #endregion

        #region GetFirmware()

        /// <summary>
        /// Lazy iterator: each firmware file is read from the PLC only when the caller advances to
        /// it, and a failed read throws during enumeration.
        /// </summary>
        public IEnumerable<FileSpecifier> GetFirmware() {

            foreach(var fileName in this.FirmwareFileNames) {
                var pathName = Path.Combine(this.DirectoryFirmware, fileName);
                yield return new FileSpecifier {
                    Name = fileName,
                    Bytes = this.ReadFile(pathName)
                };
            }
        }

        /// <summary>
        /// Writes only the top-level files of directory whose names exactly match a firmware file
        /// name; other files are skipped, and firmware files absent from the directory are not
        /// written.
        /// </summary>
        internal void RestoreFirmwareFromDirectory(string directory) {
            var filesOnDisk = Directory.GetFiles(directory);

            foreach(var filePathOnDisk in filesOnDisk) {
                var fileName = Path.GetFileName(filePathOnDisk);
                if (this.FirmwareFileNames.Contains(fileName)) {
                    var pathNameOnPlc = Path.Combine(this.DirectoryFirmware, fileName);
                    byte[] fileBytes = File.ReadAllBytes(filePathOnDisk);
                    this.WriteFile(pathNameOnPlc, fileBytes);
                }
            }
        }

        #endregion

        #endregion
    }
}
