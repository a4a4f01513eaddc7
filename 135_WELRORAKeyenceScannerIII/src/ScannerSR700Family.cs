/*
 * Drives a Keyence barcode scanner over TCP: Initialize opens a command socket, and optionally a
 * data socket, starts a background reader on each, and asks the unit for its type and MAC address.
 * Commands go out as ASCII names ended by a carriage return. SendCommand records each command in
 * LastKeyenceCommand, then blocks on a static ManualResetEvent that the reader thread sets after
 * each chunk it receives. The reader parses replies against that last command and fills LastError,
 * MACAddress, UnitType, UnitVersion, ScannerType or ScannedBarcode. Connection settings live in
 * the application Settings and are saved on each change, and Disconnect or Dispose tears the
 * sockets and the event down.
 */
namespace WELRORA.Keyence.ScannerIII
{
    using Properties;
    using SigmaInterfaces;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml;
    using UtilsManaged;
    using UtilsManaged45;

    public class ScannerSR700Family : SimpleINotifyPropertyChangedImplementation, IBarcodeScannerMef, IPeripheral, ISupportsSanityCheck, ISupportsReportConfiguration, ISupportsGetOverView, ILaunchableAssemblyBase, IBarcodeScanner, ILaunchableAssembly, IHasUIElementForStatusbar, IDisposable
    {
        #region Fields

        #region Private

        /// <summary>
        /// Set by StartScanning to the host passed in.
        /// </summary>
        private IBarcodeHost barcodeHost;

        /// <summary>
        /// Static, so one event is shared by every instance. Initialize creates it, the reader
        /// thread signals it after each received chunk, and Disconnect disposes and nulls it. While
        /// it is null, SendCommand sends nothing.
        /// </summary>
        private static ManualResetEvent _receiveDone;

        private bool _connected;
        private string _lastError;
        private string _lastResponse;
        private string _macAddress;
        private string _scannedBarcode;
        private Stream _commandStream;
        private TcpClient _commandTcpClient;
        private Stream _dataStream;
        private TcpClient _dataTcpClient;
        private KeyenceCommandEnum _lastKeyenceCommand;
        private string _unitType;
        private string _unitVersion;
        private GenericScannerType _scannerType;
        private UIElement _uiElementStatusBar;

        #endregion Private

        #endregion Fields

        #region Properties

        #region Public

        /// <summary>
        /// Backed directly by Settings.Default: a changed value is saved at once and then
        /// announced, and setting the same value does nothing. DataPort, IPAddressAsString,
        /// MaxResponseTimeLimit and UseDataSocket follow the same pattern. Ports and address are
        /// read when Initialize connects.
        /// </summary>
        public int CommandPort
        {
            get
            {
                return Settings.Default.CommandPort;
            }

            set
            {
                if (Settings.Default.CommandPort != value)
                {
                    Settings.Default.CommandPort = value;
                    Settings.Default.Save();
                    this.OnPropertyChanged("CommandPort");
                }
            }
        }

        public int DataPort
        {
            get
            {
                return Settings.Default.DataPort;
            }

            set
            {
                if (Settings.Default.DataPort != value)
                {
                    Settings.Default.DataPort = value;
                    Settings.Default.Save();
                    this.OnPropertyChanged("DataPort");
                }
            }
        }

        public string IPAddressAsString
        {
            get
            {
                return Settings.Default.IPAddress;
            }

            set
            {
                if (Settings.Default.IPAddress != value)
                {
                    Settings.Default.IPAddress = value;
                    Settings.Default.Save();
                    this.OnPropertyChanged("IPAddressAsString");
                }
            }
        }

        /// <summary>
        /// Number of seconds SendCommand waits for a reply. It is read on every wait, so a change
        /// applies from the next command on.
        /// </summary>
        public int MaxResponseTimeLimit
        {
            get
            {
                return Settings.Default.MaxResponseTimeLimit;
            }

            set
            {
                if (Settings.Default.MaxResponseTimeLimit != value)
                {
                    Settings.Default.MaxResponseTimeLimit = value;
                    Settings.Default.Save();
                    this.OnPropertyChanged("MaxResponseTimeLimit");
                }
            }
        }

        public string Name
        {
            get { return "Keyence barcode scanner"; }
        }

        /// <summary>
        /// When true, Initialize also opens a second connection on DataPort and parses what arrives
        /// there with the same reply logic.
        /// </summary>
        public bool UseDataSocket
        {
            get
            {
                return Settings.Default.UseDataSocket;
            }

            set
            {
                if (Settings.Default.UseDataSocket != value)
                {
                    Settings.Default.UseDataSocket = value;
                    Settings.Default.Save();
                    this.OnPropertyChanged("UseDataSocket");
                }
            }
        }

        /// <summary>
        /// Initialize sets it true once the command socket connects, and Disconnect sets it false.
        /// The reader thread checks it to decide whether a read failure is reported.
        /// </summary>
        public bool Connected
        {
            get
            {
                return _connected;
            }

            set
            {
                if (_connected != value)
                {
                    _connected = value;
                    this.OnPropertyChanged("Connected");
                }
            }
        }

        /// <summary>
        /// Only Parse sets it, from error replies, so it holds the text of the most recent error; a
        /// later successful reply leaves it unchanged.
        /// </summary>
        public string LastError
        {
            get
            {
                return _lastError;
            }

            private set
            {
                if (_lastError != value)
                {
                    _lastError = value;
                    this.OnPropertyChanged("LastError");
                }
            }
        }

        /// <summary>
        /// Raw text of the last chunk read, decoded as ASCII; it may hold several replies separated
        /// by CR.
        /// </summary>
        public string LastResponse
        {
            get
            {
                return _lastResponse;
            }

            set
            {
                if (_lastResponse != value)
                {
                    _lastResponse = value;
                    this.OnPropertyChanged("LastResponse");
                }
            }
        }

        public string MACAddress
        {
            get
            {
                return _macAddress;
            }

            private set
            {
                if (_macAddress != value)
                {
                    _macAddress = value;
                    this.OnPropertyChanged("MACAddress");
                }
            }
        }

        /// <summary>
        /// Set from a LON reply by the reader thread, so its change notification is raised on that
        /// thread.
        /// </summary>
        public string ScannedBarcode
        {
            get
            {
                return _scannedBarcode;
            }

            private set
            {
                if (_scannedBarcode != value)
                {
                    _scannedBarcode = value;
                    this.OnPropertyChanged("ScannedBarcode");
                }
            }
        }

        public Stream CommandStream
        {
            get
            {
                return _commandStream;
            }

            set
            {
                if (_commandStream != value)
                {
                    _commandStream = value;
                    this.OnPropertyChanged("CommandStream");
                }
            }
        }

        public TcpClient CommandTcpClient
        {
            get
            {
                return _commandTcpClient;
            }

            set
            {
                if (_commandTcpClient != value)
                {
                    _commandTcpClient = value;
                    this.OnPropertyChanged("CommandTcpClient");
                }
            }
        }

        public Stream DataStream
        {
            get
            {
                return _dataStream;
            }

            set
            {
                if (_dataStream != value)
                {
                    _dataStream = value;
                    this.OnPropertyChanged("DataStream");
                }
            }
        }

        public TcpClient DataTcpClient
        {
            get
            {
                return _dataTcpClient;
            }

            set
            {
                if (_dataTcpClient != value)
                {
                    _dataTcpClient = value;
                    this.OnPropertyChanged("DataTcpClient");
                }
            }
        }

        /// <summary>
        /// The command whose reply the reader expects. Parse picks its case from this value, so it
        /// must be set before the command bytes go out.
        /// </summary>
        public KeyenceCommandEnum LastKeyenceCommand
        {
            get
            {
                return _lastKeyenceCommand;
            }

            set
            {
                if (_lastKeyenceCommand != value)
                {
                    _lastKeyenceCommand = value;
                    this.OnPropertyChanged("LastKeyenceCommand");
                }
            }
        }

        /// <summary>
        /// Chosen by Parse from the KEYENCE reply. It stays null until that reply names a known
        /// model, and until then the laser pointer methods do nothing.
        /// </summary>
        public GenericScannerType ScannerType
        {
            get
            {
                return _scannerType;
            }

            set
            {
                if (_scannerType != value)
                {
                    _scannerType = value;
                    this.OnPropertyChanged("ScannerType");
                }
            }
        }

        public string UnitType
        {
            get
            {
                return _unitType;
            }

            private set
            {
                if (_unitType != value)
                {
                    _unitType = value;
                    this.OnPropertyChanged("UnitType");
                }
            }
        }

        public string UnitVersion
        {
            get
            {
                return _unitVersion;
            }

            private set
            {
                if (_unitVersion != value)
                {
                    _unitVersion = value;
                    this.OnPropertyChanged("UnitVersion");
                }
            }
        }

        /// <summary>
        /// Created on first access and cached, so every caller gets the same status bar bound to
        /// this instance.
        /// </summary>
        public UIElement UIElementStatusBar
        {
            get
            {
                if (_uiElementStatusBar == null)
                {
                    _uiElementStatusBar = new UserControlStatusBar { DataContext = this };
                }

                return _uiElementStatusBar;
            }
        }

        /// <summary>
        /// Unlike the status bar, builds a new UserControlScanner on each read.
        /// </summary>
        public UIElement UserControl
        {
            get
            {
                return new UserControlScanner(this);
            }
        }

        #endregion Public

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Runs once, before the type is first used, so settings are upgraded and logged before any
        /// property reads them.
        /// </summary>
        static ScannerSR700Family()
        {
            UpgradeUserSettings();
        }

        #endregion Constructors

        #region Methods

        #region Internal

        /// <summary>
        /// Connected is cleared first, so the reader thread, whose blocked Read ends or fails once
        /// the client closes, sees it false and skips both the error report and a nested
        /// Disconnect. The event is disposed and nulled last; because it is static, this stops
        /// SendCommand for every instance.
        /// </summary>
        internal void Disconnect()
        {
            Connected = false;

            CommandTcpClient?.Close();
            CommandTcpClient = null;

            DataTcpClient?.Close();
            DataTcpClient = null;

            _receiveDone?.Dispose();
            _receiveDone = null;
        }

        /// <summary>
        /// Runs the same steps as Disconnect on a thread-pool thread, so the caller can await them
        /// without blocking; the property change notifications are raised on that thread.
        /// </summary>
        internal async Task DisconnectAsync()
        {
            await Task.Run(() =>
            {
                Connected = false;

                CommandTcpClient?.Close();
                CommandTcpClient = null;

                DataTcpClient?.Close();
                DataTcpClient = null;

                _receiveDone?.Dispose();
                _receiveDone = null;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends whatever command the detected scanner type assigns to the laser pointer, which is
        /// AMON for ScannerType700. Does nothing before a KEYENCE reply has set ScannerType.
        /// </summary>
        internal void LaserPointerOn()
        {
            if (ScannerType != null)
            {
                SendCommand(ScannerType.LaserPointerOn.KeyenceCommandEnum);
            }
        }

        internal void LaserPointerOff()
        {
            if (ScannerType != null)
            {
                SendCommand(ScannerType.LaserPointerOff.KeyenceCommandEnum);
            }
        }

        /// <summary>
        /// Decodes one received chunk as ASCII and splits it on carriage returns, since each reply
        /// ends with CR. For "OK,KEYENCE,SR-750,x" followed by CR, the split yields that reply and
        /// an empty string, and the empty piece is skipped.
        /// </summary>
        private void Parse(byte[] bytes)
        {
            LastResponse = Encoding.ASCII.GetString(bytes);
            Trace.WriteLine(Utils.Timestamp + " < " + GetType().Name + "." + LastResponse);

            var receive = LastResponse.Split('\r');

            foreach (var r in receive)
            {
                if (string.IsNullOrEmpty(r))
                {
                    continue;
                }

                Parse(r);
            }
        }

        /// <summary>
        /// Splits one reply on commas and reads it according to LastKeyenceCommand. Replies that
        /// arrive while the last command matches none of the listed cases fall to the default
        /// branch and are ignored.
        /// </summary>
        private void Parse(string receiveString)
        {
            const string ER = "ER";
            const string ERROR = "ERROR";
            const string OK = "OK";

            var receive = receiveString.Split(',');

            if (receive.Length == 0)
            {
                return;
            }

            switch (LastKeyenceCommand)
            {
                default:
                    return;

                case KeyenceCommandEnum.AMOFF:
                    // An error reply such as "ER,AMOFF,n" carries the numeric code in the third
                    // field. Casting it to KeyenceCommandErrorCode and calling ToString gives the
                    // member name, or the number itself if no member has that value.
                    if (receive[0] == ER && receive[1] == "AMOFF")
                    {
                        LastError = ((KeyenceCommandErrorCode)int.Parse(receive[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.AMON:
                    if (receive[0] == ER && receive[1] == "AMON")
                    {
                        LastError = ((KeyenceCommandErrorCode)int.Parse(receive[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.CANCEL:
                    // A CANCEL reply that is empty or the literal ERROR gets a fixed message; any
                    // other reply, such as an OK acknowledgement, leaves the state unchanged.
                    if (string.IsNullOrEmpty(receive[0]) || receive[0] == ERROR)
                    {
                        LastError = "There is an unknown error during barcode scanner cancelling process!";
                    }
                    else if (receive[0] == ER)
                    {
                        LastError = ((KeyenceCommandErrorCode)int.Parse(receive[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.EMAC:
                    if (receive[0] == OK && receive[1] == "EMAC")
                    {
                        // For "OK,EMAC,mac" the third field becomes MACAddress, which
                        // ReportConfiguration writes as the serial number.
                        MACAddress = receive[2];
                    }
                    else if (receive[0] == ER && receive[1] == "EMAC")
                    {
                        LastError = ((KeyenceCommandErrorCode)int.Parse(receive[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.KEYENCE:
                    if (receive[0] == OK && receive[1] == "KEYENCE")
                    {
                        // The third and fourth fields hold the model name and the version, as in
                        // "OK,KEYENCE,SR-750,x".
                        UnitType = receive[2];
                        UnitVersion = receive[3];

                        // Dashes are dropped before matching, so "SR-750" becomes "SR750" and
                        // selects ScannerType750. A model not listed here leaves ScannerType as it
                        // was.
                        switch (UnitType.Replace("-", string.Empty))
                        {
                            case "SR700":
                                ScannerType = new ScannerType700();
                                break;

                            case "SR750":
                                ScannerType = new ScannerType750();
                                break;

                            case "SR1000":
                                ScannerType = new ScannerType1000();
                                break;
                        }
                    }
                    else if (receive[0] == ER && receive[1] == "KEYENCE")
                    {
                        LastError = ((KeyenceCommandErrorCode)int.Parse(receive[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.LDOFF:
                    if (receive[0] == ER && receive[1] == "LDOFF")
                    {
                        LastError = ((KeyenceCommandErrorCode)int.Parse(receive[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.LDON:
                    if (receive[0] == ER && receive[1] == "LDON")
                    {
                        LastError = ((KeyenceCommandErrorCode)int.Parse(receive[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.LOFF:
                    // Unlike LON and RESET, an empty LOFF reply is not treated as an error here.
                    if (receive[0] == ERROR)
                    {
                        LastError = "There is an unknown error during barcode scanner finish reading process!";
                    }
                    else if (receive[0] == ER)
                    {
                        LastError = ((KeyenceCommandErrorCode)int.Parse(receive[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.LON:
                    // While LON is the last command, any reply whose first field is not empty,
                    // ERROR or ER is taken as the barcode. For "ABC123" ScannedBarcode becomes
                    // "ABC123"; only the first comma-separated field is kept.
                    if (string.IsNullOrEmpty(receive[0]) || receive[0] == ERROR)
                    {
                        LastError = "There is an unknown error during barcode scanner start reading process!";
                    }
                    else if (receive[0] == ER)
                    {
                        LastError = ((KeyenceCommandErrorCode)int.Parse(receive[2])).ToString();
                    }
                    else
                    {
                        ScannedBarcode = receive[0];
                    }

                    break;

                case KeyenceCommandEnum.RESET:
                    if (string.IsNullOrEmpty(receive[0]) || receive[0] == ERROR)
                    {
                        LastError = "There is an unknown error during barcode scanner reseting process!";
                    }
                    else if (receive[0] == ER)
                    {
                        LastError = ((KeyenceCommandErrorCode)int.Parse(receive[2])).ToString();
                    }

                    break;
            }
        }

        /// <summary>
        /// Maps a command name to its enum value for callers that work with text. Matching is
        /// case-sensitive, and a string that matches none of the nine names is ignored without
        /// error.
        /// </summary>
        public void Send(string cmd)
        {
            switch (cmd)
            {
                case "LON":
                    SendCommand(KeyenceCommandEnum.LON);
                    break;

                case "CANCEL":
                    SendCommand(KeyenceCommandEnum.CANCEL);
                    break;

                case "KEYENCE":
                    SendCommand(KeyenceCommandEnum.KEYENCE);
                    break;

                case "RESET":
                    SendCommand(KeyenceCommandEnum.RESET);
                    break;

                case "AMON":
                    SendCommand(KeyenceCommandEnum.AMON);
                    break;

                case "AMOFF":
                    SendCommand(KeyenceCommandEnum.AMOFF);
                    break;

                case "LDON":
                    SendCommand(KeyenceCommandEnum.LDON);
                    break;

                case "LDOFF":
                    SendCommand(KeyenceCommandEnum.LDOFF);
                    break;

                case "EMAC":
                    SendCommand(KeyenceCommandEnum.EMAC);
                    break;
            }
        }

        /// <summary>
        /// Writes the command and, unless waitMaxTime is 0, blocks the calling thread until the
        /// reader signals a reply or MaxResponseTimeLimit seconds pass. waitMaxTime only decides
        /// between waiting and not waiting; its size plays no part. Nothing is sent before
        /// Initialize or after Disconnect.
        /// </summary>
        private void SendCommand(KeyenceCommandEnum cmd, double waitMaxTime = 1.0)
        {
            if (CommandStream != null && _receiveDone != null)
            {
                // On the wire a command is the enum member name in ASCII followed by CR, so LON
                // becomes the four bytes L, O, N, CR.
                var bytes = new List<byte>(Encoding.ASCII.GetBytes(cmd.ToString())) { (byte)'\r' };
                // Recorded before writing, because the reader thread may parse the reply before
                // Write returns.
                LastKeyenceCommand = cmd;
                // Clears any signal left by unrequested data, so the wait below ends only on data
                // that arrives after this write.
                _receiveDone.Reset();
                CommandStream.Write(bytes.ToArray(), 0, bytes.Count);

                // A timeout is only reported and the method returns normally, so callers such as
                // ScanAndWait see whatever state the reader has left; ScannedBarcode, for example,
                // is still null.
                if (waitMaxTime != 0 && !_receiveDone.WaitOne(TimeSpan.FromSeconds(MaxResponseTimeLimit)))
                {
                    Utils.ReportError(new BarcodeScannerException(string.Format("Timeout while waiting response for {0} command from the barcode scanner host!", cmd), SigmaInterfaceApplicationErrors.BarcodeScannerCommunicationError));
                }

                // The event is reset after waiting, so a reply signalled before the wait still
                // releases it. It is also reset before each write, so an earlier signal is cleared.
                _receiveDone?.Reset();
            }
        }

        /// <summary>
        /// Starts a background task that reads the stream until the peer closes it. Each chunk is
        /// parsed before the shared event is set, so SendCommand wakes only after the reply's state
        /// has been updated.
        /// </summary>
        private void StartListening(Stream stream, int port)
        {
            Utils.ReportProgress("Listening for data from " + Name + " ...");

            // One 1024-byte buffer is reused for every read, so each chunk is copied into an array
            // of exact length before parsing; a read of 17 bytes yields a 17-byte array.
            byte[] bytes = new byte[1024];
            Task.Run(() =>
            {
                try
                {
                    int nBytes;
                    // Read returns 0 only when the remote side has closed the connection, which
                    // ends the task without an error report.
                    while ((nBytes = stream.Read(bytes, 0, bytes.Length)) != 0)
                    {
                        var receive = new byte[nBytes];
                        Array.Copy(bytes, receive, receive.Length);

                        Parse(receive);

                        _receiveDone?.Set();
                    }
                }
                catch (Exception e)
                {
                    // Errors are reported and the connection torn down only while Connected is
                    // true. Once Disconnect has cleared it, the failure from the closed socket is
                    // expected and dropped.
                    if (Connected == true)
                    {
                        var exception = new BarcodeScannerException(e.Message, SigmaInterfaceApplicationErrors.BarcodeScannerCommunicationError, e)
                        {
                            ShowInMessageBox = true
                        };
                        Utils.ReportError(exception);

                        Disconnect();
                    }
                }
            });
        }

        #endregion Internal

        #region Public

        public UIElement GetUIElementManualControl()
        {
            return new UserControlScanner(this);
        }

        #region IBarcodeScanner

        /// <summary>
        /// Clears ScannedBarcode so that a repeat of the same code still counts as new, then sends
        /// LON and returns what the reader stored. With maxWaitTime 5 the wait still lasts up to
        /// MaxResponseTimeLimit seconds; with 0 it returns at once, normally with null.
        /// </summary>
        public string ScanAndWait(double maxWaitTime)
        {
            Utils45.LogFunctionCall(string.Format(CultureInfo.InvariantCulture, "{0}: {1:F1} [s]", nameof(maxWaitTime), maxWaitTime));

            ScannedBarcode = null;

            SendCommand(KeyenceCommandEnum.LON, maxWaitTime);

            return ScannedBarcode;
        }

        /// <summary>
        /// Clears the previous barcode, sends LON and waits for the first reply, which the reader
        /// stores in ScannedBarcode.
        /// </summary>
        public void StartScanning(IBarcodeHost barcodeHost)
        {
            ScannedBarcode = null;
            this.barcodeHost = barcodeHost;
            SendCommand(KeyenceCommandEnum.LON, 1.0);
        }

        /// <summary>
        /// Sends LOFF and waits for its reply, which Parse inspects only for errors.
        /// </summary>
        public void StopScanning()
        {
            SendCommand(KeyenceCommandEnum.LOFF, 1.0);
        }

        #endregion IBarcodeScanner

        #region IPeripheral

        /// <summary>
        /// Order matters. The event is created first so that SendCommand can run, and Connected is
        /// set before the listener starts so that its failures get reported. KEYENCE is queried
        /// before EMAC, and each waits for its reply, which fills UnitType, UnitVersion,
        /// ScannerType and MACAddress. If the command socket fails, it is cleaned up and reported,
        /// and the data socket is still tried on its own.
        /// </summary>
        public void Initialize(System.Threading.CancellationToken cancellationToken)
        {
            Utils.ReportProgress(string.Format("Connecting to Keyence barcode scanner (port {0} at {1}) .....", this.CommandPort, this.IPAddressAsString));

            // Replaces the static event that all instances share.
            _receiveDone = new ManualResetEvent(false);

            try
            {
                try
                {
                    CommandTcpClient = new TcpClient();
                    CommandTcpClient.Connect(IPAddressAsString, CommandPort);
                    CommandStream = CommandTcpClient.GetStream();

                    Connected = true;

                    StartListening(CommandStream, CommandPort);
                    SendCommand(KeyenceCommandEnum.KEYENCE);
                    SendCommand(KeyenceCommandEnum.EMAC);
                }
                catch (Exception e)
                {
                    CommandStream?.Close();
                    CommandStream?.Dispose();
                    CommandTcpClient?.Close();
                    Connected = false;

                    Utils.ReportError(new BarcodeScannerException("Connection to Keyence scanner tcp command client broken", SigmaInterfaceApplicationErrors.BarcodeScannerNotConnected, e));
                }

                // Replies on the data socket go through the same Parse, are read against
                // LastKeyenceCommand, and also set the shared event.
                if (UseDataSocket)
                {
                    try
                    {
                        DataTcpClient = new TcpClient();
                        DataTcpClient.Connect(IPAddressAsString, DataPort);
                        DataStream = DataTcpClient.GetStream();

                        StartListening(DataStream, DataPort);
                    }
                    catch (Exception e)
                    {
                        DataStream?.Close();
                        DataStream?.Dispose();
                        DataTcpClient?.Close();

                        Utils.ReportError(new BarcodeScannerException("Connection to Keyence scanner tcp data client broken", SigmaInterfaceApplicationErrors.BarcodeScannerNotConnected, e));
                    }
                }
            }
            catch (Exception e)
            {
                var exception = new BarcodeScannerException("Either the scanner is not connected or the IP parameters are not correct" + Environment.NewLine + string.Format("Currently configured IP address: '{0}', CommandPort: {1}, DataPort: {2}, UseDataPort: {3}", IPAddressAsString, CommandPort, DataPort, UseDataSocket), SigmaInterfaceApplicationErrors.BarcodeScannerCommunicationError, e)
                {
                    ShowInMessageBox = true
                };
                Utils.ReportError(exception);
            }
        }

        #endregion IPeripheral

        #region ISupportsGetOverView

        /// <summary>
        /// The menu item's Tag carries the rights evaluator set in GetOverView, and its
        /// ParentWindow owns the modal manual-control window. Any exception, including one from a
        /// missing Tag, goes to Utils.HandleException.
        /// </summary>
        private void menuItemControlManually_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                var window = (sender as MenuItem).Tag as IUserRightsEvaluator;

                Utils
                    .GetSimpleWindowClose(
                        "Manually control scanner",
                        GetUIElementManualControl(),
                        window.ParentWindow,
                        true)
                    .ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Builds a tree node labelled with the scanner's name and tagged with this instance; its
        /// context menu opens the manual control window.
        /// </summary>
        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            var stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            stackPanel.Children.Add(new TextBlock() { Text = "Keyence barcode scanner" });

            var treeViewItem = new TreeViewItem
            {
                Header = stackPanel,
                Tag = this
            };

            var contextMenu = new ContextMenu();
            var menuItemControlManually = new MenuItem { Header = "Control manually", Tag = userRightsEvaluator };
            menuItemControlManually.Click += menuItemControlManually_Click;
            contextMenu.Items.Add(menuItemControlManually);

            treeViewItem.ContextMenu = contextMenu;

            return treeViewItem;
        }

        #endregion ISupportsGetOverView

        #region ISupportsReportConfiguration

        /// <summary>
        /// Writes one BarcodeScanner element carrying this type's full name. SerialNumber appears
        /// only once an EMAC reply has set MACAddress; Type and SoftwareVersion come from the
        /// KEYENCE reply.
        /// </summary>
        public void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("BarcodeScanner");
            writer.WriteAttributeString("type", GetType().FullName);

            if (MACAddress != null)
            {
                writer.WriteElementString("SerialNumber", MACAddress);
            }

            writer.WriteElementString("Type", UnitType);
            writer.WriteElementString("SoftwareVersion", UnitVersion);

            writer.WriteEndElement();
        }

        #endregion ISupportsReportConfiguration

        #region ISupportsSanityCheck

        public void SanityCheck()
        {
        }

        #endregion ISupportsSanityCheck

        #endregion Public

        #region Static

        /// <summary>
        /// While the UpgradeSettings flag is true, calls Settings.Upgrade, then clears the flag and
        /// saves, so the upgrade runs only once. The current settings are traced on every run.
        /// </summary>
        private static void UpgradeUserSettings()
        {
            var settings = Settings.Default;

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
        /// Builds the settings dump with names left-aligned in 47 columns: "IPAddress" gets 38
        /// spaces of padding, then ": 'value'". String values and UseDataSocket use the quoted form
        /// and ints do not. DataPort appears only when UseDataSocket is true.
        /// </summary>
        private static string GetAppConfig()
        {
            const string IntFormatSpecifier = "{0,-47}: {1}";
            const string StringFormatSpecifier = "{0,-47}: '{1}'";

            var settings = Settings.Default;

            var sb = new StringBuilder();
            sb.AppendLine(string.Format(StringFormatSpecifier, "IPAddress", settings.IPAddress));
            sb.AppendLine(string.Format(IntFormatSpecifier, "CommandPort", settings.CommandPort));

            sb.AppendLine(string.Format(StringFormatSpecifier, "UseDataSocket", settings.UseDataSocket));
            if (settings.UseDataSocket)
            {
                sb.AppendLine(string.Format(IntFormatSpecifier, "DataPort", settings.DataPort));
            }

            return sb.ToString();
        }

        #endregion Static

        #region Logging

        private void LogSend(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " > " + GetType().Name + "." + msg);
        }

        private void LogReceive(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " < " + GetType().Name + "." + msg);
        }

        #endregion Logging

        #endregion Methods

        #region IDisposable implementation

        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does work. It disconnects, passes any failure to
        /// Utils.HandleException, and marks the object disposed so that later calls return at once;
        /// a call with false changes nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        Disconnect();
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }

                    _disposed = true;
                }
            }
        }

        #endregion IDisposable implementation
    }
}
