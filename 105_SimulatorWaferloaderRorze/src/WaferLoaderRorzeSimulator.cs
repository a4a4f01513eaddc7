/*
 * Simulates the wafer-loader end of a carriage-return-terminated text protocol with a bond tester
 * called the Sigma, acting as the TCP client. Connect opens the socket and starts a background
 * listener. The listener rebuilds whole messages from the stream and routes each one by its first
 * character and an enum name. The parsers update change-notifying properties and signal wait
 * handles. The sending methods format '@' commands, and the multi-step sequences block on those
 * handles with per-step timeouts, so the listener must be running before any waiting send.
 * Connection settings persist in application settings, and an optional wafer table simulator is
 * told when a wafer enters or leaves the system.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using System.Windows;

using WELRORA.ControlWaferTableSimulator;
using WELRORA.Rorze.WaferLoader;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
 
namespace SimulatorWaferloaderRorze
{
    /// <summary>
    /// Each property setter raises its change notification only when the value really changes. Many
    /// of them are written from the listener's thread-pool thread, not from the thread that created
    /// the object.
    /// </summary>
    public class WaferLoaderRorzeSimulator : SimpleINotifyPropertyChangedImplementation, IWaferLoaderSimulator, ILaunchableSimulator, IDisposable
    {
        #region Properties

        #region from Simulator.Properties.Settings.Default

        /// <summary>
        /// Backed directly by application settings. A changed value is saved at once, so it
        /// survives restarts and is the address the next Connect uses.
        /// </summary>
        public string IPAddressAsString
        {
            get
            {
                return Properties.Settings.Default.IPAddress;
            }
            set
            {
                if (Properties.Settings.Default.IPAddress != value)
                {
                    Properties.Settings.Default.IPAddress = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("IPAddressAsString");
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the address: it is saved on change and read by Connect when
        /// the socket is opened.
        /// </summary>
        public int Port
        {
            get
            {
                return Properties.Settings.Default.Port;
            }
            set
            {
                if (Properties.Settings.Default.Port != value)
                {
                    Properties.Settings.Default.Port = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("Port");
                }
            }
        }
        #endregion

        #region TCP properties
        /// <summary>
        /// Holds null unless UseControlWaferTableSimulator was true when
        /// InitializeControlWaferTableSimulator last ran. The complete-sequence code checks for
        /// null before calling it.
        /// </summary>
        internal WELRORA.ControlWaferTableSimulator.ControlWaferTableSimulator controlWaferTableSimulator;

        /// <summary>
        /// Created anew by every Connect call. Dispose closes it and clears the reference.
        /// </summary>
        private TcpClient tcpClient;
        /// <summary>
        /// Network stream of the current connection. The listener reads from it and Send writes to
        /// it, so Connect must have run before anything is sent.
        /// </summary>
        private Stream stream;
        #endregion

        /// <summary>
        /// Appended to the recipe name when a downloaded recipe is written to disk, so recipe
        /// "Pull" becomes the file "Pull.autom".
        /// </summary>
        internal const string extensionRecipeFile = ".autom";

        /// <summary>
        /// Written by the listener thread and read by Send after waitSecondaryMessage fires. Send
        /// clears it before each write so that an older message cannot be returned as the reply.
        /// </summary>
        private string lastReplyMessageReceived;

        private bool _disposed;

        #region SigmaIsOnline ...
        private bool _sigmaIsOnline;

        /// <summary>
        /// Set true by Connect after the socket opens, and set false when the listener fails or the
        /// object is disposed.
        /// </summary>
        public bool SigmaIsOnline
        {
            get
            {
                return _sigmaIsOnline;
            }
            set
            {
                if (_sigmaIsOnline != value)
                {
                    _sigmaIsOnline = value;
                    OnPropertyChanged("SigmaIsOnline");
                    if (!value)
                    {
                        // A remote-online state cannot outlive the connection itself, so dropping
                        // offline also clears the remote flag and raises its notification.
                        SigmaIsOnlineRemote = false;
                    }
                }
            }
        }
        #endregion

        #region Recipes ...
        private List<Recipe> _recipes;

        /// <summary>
        /// Replaced as a whole by each recipe-list reply. The List itself raises no change events,
        /// so consumers only learn of new recipes through this property's notification.
        /// </summary>
        public List<Recipe> Recipes
        {
            get
            {
                return _recipes;
            }
            set
            {
                if (_recipes != value)
                {
                    _recipes = value;
                    OnPropertyChanged("Recipes");
                }
            }
        }
        #endregion

        #region WaferPresent ...
        private bool _waferPresent;

        public bool WaferPresent
        {
            get
            {
                return _waferPresent;
            }
            set
            {
                if (_waferPresent != value)
                {
                    _waferPresent = value;
                    OnPropertyChanged("WaferPresent");
                }
            }
        }
        #endregion

        #region Error ...
        private bool _error;

        public bool Error
        {
            get
            {
                return _error;
            }
            set
            {
                if (_error != value)
                {
                    _error = value;
                    OnPropertyChanged("Error");
                }
            }
        }
        #endregion

        #region SigmaIsOnlineRemote ..
        private bool _sigmaIsOnlineRemote;

        public bool SigmaIsOnlineRemote
        {
            get
            {
                return _sigmaIsOnlineRemote;
            }
            set
            {
                if (_sigmaIsOnlineRemote != value)
                {
                    _sigmaIsOnlineRemote = value;
                    OnPropertyChanged("SigmaIsOnlineRemote");
                }
            }
        }
        #endregion

        #region TesterStatus ...
        private TesterStatus _testerStatus;

        /// <summary>
        /// Filled from the numeric fourth field of a status reply or a $TesterStatus message, cast
        /// straight to the enum.
        /// </summary>
        public TesterStatus TesterStatus
        {
            get
            {
                return _testerStatus;
            }
            set
            {
                if (_testerStatus != value)
                {
                    _testerStatus = value;
                    OnPropertyChanged("TesterStatus");
                }
            }
        }
        #endregion

        #region ResultContent ...
        private string _resultContent;

        /// <summary>
        /// Cleared before a wafer is processed and filled from the third field of the
        /// $ProcessResult message. When it is still null, that result has not arrived.
        /// </summary>
        public string ResultContent
        {
            get
            {
                return _resultContent;
            }
            set
            {
                if (_resultContent != value)
                {
                    _resultContent = value;
                    OnPropertyChanged("ResultContent");
                }
            }
        }
        #endregion

        #region BondTesterType ...
        private string _bondTesterType;

        public string BondTesterType
        {
            get
            {
                return _bondTesterType;
            }
            set
            {
                if (_bondTesterType != value)
                {
                    _bondTesterType = value;
                    OnPropertyChanged("BondTesterType");
                }
            }
        }
        #endregion

        #region SoftwareVersionBondTester ...
        private string _softwareVersionBondTester;

        public string SoftwareVersionBondTester
        {
            get
            {
                return _softwareVersionBondTester;
            }
            set
            {
                if (_softwareVersionBondTester != value)
                {
                    _softwareVersionBondTester = value;
                    OnPropertyChanged("SoftwareVersionBondTester");
                }
            }
        }
        #endregion

        #region Last error message...
        private string _lastErrorMessage;

        public string LastErrorMessage
        {
            get
            {
                return _lastErrorMessage;
            }
            set
            {
                if (_lastErrorMessage != value)
                {
                    _lastErrorMessage = value;
                    OnPropertyChanged("LastErrorMessage");
                }
            }
        }
        #endregion

        #region AlarmMessage ...
        private string _alarmMessage;

        public string AlarmMessage
        {
            get
            {
                return _alarmMessage;
            }
            set
            {
                if (_alarmMessage != value)
                {
                    _alarmMessage = value;
                    OnPropertyChanged("AlarmMessage");
                }
            }
        }
        #endregion

        #region Errors ...
        private ObservableCollection<BaseError> _errors;
        /// <summary>
        /// New alarms are appended through the application dispatcher, because the listener that
        /// detects them runs on a background thread.
        /// </summary>
        public ObservableCollection<BaseError> Errors
        {
            get
            {
                return _errors;
            }
            set
            {
                if (_errors != value)
                {
                    _errors = value;
                    OnPropertyChanged("Errors");
                }
            }
        }
        #endregion

        #region VacuumDetected ...
        private bool _vacuumDetected;
        public bool VacuumDetected
        {
            get
            {
                return _vacuumDetected;
            }
            set
            {
                if (_vacuumDetected != value)
                {
                    _vacuumDetected = value;
                    OnPropertyChanged("VacuumDetected");
                }
            }
        }
        #endregion

        #region AnyWaferOnWorkholder ...
        private bool _anyWaferOnWorkholder;
        public bool AnyWaferOnWorkholder
        {
            get
            {
                return _anyWaferOnWorkholder;
            }
            set
            {
                if (_anyWaferOnWorkholder != value)
                {
                    _anyWaferOnWorkholder = value;
                    OnPropertyChanged("AnyWaferOnWorkholder");
                }
            }
        }
        #endregion

        #region WaferPinsDown ...
        private bool _waferPinsDown;

        public bool WaferPinsDown
        {
            get
            {
                return _waferPinsDown;
            }
            set
            {
                if (_waferPinsDown != value)
                {
                    _waferPinsDown = value;
                    OnPropertyChanged("WaferPinsDown");
                }
            }
        }
        #endregion

        #region WaferPinsUp ...
        private bool _waferPinsUp;
        public bool WaferPinsUp
        {
            get
            {
                return _waferPinsUp;
            }
            set
            {
                if (_waferPinsUp != value)
                {
                    _waferPinsUp = value;
                    OnPropertyChanged("WaferPinsUp");
                }
            }
        }
        #endregion

        #region NumberOfMethods ...
        private int _numberOfMethods;
        /// <summary>
        /// Taken from the fourth field of the get-parameters-for-all-methods reply.
        /// GetParametersAllMethods sends one follow-up command for each method counted here.
        /// </summary>
        public int NumberOfMethods
        {
            get
            {
                return _numberOfMethods;
            }
            set
            {
                if (_numberOfMethods != value)
                {
                    _numberOfMethods = value;
                    OnPropertyChanged("NumberOfMethods");
                }
            }
        }
        #endregion

        #region UseControlWaferTableSimulator ...
        /// <summary>
        /// The constructor reads this once. InitializeControlWaferTableSimulator checks it again,
        /// so calling that method after a change creates or drops the wafer table simulator.
        /// </summary>
        public bool UseControlWaferTableSimulator
        {
            get
            {
                return Properties.Settings.Default.UseControlWaferTableSimulator;
            }
            set
            {
                if (Properties.Settings.Default.UseControlWaferTableSimulator != value)
                {
                    Properties.Settings.Default.UseControlWaferTableSimulator = value;
                    OnPropertyChanged("UseControlWaferTableSimulator");
                    Properties.Settings.Default.Save();
                }
            }
        }
        #endregion
        #endregion

        #region ILaunchableSimulator
        #region UserControl
        public System.Windows.UIElement UserControl
        {
            get
            {
                // Builds a new view on every access, each bound to this same simulator instance.
                return new UserControlWaferLoaderSimulator(this);
            }
        }
        #endregion

        public string Name
        {
            get
            {
                // Uses the runtime type name, so a derived class reports its own name.
                return GetType().Name;
            }
        }
        #endregion

        #region Constructors and initializer
        /// <summary>
        /// Runs once per process, before the first instance, so the settings are upgraded and
        /// logged before any property reads them.
        /// </summary>
        static WaferLoaderRorzeSimulator()
        {
            UpgradeUserSettings();
        }

        public WaferLoaderRorzeSimulator()
        {
            Errors = new ObservableCollection<BaseError>();
            // The collection must exist before any alarm can arrive, so it is created ahead of the
            // optional simulator setup.
            if (UseControlWaferTableSimulator)
            {
                InitializeControlWaferTableSimulator();
            }
        }

        public void Initialize(System.Threading.CancellationToken cancellationToken)
        {
        }

        internal void InitializeControlWaferTableSimulator()
        {
            if (UseControlWaferTableSimulator)
            {
                controlWaferTableSimulator = new WELRORA.ControlWaferTableSimulator.ControlWaferTableSimulator();
                // The connection runs on a thread-pool task so that the constructor does not
                // block. A failure there is only reported, and the field stays assigned to the
                // unconnected object.
                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        controlWaferTableSimulator.Connect();
                        // Starts with both wafer sizes marked absent. The complete sequence then
                        // switches the 12-inch flag on before the put step and off before the get
                        // step.
                        controlWaferTableSimulator.Simulate08InchWaferInSystem(false);
                        controlWaferTableSimulator.Simulate12InchWaferInSystem(false);
                    }
                    catch (Exception exc)
                    {
                        WELRORA.UtilsManaged.Utils.HandleException(exc);
                        WELRORA.UtilsManaged.Utils.ReportProgress("Connection to wafer table simulator failed");
                    }
                });
            }
            else
            {
                controlWaferTableSimulator = null;
            }
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Used to decode incoming bytes and to encode outgoing commands.
        /// </summary>
        private Encoding encoding = WaferLoader.Encoding;
        /// <summary>
        /// Set by the listener whenever a message's second field is 1. The auto-reset events that
        /// follow are each set when their matching acknowledgement arrives. Because they are
        /// auto-reset, a successful WaitAny consumes the signal.
        /// </summary>
        private EventWaitHandle ErrorOccurred = new AutoResetEvent(false);
        private EventWaitHandle WaitReplyRecipeList = new AutoResetEvent(false);
        private EventWaitHandle WaitReplyPrepareToReceiveWafer = new AutoResetEvent(false);
        private EventWaitHandle WaitReplyPutWaferFinish = new AutoResetEvent(false);
        private EventWaitHandle WaitProcessFinish = new AutoResetEvent(false);
        private EventWaitHandle WaitReplyGetWaferFinish = new AutoResetEvent(false);
        private EventWaitHandle WaitReplyGetNumberOfMethods = new AutoResetEvent(false);

        /// <summary>
        /// Send waits on these three together with waitSecondaryMessage. Their order in that array
        /// fixes the meaning of the index WaitAny returns.
        /// </summary>
        private readonly EventWaitHandle eventDisposing = new AutoResetEvent(false);

        private readonly EventWaitHandle errorOccurred = new AutoResetEvent(false);

        /// <summary>
        /// A manual-reset event that stays signalled until the next Send resets it. The listener
        /// sets it for every received message except a BondTesterRequestStatus reply.
        /// </summary>
        private readonly EventWaitHandle waitSecondaryMessage = new ManualResetEvent(false);

        /// <summary>
        /// Timeout in seconds for a Send that waits for a reply.
        /// </summary>
        int T3 = 5;
        #endregion

        #region Methods
        #region Initialization


        private static void UpgradeUserSettings()
        {
            var simulatorSettings = Properties.Settings.Default;
            // ApplicationSettingsBase.Upgrade pulls in previously saved user settings. Clearing
            // the flag and saving makes this happen only on a run where the flag is still true.
            if (simulatorSettings.UpgradeSettings)
            {
                simulatorSettings.Upgrade();
                simulatorSettings.UpgradeSettings = false;
                simulatorSettings.Save();
            }
            // Logs the effective configuration once at startup, which helps trace connection
            // problems.
            Trace.WriteLine(string.Format("App.config ({0}):", simulatorSettings.GetType().FullName));
            Trace.WriteLine(GetAppConfig());
        }

        private static string GetAppConfig()
        {
            var simulatorSettings = Properties.Settings.Default;
            StringBuilder sb = new StringBuilder();
            // The -9 alignment pads each name on the right to nine characters. Longer names, such
            // as UseControlWaferTableSimulator, simply run past the column. String values are
            // quoted; booleans and numbers are not.
            sb.AppendLine(string.Format("{0,-9}: '{1}'", "IPAddress", simulatorSettings.IPAddress));
            sb.AppendLine(string.Format("{0,-9}: '{1}'", "Port", simulatorSettings.Port));
            sb.AppendLine(string.Format("{0,-9}: '{1}'", "LotID", simulatorSettings.LotID));
            sb.AppendLine(string.Format("{0,-9}: '{1}'", "WaferID", simulatorSettings.WaferID));
            sb.AppendLine(string.Format("{0,-9}: {1}", "UseControlWaferTableSimulator", simulatorSettings.UseControlWaferTableSimulator));
            sb.AppendLine(string.Format("{0,-9}: '{1}'", "DownloadDirectory", simulatorSettings.DownloadDirectory));
            sb.AppendLine(string.Format("{0,-9}: {1}", "PassWaferSize", simulatorSettings.PassWaferSize));
            sb.AppendLine(string.Format("{0,-9}: {1}", "WaferSize", simulatorSettings.WaferSize));
            return sb.ToString();
        }
        #endregion Intialization

        #region Dispose
        protected virtual void Dispose(bool disposing)
        {
            // Traces every call, including repeated ones, before the _disposed check.
            Trace.WriteLine(string.Format("{0}.{1}({2})", GetType().Name, Utils45.GetNameOfCallingFunction(), disposing));

            if (!_disposed)
            {
                if (disposing)
                {
                    controlWaferTableSimulator?.Dispose();
                    controlWaferTableSimulator = null;

                    // Closing the client ends the listener's blocking Read, which then leaves the
                    // loop or fails into Connect's catch.
                    if (tcpClient != null)
                    {
                        tcpClient.Close();
                        this.SigmaIsOnline = false;
                        this.tcpClient = null;

                        this.WaitReplyRecipeList?.Dispose();
                        this.WaitReplyPrepareToReceiveWafer?.Dispose();
                        this.WaitReplyPutWaferFinish?.Dispose();
                        this.WaitProcessFinish?.Dispose();
                        this.WaitReplyGetWaferFinish?.Dispose();
                        this.WaitReplyGetNumberOfMethods?.Dispose();
                    }
                    this.eventDisposing?.Dispose();
                    this.errorOccurred?.Dispose();
                    this.waitSecondaryMessage?.Dispose();
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the garbage collector that no finalization remains once managed cleanup is
            // done.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region TCP and TCP connection
        public System.Windows.UIElement GetUserControl()
        {
            return new UserControlWaferLoaderSimulator(this);
        }
        public void Connect()
        {
            // A new client on every call, so calling Connect twice replaces the client and stream
            // fields while the first listener still holds its own reads.
            tcpClient = new TcpClient();

            WELRORA.UtilsManaged.Utils.ReportProgress(string.Format("Connecting to WELRORA Sigma EFEM Equipment (port {0} at {1}) .....", Port, IPAddressAsString));
            // A blocking connect. A refused or unreachable endpoint throws here to the caller,
            // before the online flag or any task is touched.
            tcpClient.Connect(IPAddressAsString, Port);
            stream = tcpClient.GetStream();

            // Set before the listener starts, so the view shows online as soon as the socket is
            // open.
            SigmaIsOnline = true;

            // The listener runs until the peer closes the stream or Read throws. Parse errors
            // inside one read are caught inside the loop and do not end it.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    StartListening();
                }
                catch (Exception exc)
                {
                    // On a read failure the tester identity is cleared along with the online flag,
                    // since it was learned over this connection.
                    WELRORA.UtilsManaged.Utils.ReportProgress("Connection broken");
                    this.SigmaIsOnline = false;
                    this.BondTesterType = null;
                    this.SoftwareVersionBondTester = null;
                    WELRORA.UtilsManaged.Utils.HandleException(exc);
                }
            });

            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // The short delay gives the listener task time to start before the first
                    // request is written. Replies to these requests are processed asynchronously
                    // by the listener.
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.5));
                    // Request bondtester type
                    SendCommand(CommandFromWaferLoader.BondTesterRequestType, null, false);
                    // Request software version bondtester
                    SendCommand(CommandFromWaferLoader.BondTesterRequestSoftwareVersion, null, false);
                    // The status reply sets WaferPresent and TesterStatus. It does not signal
                    // waitSecondaryMessage.
                    SendCommand(CommandFromWaferLoader.BondTesterRequestStatus, null, false);
                }
                catch (Exception exc)
                {
                    WELRORA.UtilsManaged.Utils.HandleException(exc);
                }
            });
        }
        private void StartListening()
        {
            WELRORA.UtilsManaged.Utils.ReportProgress("Listening ...");
            // The 16 KB read buffer is reused by every read. The pending list carries an
            // incomplete message tail from one read to the next.
            var buffer = new byte[16 * 1024];
            var pending = new List<byte>();
            int length;
            // Read returns 0 when the Sigma closes the connection, which ends the loop without an
            // exception.
            while ((length = stream.Read(buffer, 0, buffer.Length)) != 0)
            {
                try
                {
                    // The received bytes are copied out because the 16 KB buffer is reused by the
                    // next read. Only complete messages, up to the last carriage return, are
                    // parsed; a trailing partial message waits for the next read.
                    pending.AddRange(buffer.Take(length));
                    // With pending bytes "A,0\rB,0", lastIndex is 3. "A,0\r" is parsed and "B,0"
                    // stays in pending until its carriage return arrives.
                    int lastIndex = pending.LastIndexOf((byte)'\r');
                    if (lastIndex < 0)
                    {
                        continue;
                    }
                    // The range includes the carriage return at lastIndex, so Parse always
                    // receives text ending in '\r'.
                    byte[] received = pending.GetRange(0, lastIndex + 1).ToArray();
                    pending.RemoveRange(0, lastIndex + 1);
                    Parse(received);
                }
                catch (RorzeSimulatorException exc)
                {
                    // Protocol-level format errors go through the expected-exception path. Any
                    // other failure, such as an unknown enum name or a non-numeric field, goes to
                    // the general handler below; either way listening continues.
                    WELRORA.UtilsManaged.Utils.HandleExpectedException(exc, true);
                }
                catch (Exception exc)
                {
                    WELRORA.UtilsManaged.Utils.HandleException(exc);
                }
            }
        }
        #endregion


        #region Parsing and sending messages
        private void Parse(byte[] bytes)
        {
            // One read can hold several messages separated by carriage returns, so the text is
            // split into single messages. The trailing carriage return is trimmed first so the
            // split gives no empty last element. A message cut across two reads is joined by the
            // listener before it reaches here.
            var receivedStrings = encoding.GetString(bytes).TrimEnd('\r').Split('\r');
            // An exception from one message leaves the loop, so the remaining messages of the same
            // read are not processed.
            foreach (var receivedString in receivedStrings)
            {
                LogReceive(receivedString);

                var singleMessage = receivedString.TrimEnd('\r');
                var receivedStringsOfMessage = singleMessage.Split(',');

                // Each message needs at least a name field and an error-flag field, for example
                // "$TesterStatus,0,1,2".
                if (receivedStringsOfMessage.Length < 2)
                {
                    throw new RorzeSimulatorException(string.Format("The string '{0}' is not a valid response", singleMessage));
                }
                // A non-numeric flag makes int.Parse throw and skips the message. A flag of 1
                // marks an error, and the optional third field holds its text.
                Error = int.Parse(receivedStringsOfMessage[1]) == 1;
                if (Error)
                {
                    // Wakes whichever sequence step is waiting, because ErrorOccurred is the first
                    // handle in each of those waits.
                    ErrorOccurred?.Set();
                    if (receivedStringsOfMessage.Length >= 3)
                    {
                        LastErrorMessage = receivedStringsOfMessage[2];
                    }
                    else
                    {
                        LastErrorMessage = "<Not specified>";
                    }
                }

                var messageString = receivedStringsOfMessage[0];
                // The first character gives the message kind, and the rest must match an enum
                // member name exactly. An empty first field makes the indexer throw.
                var orientationMessage = messageString[0];
                messageString = messageString.TrimStart(orientationMessage);
                // For example "#BondTesterRequestType" has the '#' removed by TrimStart and parses
                // as CommandFromWaferLoader.BondTesterRequestType. Any other leading character is
                // only logged and may still signal a waiting Send.
                if (orientationMessage == '#') // command
                {
                    var commandFromWaferLoader = (CommandFromWaferLoader)Enum.Parse(typeof(CommandFromWaferLoader), messageString);
                    Parse(commandFromWaferLoader, receivedStringsOfMessage);
                }
                else if (orientationMessage == '$')
                {
                    var messagesToWaferLoader = (MessagesToWaferLoader)Enum.Parse(typeof(MessagesToWaferLoader), messageString);
                    Parse(messagesToWaferLoader, receivedStringsOfMessage);
                }
                else if (orientationMessage == '@')
                {
                    var commandFromSigmaToWaferLoader = (CommandFromSigmaToWaferLoader)Enum.Parse(typeof(CommandFromSigmaToWaferLoader), messageString);
                    Parse(commandFromSigmaToWaferLoader, receivedStringsOfMessage);
                }
                // Unsolicited status replies are kept from answering a pending Send. Every other
                // message, including '$' notifications, counts as the reply, and its full text is
                // stored before the signal.
                if (receivedStringsOfMessage[0].Substring(1) != CommandFromWaferLoader.BondTesterRequestStatus.ToString())
                {
                    this.lastReplyMessageReceived = receivedString;
                    waitSecondaryMessage?.Set();
                }
            }
        }


        private void Parse(CommandFromWaferLoader acknowledgededCommandFromWaferLoader, string[] receivedStrings)
        {
            if (acknowledgededCommandFromWaferLoader != CommandFromWaferLoader.BondTesterRequestStatus)
            {
                // Status replies are left out of the progress log, so repeated status requests do
                // not flood it.
                WELRORA.UtilsManaged.Utils.ReportProgress(acknowledgededCommandFromWaferLoader.ToString());
            }

            // A non-zero flag throws here, after the outer Parse has already signalled
            // ErrorOccurred. This stops the switch, so no success handle is set for this
            // acknowledgement.
            var error = int.Parse(receivedStrings[1]);
            if (error != 0)
            {
                throw new ApplicationException(string.Format("Error in '{0}': '{1}'", acknowledgededCommandFromWaferLoader, receivedStrings[2]));
            }
            switch (acknowledgededCommandFromWaferLoader)
            {
                // Field 2 is 1 when a wafer is present. Field 3 is the numeric tester status.
                case CommandFromWaferLoader.BondTesterRequestStatus:
                    WaferPresent = int.Parse(receivedStrings[2]) == 1;
                    this.TesterStatus = (TesterStatus)int.Parse(receivedStrings[3]);
                    break;
                case CommandFromWaferLoader.BondTesterRequestType:
                    BondTesterType = receivedStrings[2];
                    WELRORA.UtilsManaged.Utils.ReportProgress(string.Format("BondTester Type = '{0}'", BondTesterType));
                    break;
                case CommandFromWaferLoader.BondTesterRequestSoftwareVersion:
                    SoftwareVersionBondTester = receivedStrings[2];
                    WELRORA.UtilsManaged.Utils.ReportProgress(string.Format("Software version BondTester = {0}", SoftwareVersionBondTester));
                    break;
                case CommandFromWaferLoader.BondTesterRequestAlarm:
                    // Alarm handling errors are caught here so that a bad alarm text cannot end
                    // processing of this message.
                    this.AlarmMessage = receivedStrings[2];
                    try
                    {
                        HandleAlarm(AlarmMessage);
                    }
                    catch (Exception exc)
                    {
                        WELRORA.UtilsManaged.Utils.HandleException(exc);
                    }
                    break;
                case CommandFromWaferLoader.BondTesterRequestRecipeList:
                    // The recipe list is stored before the handle is set, so a thread woken by
                    // WaitReplyRecipeList already sees the new Recipes.
                    this.Recipes = ParseRecipes(receivedStrings);
                    WaitReplyRecipeList?.Set();
                    WELRORA.UtilsManaged.Utils.ReportProgress("Recipes received");
                    break;
                case CommandFromWaferLoader.BondTesterPrepareToReceiveWafer:
                    WaitReplyPrepareToReceiveWafer?.Set();
                    WELRORA.UtilsManaged.Utils.ReportProgress("The Sigma is ready to receive the wafer");
                    break;
                case CommandFromWaferLoader.BondTesterPutWaferFinish:
                    WaitReplyPutWaferFinish?.Set();
                    WELRORA.UtilsManaged.Utils.ReportProgress("The Sigma has received the wafer");
                    break;
                // Only progress is reported here. The step waiting on WaitProcessFinish is
                // released later by the $ProcessResult message.
                case CommandFromWaferLoader.BondTesterProcessWaferFinish:
                    WELRORA.UtilsManaged.Utils.ReportProgress("The Sigma is processing the wafer");
                    break;
                case CommandFromWaferLoader.BondTesterGetWaferFinish:
                    WaitReplyGetWaferFinish?.Set();
                    WELRORA.UtilsManaged.Utils.ReportProgress("Wafer loader has collected the wafer from the Sigma");
                    break;
                case CommandFromWaferLoader.BondTesterUnloadWaferFinish:
                    WELRORA.UtilsManaged.Utils.ReportProgress("The Sigma has processed UnloadWafer and is ready to let the wafer loader collect the wafer");
                    break;
                // Fields 2 to 5 are, in order: vacuum, wafer on workholder, pins down and pins up,
                // each true only when the value is 1. $BondTesterStatus uses the same layout.
                case CommandFromWaferLoader.BondTesterRequestIO:
                    VacuumDetected = int.Parse(receivedStrings[2]) == 1;
                    AnyWaferOnWorkholder = int.Parse(receivedStrings[3]) == 1;
                    WaferPinsDown = int.Parse(receivedStrings[4]) == 1;
                    WaferPinsUp = int.Parse(receivedStrings[5]) == 1;
                    break;
                case CommandFromWaferLoader.BondTesterRequestGetParametersAllMethods:
                    // The method count is read from field 3, not field 2. It is stored before the
                    // handle is set so the waiting caller loops over the new count.
                    NumberOfMethods = int.Parse(receivedStrings[3]);
                    WaitReplyGetNumberOfMethods?.Set();
                    break;
                // These acknowledgements need no state change. The outer Parse has already handled
                // their error flag and the reply signal.
                case CommandFromWaferLoader.BondTesterRequestRecipeListStringList:
                case CommandFromWaferLoader.BondTesterProcessWaferManually:
                case CommandFromWaferLoader.BondTesterDeleteRecipe:
                case CommandFromWaferLoader.BondTesterDeleteAllRecipes:
                case CommandFromWaferLoader.BondTesterDownloadRecipe:
                case CommandFromWaferLoader.BondTesterUploadRecipe:
                case CommandFromWaferLoader.BondTesterHoldWaferToLiftingPins:
                case CommandFromWaferLoader.BondTesterHoldWaferToWorkHolder:
                case CommandFromWaferLoader.BondTesterEjectWaferLiftingPins:
                case CommandFromWaferLoader.BondTesterProcessWaferAutomatically:
                case CommandFromWaferLoader.BondTesterRequestGetParameters:
                case CommandFromWaferLoader.BondTesterResponseNumberOfMethods:
                case CommandFromWaferLoader.BondTesterStoreSetting:
                    break;
                default:
                    // Reached only by enum values not listed above, so a new command must be added
                    // to this switch to be accepted.
                    throw new ApplicationException(string.Format("'{0}': not recognized as (the acknowledge of) a command that the Rorze wafer loader could have sent to the Sigma", acknowledgededCommandFromWaferLoader));
            }
        }
        private void Parse(MessagesToWaferLoader messagesToWaferLoader, string[] receivedStrings)
        {
            switch (messagesToWaferLoader)
            {
                case MessagesToWaferLoader.TesterStatus:
                    WaferPresent = int.Parse(receivedStrings[2]) != 0;
                    this.TesterStatus = (TesterStatus)int.Parse(receivedStrings[3]);
                    // An alarm-interlock status triggers an alarm request without waiting. The
                    // reply's text then arrives through the BondTesterRequestAlarm case.
                    if (this.TesterStatus == TesterStatus.AlarmInterlock)
                    {
                        SendCommand(CommandFromWaferLoader.BondTesterRequestAlarm);
                    }
                    break;
                case MessagesToWaferLoader.ProcessResult:
                    // The result text is stored before the handle is set, so the sequence sees it
                    // once WaitProcessFinish fires.
                    ResultContent = receivedStrings[2];
                    this.WaitProcessFinish?.Set();
                    WELRORA.UtilsManaged.Utils.ReportProgress(string.Format("Wafer has been processed. Result: '{0}'", ResultContent));
                    break;
                case MessagesToWaferLoader.BondtesterOnlineRemote:
                    // Any non-zero value counts as online here.
                    SigmaIsOnlineRemote = int.Parse(receivedStrings[2]) != 0;
                    break;
                case MessagesToWaferLoader.BondTesterStatus:
                    VacuumDetected = int.Parse(receivedStrings[2]) == 1;
                    AnyWaferOnWorkholder = int.Parse(receivedStrings[3]) == 1;
                    WaferPinsDown = int.Parse(receivedStrings[4]) == 1;
                    WaferPinsUp = int.Parse(receivedStrings[5]) == 1;
                    break;
                case MessagesToWaferLoader.ProcessStart:
                case MessagesToWaferLoader.BondtesterOnline:
                case MessagesToWaferLoader.Alarm:
                    break;
                default:
                    throw new ApplicationException(string.Format("'{0}': not recognized as a message that the Sigma could send to the Rorze wafer loader", messagesToWaferLoader));
            }
        }
        private void Parse(CommandFromSigmaToWaferLoader commandFromSigmaToWaferLoader, string[] receivedStrings)
        {
            WELRORA.UtilsManaged.Utils.ReportProgress(commandFromSigmaToWaferLoader.ToString());
            switch (commandFromSigmaToWaferLoader)
            {
                case CommandFromSigmaToWaferLoader.RequestAssemblyName:
                    // Replies go out with the '#' prefix and carry the entry assembly's name or
                    // version as the third field.
                    SendReply(commandFromSigmaToWaferLoader, WELRORA.UtilsManaged.Utils.GetEntryAssemblyName());
                    break;
                case CommandFromSigmaToWaferLoader.RequestAssemblyVersion:
                    SendReply(commandFromSigmaToWaferLoader, WELRORA.UtilsManaged.Utils.GetEntryAssemblyVersion());
                    break;
                default:
                    throw new ApplicationException(string.Format("'{0}': not recognized as a command that the Sigma could send to the Rorze wafer loader", commandFromSigmaToWaferLoader));
            }
        }

        private static List<Recipe> ParseRecipes(string[] receivedStrings)
        {
            // Two fields or fewer means no recipe names follow the name field and the flag field.
            if (receivedStrings.Length <= 2)
            {
                throw new ApplicationException(string.Format("The string '{0}' does not seem a valid response with messages", string.Join(",", receivedStrings)));
            }
            List<Recipe> recipes = new List<Recipe>();
            for (int ir = 2; ir < receivedStrings.Length; ir++)
            {
                // Indexes start at 1. For "#BondTesterRequestRecipeList,0,A,B" the result is A
                // with index 1 and B with index 2.
                recipes.Add(new Recipe() { Index = ir - 1, Name = receivedStrings[ir] });
            }
            return recipes;
        }

        internal void DownloadRecipeToHost(string recipeName)
        {
            Trace.WriteLine(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction(), recipeName));
            // Waits up to T3 seconds for the next non-status message and splits it. Field 2
            // carries the recipe bytes as Base64.
            var receivedStrings = SendCommand(CommandFromWaferLoader.BondTesterDownloadRecipe, recipeName, true).Split(',');
            if (receivedStrings[1] != "0")
            {
                throw new RorzeSimulatorException(string.Format("The bond tester indicates an error while processing '{0}'", CommandFromWaferLoader.BondTesterDownloadRecipe));
            }
            // Convert.FromBase64String throws FormatException on malformed text, and that
            // propagates to the caller before anything is written to disk.
            var encodedBytes = Convert.FromBase64String(receivedStrings[2]);
            HandleDownloadedRecipe(recipeName, encodedBytes);
        }

        private void HandleDownloadedRecipe(string recipeName, byte[] bytes)
        {
            var downloadDirectory = Properties.Settings.Default.DownloadDirectory;
            // The download directory from settings is created on demand, and missing parent
            // folders are created with it.
            if (!Directory.Exists(downloadDirectory))
            {
                Directory.CreateDirectory(downloadDirectory);
            }
            var downloadRecipeFileName = Path.Combine(downloadDirectory, recipeName + extensionRecipeFile);

            WELRORA.UtilsManaged.Utils.ReportProgress(string.Format("Saving '{0}' to '{1}' ...", recipeName, downloadDirectory));
            // File.WriteAllBytes replaces any existing file of the same name.
            File.WriteAllBytes(downloadRecipeFileName, bytes);
            WELRORA.UtilsManaged.Utils.ReportProgress(string.Format("Saved '{0}' to '{1}'", recipeName, downloadDirectory));
        }

        internal void UploadRecipeToTool(string recipeFileName, byte[] bytes)
        {
            Trace.WriteLine(string.Format("{0}('{1}', {2} [bytes])", Utils45.GetNameOfCallingFunction(), recipeFileName, bytes.Length));
            // Only the bare file name is sent, so "C:\\r\\Pull.autom" is uploaded as "Pull".
            var recipeName = Path.GetFileNameWithoutExtension(recipeFileName);
            bool addInterlocks = false;
            StringBuilder sb = new StringBuilder();
            sb.Append('@');
            sb.Append(CommandFromWaferLoader.BondTesterUploadRecipe.ToString());
            sb.Append(',');
            // Builds the same layout as SendCommand, "@name,flag,recipe,base64", and sends it
            // without waiting, so any error only shows up asynchronously through the listener.
            sb.Append(WaferLoader.BoolToRorze(addInterlocks));
            sb.Append(',');
            sb.Append(recipeName);
            sb.Append(',');
            sb.Append(Convert.ToBase64String(bytes));

            // Send appends the terminating carriage return.
            Send(sb.ToString());
        }

        internal void DeleteRecipe(string recipeName)
        {
            Trace.WriteLine(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction(), recipeName));
            // Sends without waiting. The acknowledgement lands in the parser's no-op case, and
            // only its error flag has an effect.
            SendCommand(CommandFromWaferLoader.BondTesterDeleteRecipe, recipeName);
        }

        internal void DeleteAllRecipes()
        {
            Trace.WriteLine(string.Format("{0}()", Utils45.GetNameOfCallingFunction()));
            SendCommand(CommandFromWaferLoader.BondTesterDeleteAllRecipes);
        }

        internal string SendCommand(CommandFromWaferLoader commandFromWaferLoader, string message = null, bool wait = false)
        {
            bool addInterlocks = false;
            // Only wait=true blocks for a reply and returns it. Otherwise the result is null.
            return Send(string.Format("{0}{1},{2}{3}", '@', commandFromWaferLoader.ToString(), WaferLoader.BoolToRorze(addInterlocks), message == null ? "" : "," + message), wait);
        }

        internal void SendReply(CommandFromSigmaToWaferLoader commandFromSigmaToWaferLoader, string message = null)
        {
            bool addInterlocks = false;
            // Same layout as SendCommand but with the '#' prefix, used to answer '@' commands that
            // come from the Sigma.
            Send(string.Format("{0}{1},{2}{3}", '#', commandFromSigmaToWaferLoader.ToString(), WaferLoader.BoolToRorze(addInterlocks), message == null ? "" : "," + message));
        }


        private string Send(string completeString, bool wait = false)
        {
            LogSend(completeString);
            var bytes = encoding.GetBytes(completeString + '\r');
            // Resetting the reply state before writing makes sure a message that arrived earlier
            // cannot satisfy this wait. Doing it after the write could lose a fast reply.
            this.waitSecondaryMessage.Reset();
            this.lastReplyMessageReceived = null;
            stream.Write(bytes, 0, bytes.Length);
            if (wait)
            {
                int handle;
                WaitHandle[] handles = new EventWaitHandle[] { waitSecondaryMessage, this.eventDisposing, this.errorOccurred };
                // WaitAny returns the index of the first signalled handle in array order, or
                // WaitHandle.WaitTimeout after T3 seconds.
                handle = WaitHandle.WaitAny(handles, TimeSpan.FromSeconds(this.T3));
                switch (handle)
                {
                    case 0:
                        // This is the whole raw message text, without the carriage return, as
                        // stored by the listener.
                        return this.lastReplyMessageReceived;
                    case 1:
                        throw new RorzeSimulatorException(string.Format("Disposing while waiting for answer to '{0}'", completeString));
                    case 2:
                        throw new RorzeSimulatorException(string.Format("Error while waiting for answer to '{0}'", completeString));
                    case WaitHandle.WaitTimeout:
                        throw new RorzeSimulatorException(string.Format("Timeout while waiting for answer to '{0}'", completeString));
                    default:
                        throw new RorzeSimulatorException(string.Format("Handle {0} while waiting for answer to '{1}'", handle, completeString));
                }
            }
            return null;
        }

        private static string ProcessWaferParametersToString(bool manually, string recipeName, string waferId, string lotId, bool passWaferSize, int waferSize)
        {
            // Manual mode sends only "M". Automatic mode sends, for example, "A,Pull,W1,L1" or,
            // when the size is passed, "A,Pull,W1,L1,300".
            if (manually)
            {
                return "M";
            }
            if (passWaferSize)
            {
                return string.Format("A,{0},{1},{2},{3}", recipeName, waferId, lotId, waferSize);
            }
            return string.Format("A,{0},{1},{2}", recipeName, waferId, lotId);
        }

        internal void SendGetParameters(string recipeName)
        {
            // Asks for four named parameters of the recipe without waiting. The acknowledgement
            // only passes through the parser's error check.
            SendCommand(CommandFromWaferLoader.BondTesterRequestGetParameters, string.Format("{0},TestDistance,TestSpeed,PullHeight,TweezerForce", recipeName));
        }

        internal void GetParametersAllMethods(string recipeName)
        {
            // Both events are reset before sending so that stale signals do not pass for this
            // request's reply.
            ErrorOccurred.Reset();
            WaitReplyGetNumberOfMethods.Reset();
            SendCommand(CommandFromWaferLoader.BondTesterRequestGetParametersAllMethods, string.Format("{0}", recipeName));
            int handle;
            WaitHandle[] waitHandles = new EventWaitHandle[] { ErrorOccurred, WaitReplyGetNumberOfMethods };
            // Allows one second for the method count. A timeout or an error reply throws in
            // CheckHandle before any follow-up is sent.
            handle = WaitHandle.WaitAny(waitHandles, TimeSpan.FromSeconds(1.0));
            CheckHandle(handle, CommandFromWaferLoader.BondTesterRequestGetParametersAllMethods.ToString());
            // Methods are numbered from 1, so a count of 3 sends follow-ups for methods 1, 2 and
            // 3.
            for (int i = 0; i < NumberOfMethods; i++)
            {
                SendCommand(CommandFromWaferLoader.BondTesterResponseNumberOfMethods, string.Format("{0},TestDistance,TestSpeed,PullHeight,TweezerForce", 1 + i));
            }

        }


        internal void SendProcessWafer(bool manually, string recipeName, string waferId, string lotId, bool passWaferSize, int waferSize)
        {
            // Clearing the result first means a later non-null ResultContent belongs to this run.
            ResultContent = null;
            SendCommand(CommandFromWaferLoader.BondTesterProcessWaferFinish, ProcessWaferParametersToString(manually, recipeName, waferId, lotId, passWaferSize, waferSize));
        }

        internal void SendStoreRecipe(string fileName, Recipe recipe)
        {
            // Sends the target file name and the recipe name, in that order, without waiting.
            SendCommand(CommandFromWaferLoader.BondTesterStoreSetting, string.Format("{0},{1}", fileName, recipe.Name));
        }

        internal void SendHoldWaferToLiftingPins(bool hold, bool check)
        {
            // Both flags go through the same boolean encoding as the interlock flag.
            SendCommand(CommandFromWaferLoader.BondTesterHoldWaferToLiftingPins, string.Format("{0},{1}", WaferLoader.BoolToRorze(hold), WaferLoader.BoolToRorze(check)));
        }

        internal void SendHoldWaferToWorkHolder(bool hold, bool check)
        {
            SendCommand(CommandFromWaferLoader.BondTesterHoldWaferToWorkHolder, string.Format("{0},{1}", WaferLoader.BoolToRorze(hold), WaferLoader.BoolToRorze(check)));
        }


        internal void SendEjectWaferLiftingPins(bool eject, bool check)
        {
            SendCommand(CommandFromWaferLoader.BondTesterEjectWaferLiftingPins, string.Format("{0},{1}", WaferLoader.BoolToRorze(eject), WaferLoader.BoolToRorze(check)));
        }

        internal void SendRequestIOStatus()
        {
            // The reply's four I/O flags are applied to the properties by the parser.
            SendCommand(CommandFromWaferLoader.BondTesterRequestIO);
        }

        /// <summary>
        /// Runs the whole wafer cycle in a fixed order: recipe list, prepare, put, process, status,
        /// get. Each step waits for its own acknowledgement or an error, with timeouts of 5, 7, 30,
        /// 120 and 5 seconds. It blocks the calling thread and must not run on the listener thread,
        /// which has to deliver the signals.
        /// </summary>
        internal void SendCompleteSequence(bool manually, Recipe recipe, string waferId, string lotId, bool passWaferSize, int waferSize)
        {
            WELRORA.UtilsManaged.Utils.ReportProgress("");
            this.ResultContent = null;
            // ErrorOccurred is reset once here. Any error-flagged message after this point, even
            // one unrelated to the current step, fails the step that is waiting.
            ErrorOccurred.Reset();
            
            var command = CommandFromWaferLoader.BondTesterRequestRecipeList;
            var waitHandle = WaitReplyRecipeList;
            // Each step resets its handle before sending, so only an acknowledgement to this send
            // can release it.
            waitHandle.Reset();
            SendCommand(command);
            int handle;
            WaitHandle[] waitHandles = new EventWaitHandle[] { ErrorOccurred, waitHandle };
            handle = WaitHandle.WaitAny(waitHandles, TimeSpan.FromSeconds(5));
            CheckHandle(handle, command.ToString());

            command = CommandFromWaferLoader.BondTesterPrepareToReceiveWafer;
            waitHandle = WaitReplyPrepareToReceiveWafer;
            waitHandle.Reset();
            SendCommand(command);
            waitHandles = new EventWaitHandle[] { ErrorOccurred, waitHandle };
            handle = WaitHandle.WaitAny(waitHandles, TimeSpan.FromSeconds(7));
            CheckHandle(handle, command.ToString());

            command = CommandFromWaferLoader.BondTesterPutWaferFinish;
            waitHandle = WaitReplyPutWaferFinish;
            // The wafer table simulator is told a 12-inch wafer is in the system before the put,
            // so the tester can see it while taking the wafer.
            if (controlWaferTableSimulator != null)
            {
                controlWaferTableSimulator.Simulate12InchWaferInSystem(true);
            }
            waitHandle.Reset();
            SendCommand(command);
            waitHandles = new EventWaitHandle[] { ErrorOccurred, waitHandle };
            handle = WaitHandle.WaitAny(waitHandles, TimeSpan.FromSeconds(30));
            CheckHandle(handle, command.ToString());

            command = CommandFromWaferLoader.BondTesterProcessWaferFinish;
            waitHandle = WaitProcessFinish;
            waitHandle.Reset();
            // Processing is started through SendProcessWafer. The step completes on
            // $ProcessResult, not on the command's acknowledgement.
            SendProcessWafer(manually, recipe.Name, waferId, lotId, passWaferSize, waferSize);
            waitHandles = new EventWaitHandle[] { ErrorOccurred, waitHandle };
            handle = WaitHandle.WaitAny(waitHandles, TimeSpan.FromSeconds(120));
            CheckHandle(handle, command.ToString());

            // Requests status without waiting. The reply refreshes WaferPresent and TesterStatus
            // asynchronously.
            UpdateStatus();

            command = CommandFromWaferLoader.BondTesterGetWaferFinish;
            waitHandle = WaitReplyGetWaferFinish;
            // The wafer is marked absent before the get, which matches the wafer leaving the
            // system.
            if (controlWaferTableSimulator != null)
            {
                controlWaferTableSimulator.Simulate12InchWaferInSystem(false); 
            }
            waitHandle.Reset();
            SendCommand(command);
            waitHandles = new EventWaitHandle[] { ErrorOccurred, waitHandle };
            handle = WaitHandle.WaitAny(waitHandles, TimeSpan.FromSeconds(5));
            CheckHandle(handle, command.ToString());
        }

        private void CheckHandle(int handle, string command)
        {
            // Each caller places ErrorOccurred first, so index 0 means an error reply and its text
            // comes from LastErrorMessage. Index 1 is the awaited acknowledgement and passes.
            if (handle < 1)
            {
                if (handle == 0)
                {
                    throw new RorzeSimulatorException(string.Format("error '{0}' in {1}", LastErrorMessage, command));
                }
                throw new RorzeSimulatorException(string.Format("error in {0}, handle = {1}", command, handle));
            }

            // WaitHandle.WaitTimeout is 258, so it falls past the first check and is reported as a
            // timeout.
            if (handle == WaitHandle.WaitTimeout)
            {
                throw new RorzeSimulatorException(string.Format("timeout in {0}", command));
            }
        }
        private void HandleAlarm(string alarmMessage)
        {
            // The tester reports "no alarm" as an alarm text too, so that text is not added to the
            // error list.
            if (!alarmMessage.Contains("Code 0.0: <No alarm>"))
            {
                // InvokeAsync queues the add without blocking the listener. Any failure in the add
                // is handled on the dispatcher thread.
                System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        Errors.Add(new BaseError() { TimeStamp = DateTime.Now, ErrorString = alarmMessage });
                    }
                    catch (Exception exc)
                    {
                        WELRORA.UtilsManaged.Utils.HandleException(exc);
                    }
                });
            }
        }
        private static void LogSend(string msg)
        {
            // ">" marks outgoing messages and "<" marks incoming ones, each with a timestamp, in
            // the trace log.
            Trace.WriteLine(WELRORA.UtilsManaged.Utils.Timestamp + " > Sigma." + msg.TrimEnd('\r'));
        }

        private static void LogReceive(string msg)
        {
            Trace.WriteLine(WELRORA.UtilsManaged.Utils.Timestamp + " < Sigma." + msg);
        }
        #endregion

        public void UpdateStatus()
        {
            // Sends without waiting. The reply updates the properties but never releases a pending
            // Send.
            SendCommand(CommandFromWaferLoader.BondTesterRequestStatus);
        }
        #endregion
    }
}
