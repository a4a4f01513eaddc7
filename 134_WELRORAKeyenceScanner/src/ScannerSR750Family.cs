/*
 * Controls a Keyence SR750-family barcode reader over TCP and shows its identity in WPF.
 * Connection settings live in application settings, and each change is saved at once. Connect
 * opens a command socket and, if UseDataSocket is set, a second data socket. Send appends a
 * carriage return, sends the command, reads one reply on the same socket and parses it into
 * MACAddress, UnitType, UnitVersion or LastError. ScanAndWait connects, sends LON, blocks for one
 * read and always disconnects. Send needs a prior Connect or it throws. The bound properties raise
 * PropertyChanged so the overview tree and the manual-control panel follow them.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;

namespace WELRORA.Keyence.Scanner
{
    using SigmaInterfaces;
    using UtilsManaged;
    using UtilsManaged45;
    using Properties;
    using MessageBox = System.Windows.MessageBox;

    public class ScannerSR750Family : SimpleINotifyPropertyChangedImplementation,
                                    IBarcodeScannerMef, IPeripheral, ISupportsSanityCheck, ISupportsReportConfiguration, ISupportsGetOverView, 
                                    ILaunchableAssemblyBase, IBarcodeScanner, ILaunchableAssembly, IDisposable
    {
        private IBarcodeHost barcodeHost;

        #region properties
        private string _unitType;
        /// <summary>
        /// Set from the third field of an OK,KEYENCE reply; for example "OK,KEYENCE,A,B" gives
        /// UnitType A and UnitVersion B. Initialize sets it to null when Available is false.
        /// </summary>
        public string UnitType
        {
            get => _unitType;
            private set
            {
                if (_unitType != value)
                {
                    _unitType = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _unitVersion;
        public string UnitVersion
        {
            get => _unitVersion;
            private set
            {
                if (_unitVersion != value)
                {
                    _unitVersion = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _macAddress;
        /// <summary>
        /// Set from the third field of an OK,EMAC reply. ReportConfiguration writes it as
        /// SerialNumber.
        /// </summary>
        public string MACAddress
        {
            get => _macAddress;
            private set
            {
                if (_macAddress != value)
                {
                    _macAddress = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _lastError;
        /// <summary>
        /// Holds "OK" after any OK reply. After an ER reply with at least three fields it holds the
        /// ErrorCode name of the third field.
        /// </summary>
        public string LastError
        {
            get => _lastError;
            private set
            {
                if (_lastError != value)
                {
                    _lastError = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _lastResponse;
        /// <summary>
        /// Whole ASCII text of the last command reply, before it is split at carriage returns.
        /// </summary>
        public string LastResponse
        {
            get => _lastResponse;
            private set
            {
                if (_lastResponse != value)
                {
                    _lastResponse = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _scannedBarcode;
        /// <summary>
        /// Text before the first carriage return of the last data read. ScanAndWait sets it to null
        /// first, so a timed-out scan returns null.
        /// </summary>
        public string ScannedBarcode
        {
            get => _scannedBarcode;
            private set
            {
                if (_scannedBarcode != value)
                {
                    _scannedBarcode = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _lastString;
        /// <summary>
        /// Raw ASCII text of the last data read, kept whole for display before it is split.
        /// </summary>
        public string LastString
        {
            get => _lastString;
            private set
            {
                if (_lastString != value)
                {
                    _lastString = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Connect and Trial pass this to IPAddress.Parse, so text that is not an address makes
        /// them throw FormatException. A new value only takes effect at the next Connect, because
        /// the endpoints are rebuilt there.
        /// </summary>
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
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Persisted like the address and read again by each Connect, so a change needs a
        /// reconnect.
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
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// When true, barcodes are read from a second connection on DataPort. Commands and their
        /// replies still use the command socket.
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
                    OnPropertyChanged();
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
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Initialize reads this setting: when it is false, the scanner is not contacted and its
        /// identity fields are cleared.
        /// </summary>
        public bool Available
        {
            get
            {
                return Settings.Default.Available;
            }
            set
            {
                if (Settings.Default.Available != value)
                {
                    Settings.Default.Available = value;
                    Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        private Socket _commandSocket;
        /// <summary>
        /// Each Connect replaces this socket and Disconnect sets it to null. Send throws while it
        /// is null.
        /// </summary>
        public Socket CommandSocket
        {
            get
            {
                return _commandSocket;
            }
            private set
            {
                if (_commandSocket != value)
                {
                    _commandSocket = value;
                    OnPropertyChanged();
                }
            }
        }

        private IPEndPoint _commandEndPoint;
        public IPEndPoint CommandEndPoint
        {
            get
            {
                return _commandEndPoint;
            }
            private set
            {
                if (_commandEndPoint != value)
                {
                    _commandEndPoint = value;
                    OnPropertyChanged();
                }
            }
        }

        private Socket _dataSocket;
        /// <summary>
        /// Opened only when UseDataSocket is true. A failed data connect is reported, not thrown,
        /// so this may hold a socket that never connected.
        /// </summary>
        public Socket DataSocket
        {
            get
            {
                return _dataSocket;
            }
            private set
            {
                if (_dataSocket != value)
                {
                    _dataSocket = value;
                    OnPropertyChanged();
                }
            }
        }

        private IPEndPoint _dataEndPoint;
        public IPEndPoint DataEndPoint
        {
            get
            {
                return _dataEndPoint;
            }
            private set
            {
                if (_dataEndPoint != value)
                {
                    _dataEndPoint = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Builds a new panel on every read, unlike GetUIElementManualControl, which reuses one
        /// instance.
        /// </summary>
        public UIElement UserControl
        {
            get
            {
                return new UserControlScannerSR750Family(this);
            }
        }

        public string Name
        {
            get
            {
                return this.GetType().Name;
            }
        }

        private bool _connected = false;
        /// <summary>
        /// Connect sets this to true once the command socket connects; Disconnect leaves it
        /// unchanged.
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
                    OnPropertyChanged();
                }
            }
        }

        #endregion

        #region constructors
        /// <summary>
        /// Runs once before the first use of the class, so settings are upgraded before any
        /// property reads them.
        /// </summary>
        static ScannerSR750Family()
        {
            UpgradeUserSettings();
        }

        public ScannerSR750Family()
        {
        }

        /// <summary> constructor
        /// </summary>
        /// <param name="ipAddress">ip address</param>
        public ScannerSR750Family(IPAddress ipAddress)
        {
            // Connect rebuilds both endpoints from IPAddressAsString, so the address given here
            // lasts only until the first Connect.
            CommandEndPoint = new IPEndPoint(ipAddress, CommandPort);
            if (UseDataSocket)
            {
                DataEndPoint = new IPEndPoint(ipAddress, DataPort);
            }
        }

        #endregion

        #region IBarcodeScannerMef
        /// <summary>
        /// Starts Scanning
        /// </summary>
        /// <param name="barcodeHost"></param>
        public void StartScanning(IBarcodeHost barcodeHost)
        {
            this.barcodeHost = barcodeHost;
            // Connect closes any earlier sockets first. The connection stays open after this
            // method returns, for StopScanning to use.
            Connect();
            Send("LON");
        }
        /// <summary>
        /// Stops Scanning
        /// </summary>
        public void StopScanning()
        {
            // Needs the connection left open by StartScanning, otherwise Send throws. This call
            // does not close the sockets.
            Send("LOFF");
        }
        /// <summary>
        /// Blocks with timeout.
        /// </summary>
        /// <param name="maxWaitTime">The maximum wait time.</param>
        /// <returns></returns>
        public string ScanAndWait(double maxWaitTime)
        {
            ScannedBarcode = null;
            try
            {
                this.Connect();
                this.Send("LON");
                // The reply to LON was already read by Send, so the next receive on this socket is
                // the read result itself.
                var scanSocket = UseDataSocket ? DataSocket : CommandSocket;
                if (scanSocket != null)
                {
                    // Seconds become milliseconds with a floor of 100: 5.0 gives 5000 ms, and 0.05
                    // gives 50, which is raised to 100. This replaces the 100 ms set by Connect.
                    scanSocket.ReceiveTimeout = Math.Max(100, (int)(maxWaitTime * 1000));
                }
                try
                {
                    this.ReceiveAndParseData();
                }
                catch (SocketException exception)
                {
                    // Reached when no data arrives within maxWaitTime (at least 100 ms), or on
                    // another socket error. CANCEL goes over the command socket,
                    // which is still open here. Other exception types propagate after the
                    // connection is closed.
                    this.Send("CANCEL");
                    exception.HandleExpectedException(true, false);
                }
            }
            finally
            {
                // Runs on every path, so both sockets are closed after success, timeout or any
                // other exception.
                this.Disconnect();
            }
            // Logs the result even when it is null after a timeout.
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}: '{this.ScannedBarcode}'");
            return this.ScannedBarcode;
        }

        #endregion

        #region user interface
        private UIElement _uiElementManualControl;
        /// <summary>
        /// Creates the panel on first call and returns the same instance afterwards, so every
        /// manual window shows one control.
        /// </summary>
        public UIElement GetUIElementManualControl()
        {
            if (_uiElementManualControl == null)
            {
                _uiElementManualControl = new UserControlScannerSR750Family(this);
            }
            return _uiElementManualControl;
        }

        public void Initialize(System.Threading.CancellationToken cancellationToken)
        {
            Trace.WriteLine($"{this.GetType().Name}() ({Utils45.GetNameOfCallingFunction()}.{this.ToString()})");
            if (!Settings.Default.Available)
            {
                UnitType = null;
                UnitVersion = null;
                MACAddress = null;
                return;
            }
            try
            {
                // Each Send waits for one reply and parses it. EMAC fills MACAddress, KEYENCE
                // fills UnitType and UnitVersion, and the RESET reply only updates LastError.
                Connect();
                Send("EMAC");
                Send("KEYENCE");
                Send("RESET");
            }
            catch (Exception exception)    // again, do not crash just because of scanner issue
            {
                exception.HandleException();
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Returns a TreeViewItem whose header is a horizontal row: a fixed label, then UnitType,
        /// UnitVersion and MACAddress in one-way bindings separated by spaces. The row updates
        /// whenever Initialize or a command reply sets those properties.
        /// </summary>
        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            var tree = new StackPanel() { Orientation = Orientation.Horizontal };
            tree.Children.Add(new TextBlock() { Text = "Keyence SR750 family barcode scanner" });

            var tb1 = new TextBlock();
            var typeName1 = new Binding("UnitType") { Source = this, Mode = BindingMode.OneWay };
            tb1.SetBinding(TextBlock.TextProperty, typeName1);
            tree.Children.Add(tb1);

            tree.Children.Add(new TextBlock() { Text = " " });
            var tb2 = new TextBlock();
            var typeName2 = new Binding("UnitVersion") { Source = this, Mode = BindingMode.OneWay };
            tb2.SetBinding(TextBlock.TextProperty, typeName2);
            tree.Children.Add(tb2);

            tree.Children.Add(new TextBlock() { Text = " " });
            var tb3 = new TextBlock();
            var typeName3 = new Binding("MACAddress") { Source = this, Mode = BindingMode.OneWay };
            tb3.SetBinding(TextBlock.TextProperty, typeName3);
            tree.Children.Add(tb3);

            var treeItem = new TreeViewItem() { Header = tree, Tag = this };
            var c = new ContextMenu();
            // The rights evaluator travels in Tag so the click handler can find the parent window
            // without a field.
            var manage = new MenuItem() { Header = "Control manually", Tag = userRightsEvaluator };
            manage.Click += menuItemControlManually_Click;
            c.Items.Add(manage);
            treeItem.ContextMenu = c;
            return treeItem;
        }

        private void menuItemControlManually_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // A Tag that is not an evaluator makes this line throw, and the catch below passes
                // that to HandleException.
                var parentWindow = ((sender as MenuItem).Tag as IUserRightsEvaluator).ParentWindow;
                UIElement element = GetUIElementManualControl();
                // The dialog is modal and shows the cached panel from GetUIElementManualControl.
                var win = Utils.GetSimpleWindowClose("Manually control scanner", element, parentWindow, true);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }
        #endregion user interface
        /// <summary>
        /// Writes one BarcodeScanner element with a type attribute and three child elements, from
        /// the values last read by Initialize or by command replies.
        /// </summary>
        public void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("BarcodeScanner");
            writer.WriteAttributeString("type", this.GetType().FullName);
            writer.WriteElementString("SerialNumber", this.MACAddress);
            writer.WriteElementString("Type", this.UnitType);
            writer.WriteElementString("SoftwareVersion", UnitVersion);
            writer.WriteEndElement();
        }

        public void SanityCheck()
        {
        }
        #region communication

        /// <summary> connect
        /// </summary>
        internal void Connect()
        {
            // Endpoints are rebuilt from the current settings on every call, so address and port
            // edits apply here.
            var address = IPAddress.Parse(IPAddressAsString);
            CommandEndPoint = new IPEndPoint(address, CommandPort);
            if (UseDataSocket)
            {
                DataEndPoint = new IPEndPoint(address, DataPort);
            }
            try
            {
                // The old socket is closed before it is replaced, so repeated Connect calls do not
                // keep connections open.
                CommandSocket?.Close();
                CommandSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Each command then waits at most 100 ms for its reply; a slower reply raises
                // SocketException in Send.
                CommandSocket.SendTimeout = 100;
                CommandSocket.ReceiveTimeout = 100;
                CommandSocket.Connect(CommandEndPoint);
                Connected = true;
                if (UseDataSocket)
                {
                    // A failure here is passed to HandleException instead of thrown, so Connect
                    // still returns with the command socket usable.
                    try
                    {
                        DataSocket?.Close();
                        DataSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        DataSocket.Connect(DataEndPoint);
                        DataSocket.ReceiveTimeout = 100;
                    }
                    catch (SocketException exception)
                    {
                        var newException = new BarcodeScannerException(
                            "Error while connecting to Keyence scanner: " +
                            $"failed to connect to data socket {DataEndPoint.ToString()}",
                            applicationError: SigmaInterfaceApplicationErrors.ErrorInGeneralPurposeTcpCommunicationClassImplementation,
                            inner: exception);
                        newException.HandleException();
                    }
                }

            }
            catch (SocketException exception)
            {
                // Only a failure on the command socket leaves Connect as an exception, wrapped
                // with the endpoint in its message.
                throw new BarcodeScannerException(
                    "Error while connecting to Keyence scanner: " +
                            $"failed to connect to command socket {CommandEndPoint.ToString()}",
                            applicationError: SigmaInterfaceApplicationErrors.ErrorInGeneralPurposeTcpCommunicationClassImplementation,
                            inner: exception);
            }
        }

        /// <summary> disconnect
        /// </summary>
        internal void Disconnect()
        {
            // Closes and clears both sockets. An exception while closing is passed to
            // HandleException(false).
            try
            {
                CommandSocket?.Close();
                CommandSocket = null;
                DataSocket?.Close();
                DataSocket = null;
            }
            catch
            (Exception exception)
            {
                exception.HandleException(false);
            }
        }
        /// <summary>
        /// Upgrades the user settings to the latest version.
        /// </summary>
        private static void UpgradeUserSettings()
        {
            // ApplicationSettingsBase.Upgrade copies user settings from the previous application
            // version. The flag is then cleared and saved, so later starts skip the copy.
            Properties.Settings appCfg = Settings.Default;
            if (appCfg.UpgradeSettings)
            {
                appCfg.Upgrade();
                appCfg.UpgradeSettings = false;
                appCfg.Save();
            }
            Trace.WriteLine("App.config (" + appCfg.GetType().FullName + "):");
            Trace.WriteLine(GetAppConfig());
        }
        private static string GetAppConfig()
        {
            Properties.Settings appCfg = Settings.Default;
            StringBuilder builder = new StringBuilder();
            // Names are left-aligned in 27 characters. Values written with FormatString, including
            // both ports, are quoted and boolean Available is not.
            const string FormatString = "{0,-27}: '{1}'";
            const string FormatBool = "{0,-27}: {1}";
            builder.AppendLine(string.Format(FormatBool, "Available", appCfg.Available));
            builder.AppendLine(string.Format(FormatString, "IPAddress", appCfg.IPAddress));
            builder.AppendLine(string.Format(FormatString, "CommandPort", appCfg.CommandPort));
            builder.AppendLine(string.Format(FormatString, "UseDataSocket", appCfg.UseDataSocket));
            builder.AppendLine(string.Format(FormatString, "DataPort", appCfg.DataPort));
            return builder.ToString();
        }

        /// <summary>
        /// Outgoing trace lines are marked with "&gt;" and incoming ones with "&lt;", each after a
        /// timestamp and the class name.
        /// </summary>
        private void LogSend(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " > " + this.GetType().Name + "." + msg);
        }

        private void LogReceive(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " < " + this.GetType().Name + "." + msg);
        }

        /// <summary>
        /// Uses its own socket, not CommandSocket, so it works without Connect, and the using block
        /// closes it. No timeout is set on it, so each reply read blocks until data arrives. The
        /// replies still update MACAddress, UnitType and UnitVersion.
        /// </summary>
        internal void Trial()
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(IPAddressAsString), CommandPort);
                socket.Connect(endpoint);
                Send(socket, "EMAC");
                Send(socket, "KEYENCE");
            }
        }

        /// <summary> send cmd and disconnect after that
        /// </summary>
        /// <param name="cmd">command</param>
        internal void SendConnect(string cmd)
        {
            // The finally block disconnects even when Connect or Send throws; the exception still
            // reaches the caller.
            try
            {
                Connect();
                Send(cmd);
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary> send cmd
        /// </summary>
        /// <param name="cmd">command</param>
        internal void Send(string cmd)
        {
            // The command is logged before the null check, so a failed attempt still shows in the
            // trace.
            this.LogSend($"'{cmd}'");
            if (CommandSocket == null)
            {
                throw new BarcodeScannerException(
                    "Error while attempting to send data to Keyence scanner: " +
                    $"{CommandEndPoint.ToString()}: disconnected.");
            }
            this.Send(CommandSocket, cmd);
        }

        private void Send(Socket socket, string cmd)
        {
            // Byte 13 is a carriage return, which terminates the command; "LON" becomes four
            // bytes.
            var list = new List<byte>(Encoding.ASCII.GetBytes(cmd)) { 13 };
            socket.Send(list.ToArray());

            // Waits for one reply on the same socket before returning, so commands run strictly
            // one request and one reply at a time.
            byte[] bytes = this.Receive(socket);
            this.Parse(bytes);
        }

        internal void ReceiveAndParseData()
        {
            // Picks the same socket as ScanAndWait: the data socket when enabled, otherwise the
            // command socket.
            if (UseDataSocket)
            {
                this.ReceiveAndParseData(DataSocket);
            }
            else
            {
                this.ReceiveAndParseData(CommandSocket);
            }
        }

        private void ReceiveAndParseData(Socket socket)
        {
            // A null socket means Connect was never called, Disconnect has run, or the data socket
            // is off.
            if (socket == null)
            {
                throw new BarcodeScannerException(
                    "Error while attempting to receive data from Keyence scanner: " +
                    "Scanner disconnected");
            }
            byte[] bytes = this.Receive(socket);
            this.ParseData(bytes);
        }

        private byte[] Receive(Socket socket)
        {
            // A single Receive call returns whatever has arrived, up to 10240 bytes.
            byte[] buffer = new byte[10 * 1024];
            int bytesRead = socket.Receive(buffer);
            // For a connected stream socket, zero bytes means the remote side closed the
            // connection.
            if (bytesRead == 0)
            {
                throw new BarcodeScannerException(
                    "Error while attempting to receive data from Keyence scanner: " +
                    $"{socket.RemoteEndPoint.ToString()}: has no data");
            }
            // Only the received bytes are copied out, so callers never see the unused part of the
            // buffer.
            byte[] bytes = new byte[bytesRead];
            Array.Copy(buffer, bytes, bytes.Length);
            this.LogReceive($"'{Utils.byteArray2a(buffer, bytes.Length)}'");
            return bytes;
        }

        private void Parse(byte[] bytes)
        {
            Encoding encoding = Encoding.ASCII;
            this.LastResponse = encoding.GetString(bytes);
            // Several replies in one read are parsed one by one. For example "OK,EMAC,x\r" splits
            // into "OK,EMAC,x" and "", and Parse(string[]) skips the empty piece.
            string[] strings = this.LastResponse.Split('\r');
            this.Parse(strings);
        }

        private void Parse(string[] strings)
        {
            foreach (string item in strings)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    ParseCommand(item);
                }
            }
        }

        private void ParseCommand(string s)
        {
            this.LogReceive(s);
            // The first field is the status and the second is the echoed command name. Replies
            // that start with neither OK nor ER, and ER replies with fewer than three fields,
            // change nothing.
            string[] tokens = s.Split(',');
            if (tokens.Length >= 1)
            {
                if (tokens[0] == "OK")
                {
                    this.LastError = tokens[0];
                    if (tokens.Length >= 2)
                    {
                        string command = tokens[1];
                        if (command == "EMAC")
                        {
                            if (tokens.Length >= 3)
                            {
                                this.MACAddress = tokens[2];
                                System.Diagnostics.Trace.WriteLine($"MACAddress  = '{MACAddress}'");
                            }
                        }
                        else if (command == "KEYENCE")
                        {
                            if (tokens.Length >= 4)
                            {
                                this.UnitType = tokens[2];
                                this.UnitVersion = tokens[3];
                                System.Diagnostics.Trace.WriteLine($"UnitType    = '{UnitType}'");
                                System.Diagnostics.Trace.WriteLine($"UnitVersion = '{UnitVersion}'");
                            }
                        }
                    }
                }
                else if ((tokens[0] == "ER") && (tokens.Length >= 3))
                {
                    // int.Parse throws FormatException on a non-numeric code. A number that
                    // matches no ErrorCode member prints as the number itself.
                    ErrorCode code = (ErrorCode)int.Parse(tokens[2]);
                    this.LastError = code.ToString();
                    Trace.WriteLine(code);
                }
            }
        }

        private void ParseData(byte[] bytes)
        {
            Encoding encoding = Encoding.ASCII;
            LastString = encoding.GetString(bytes);
            if (string.IsNullOrEmpty(this.LastString))
            {
                throw new BarcodeScannerException("Nothing received");
            }
            string[] strings = this.LastString.Split('\r');
            foreach (string s in strings)
            {
                LogReceive(s);
            }
            // Only the first piece is taken, so "ABC\rDEF\r" yields "ABC" and text that starts
            // with a carriage return yields an empty barcode.
            ScannedBarcode = strings[0];
        }

        #endregion communication


        #region IDisposable

        #pragma warning disable CA1816 // Dispose methods should call SuppressFinalize
        /// <summary>
        /// Calls Dispose(true), which sends RESET over a new connection, and then suppresses
        /// finalization.
        /// </summary>
        public void Dispose()
        #pragma warning restore CA1816 // Dispose methods should call SuppressFinalize
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary cref="System.IDisposable.Dispose">
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        // SendConnect opens its own connection, so RESET is sent even if the
                        // scanner is not connected at the time. Failures are caught and passed to
                        // HandleException(false).
                        this.SendConnect("RESET");
                    }
                    catch (Exception exception)
                    {
                        exception.HandleException(false);
                    }
                    // Because the flag is set here, a second Dispose sends nothing.
                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// disposed
        /// </summary>
        private bool _disposed = false;

        #endregion IDisposable
    }
}
