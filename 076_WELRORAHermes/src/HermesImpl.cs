/*
 * Connects this machine to its neighbours on a line: an outbound TCP client to an upline machine
 * at a fixed loopback address and port, plus two listening servers, one for a downline machine and
 * one for a configuration peer. Initialize starts the client on a background task and then starts
 * each server's accept loop, so none of them waits for the others. Received bytes are only copied
 * out and traced, never interpreted. Outgoing messages are built as strings, wrapped in a
 * timestamped Hermes envelope and UTF-8 encoded; readiness goes to the upline client, and board
 * offers go to the downline server. A send needs a live connection, either the client field or a
 * server's current stream, which is shared with the reading thread; without one the message is
 * traced and dropped.
 */
namespace WELRORA.Hermes
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using WELRORA.SigmaInterfaces;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    /// <summary>
    /// The public state flags record the last value passed to the matching Set method and are
    /// assigned after the send; a Write that throws leaves the flag unchanged.
    /// </summary>
    public sealed class HermesImpl :
        SimpleINotifyPropertyChangedImplementation,
        ISimpleInlineMachineMef,
        IRemoteOnline,
        ISupportsSanityCheck,
        ISupportsReportConfiguration,
        ISupportsGetOverView,
        IPeripheral,
        IDisposable
    {
        #region Interface implementation

        #region Implementation of IPeripheral

        public string Name => "Hermes implementation";
        #endregion
        #region Implementation of ISupportsGetOverView

        public System.Windows.UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            // `this` cannot be passed by ref, so it is copied to a local for the control's ref
            // parameter.
            IPeripheral peripheral = this;
            return new UserControlPeripheralOverview(ref peripheral, ref userRightsEvaluator);
        }

        #endregion

        #region Implementation of ILaunchableAssemblyBase (base for ISigma and ISimpleInlineMachine)

        /// <summary>Initialize the TCP-listener.</summary>
        /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
        public void Initialize(CancellationToken cancellationToken)
        {
            // The client connect returns at once because it runs on a task; a server port that is
            // already in use makes Start throw here, and in that case the downline server is not
            // started.
            InitializeClientToUplineMachine(cancellationToken);
            tcpServerForHermesConfiguration.Initialize(cancellationToken);
            tcpServerForDownlineMachine.Initialize(cancellationToken);
        }

        private void InitializeClientToUplineMachine(CancellationToken cancellationToken)
        {
            // The token only prevents a task that has not yet started; once running, the blocking
            // Connect and Read calls do not observe it.
            Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask("Connect to upline machine", nameof(InitializeClientToUplineMachine));
                try
                {
                    // This is assigned on the background thread and read by SendToUplineMachine
                    // and Dispose; until it is set, upline sends are dropped.
                    tcpClientToUpstreamMachine = new TcpClient();
                    // Connect blocks and throws if nothing listens; the outer catch logs this and
                    // the task ends without retrying.
                    tcpClientToUpstreamMachine.Connect(ipAddressUplineMachine, portUplineMachine);
                    Utils.ReportProgress("Connected to upline machine");
                    var stream = tcpClientToUpstreamMachine.GetStream();
                    var bytes = new byte[1024];
                    int i;

                    // Read returns 0 only when the peer closes the connection; each chunk is
                    // whatever bytes arrived, so one XML message can be split across chunks, or
                    // several can share one.
                    while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
                    {
                        try
                        {
                            // Only the i bytes just read are copied, e.g. 300 read gives a
                            // 300-byte array, so stale bytes from earlier reads are never passed
                            // on.
                            var bytes2 = new byte[i];
                            Array.Copy(bytes, bytes2, bytes2.Length);
                            ParseUplineMachine(bytes2);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one chunk is logged and reading continues.
                            Utils.HandleException(ex, false);
                        }
                    }

                    // Reaching here means the peer closed the connection; the throw routes that
                    // case into the handler below, after which the task ends with no reconnect.
                    throw new DisconnectedException("The upline machine has been disconnected (it may be shutdown)",
                        ApplicationErrors.UplineMachineHasShutDownSocket);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }, cancellationToken);
        }
        #endregion

        #region Implementation of ISupportsReportConfiguration

        public void ReportConfiguration(System.Xml.XmlWriter writer)
        {
        }
        #endregion

        #region Implementation of ISupportsSanityCheck

        public void SanityCheck()
        {
        }
        #endregion
        #endregion

        #region Implementation of IDisposable

        /// <summary>Closes the TCP-connection.</summary>
        public void Dispose()
        {
            // Closing the client also closes its stream, so a Read pending in the background task
            // ends with an exception that the task's outer catch logs.
            tcpClientToUpstreamMachine?.Close();
            tcpClientToUpstreamMachine = null;
        }
        #endregion

        #region Local methods

        private void ParseUplineMachine(Byte[] bytes)
        {
            LogReceive("UplineMachine", Utils.ByteArrayToString(bytes));
        }
        #endregion

        #region Static methods

        /// <summary>Only once a new version is found, upgrade the user setting to the most recent state.</summary>
        static HermesImpl()
        {
            // A static constructor runs once, before the first instance or static member is used.
            UpgradeUserSettings();
        }

        private static void LogReceive(string sender, string msg)
        {
            // The trace line reads "<timestamp> < Hermes_<sender>.<msg>"; "<" marks received data
            // and ">" marks send notices.
            Trace.WriteLine(Utils.Timestamp + " < " + "Hermes" + "_" + sender + "." + msg);
        }
        #endregion

        #region Fields

        private readonly string ipAddressUplineMachine = "127.0.0.1";
        private const int portUplineMachine = 50101;
        /// <summary>
        /// Listens on every local interface at this port.
        /// </summary>
        private readonly ConvenienceClassTcpServer tcpServerForHermesConfiguration = new ConvenienceClassTcpServer
        {
            NameOtherEntity = "Hermes configuration server",
            Port = 1248,
        };
        private readonly ConvenienceClassTcpServer tcpServerForDownlineMachine = new ConvenienceClassTcpServer
        {
            NameOtherEntity = "Downline machine",
            Port = 50102,
        };

        /// <summary>TCP socket.</summary>
        private TcpClient tcpClientToUpstreamMachine;

        /// <summary>
        /// Backing field for Online.
        /// </summary>
        private bool _online;

        private System.Windows.UIElement _userControl;

        public System.Windows.UIElement UserControl => _userControl;
        #endregion

        #region Usercontrol settings
        private static void UpgradeUserSettings()
        {
            var userSettings = Properties.Settings.Default;
            // When the flag is set, Upgrade brings in the previous version's settings; the flag is
            // then cleared and saved so the next start skips this step.
            if (userSettings.UpgradeSettings)
            {
                userSettings.Upgrade();
                userSettings.UpgradeSettings = false;
                userSettings.Save();
            }
            // ReSharper disable once ArrangeStaticMemberQualifier
            Trace.WriteLine("App.config (" + userSettings.GetType().FullName + "):");
            Trace.WriteLine(GetAppConfig());
        }

        private static string GetAppConfig()
        {
            return string.Empty;
        }
        #endregion 

        #region Implementation of IRemoteOnline

        /// <summary>Occurs when board is available.</summary>
        public event EventHandler<BoardAvailableEventArgs> UplineMachineHasBoardAvailableEvent;

        /// <summary>Occurs when another machine becomes busy or not busy.</summary>
        public event EventHandler<InlineMachineReadyEventArgs> DownlineMachineIsReadyEvent;
        #endregion

        #region ISimpleInlineMachineMef

        public bool Online
        {
            get => _online;
            private set
            {
                // Comparing first means PropertyChanged fires only on a real change.
                if (_online != value)
                {
                    _online = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool SigmaIsReady { get; private set; }
        public bool SigmaHasBoardAvailable { get; private set; }
        public bool SigmaHasFailedBoardAvailable { get; private set; }

        /// <summary>Tells the upline machine that this machine can (no longer) take a board.</summary>
        public void SetSigmaIsReady(bool ready)
        {
            // The message goes out, or is dropped if not connected, before the flag is updated.
            SendToUplineMachine(ready ? "<MachineReady FailedBoard=\"0\" />" : "<RevokeMachineReady />");
            SigmaIsReady = ready;
        }

        /// <summary>Offers a good board to the downline machine, or revokes the offer.</summary>
        public void SetSigmaHasBoardAvailable(bool available)
        {
            // Each call with true sends a fresh offer with a new board id, even if an offer is
            // already outstanding; false sends a revoke.
            tcpServerForDownlineMachine.Send(HermesMessage(available ? BoardAvailable(1) : "<RevokeBoardAvailable />"));
            SigmaHasBoardAvailable = available;
        }

        /// <summary>Offers a failed board to the downline machine, or revokes the offer.</summary>
        public void SetSigmaHasFailedBoardAvailable(bool available)
        {
            tcpServerForDownlineMachine.Send(HermesMessage(available ? BoardAvailable(2) : "<RevokeBoardAvailable />"));
            SigmaHasFailedBoardAvailable = available;
        }

        /// <summary>FailedBoard: 1 good board, 2 failed board; a new board id each offer.</summary>
        private static string BoardAvailable(int failedBoard)
        {
            // Produces, for example, BoardId set to a 36-character GUID, BoardIdCreatedBy set to
            // this computer's name, FailedBoard set to 1 or 2, and FlippedBoard always 1.
            return $"<BoardAvailable BoardId=\"{Guid.NewGuid()}\" BoardIdCreatedBy=\"{Environment.MachineName}\" FailedBoard=\"{failedBoard}\" FlippedBoard=\"1\" />";
        }

        /// <summary>Wraps one message in the Hermes envelope (IPC-HERMES-9852), UTF-8.</summary>
        private static byte[] HermesMessage(string message)
        {
            // Local time with milliseconds to three digits and no UTC offset; the invariant
            // culture keeps the separators fixed, e.g. "<RevokeMachineReady />" becomes "<Hermes
            // Timestamp=\"…\"><RevokeMachineReady /></Hermes>".
            var timestamp = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
            return System.Text.Encoding.UTF8.GetBytes($"<Hermes Timestamp=\"{timestamp}\">{message}</Hermes>");
        }

        private void SendToUplineMachine(string message)
        {
            // A local copy keeps the check and the write on the same instance if another thread
            // replaces the field; Connected reflects the last I/O, so Write can still throw to the
            // caller.
            var client = tcpClientToUpstreamMachine;
            if (client == null || !client.Connected)
            {
                Trace.WriteLine(Utils.Timestamp + " > Hermes_UplineMachine not connected, not sent: " + message);
                return;
            }
            var bytes = HermesMessage(message);
            client.GetStream().Write(bytes, 0, bytes.Length);
        }
        #endregion
    }

    /// <summary>
    /// Serves one client at a time on Port; Port and NameOtherEntity must be set before Initialize.
    /// </summary>
    public class ConvenienceClassTcpServer : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        public int Port { get; set; }
        public string NameOtherEntity { get; set; }
        #region IRemoteOnlinebackingfield
        public bool Online
        {
            get => _online;
            private set
            {
                if (_online != value)
                {
                    _online = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion
        #region Methods

        /// <summary>Initialize the TCP-listener.</summary>
        /// <param name="cancellationToken"><see cref="CancellationToken" /></param>
        public void Initialize(CancellationToken cancellationToken)
        {
            // Start runs synchronously, so a bind failure reaches the caller of Initialize.
            tcpListener = new TcpListener(IPAddress.Any, Port);
            tcpListener.Start();

            // LongRunning asks for a dedicated thread because the loop blocks in Accept and Read.
            Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask("ListenLoop '" + NameOtherEntity + "'", nameof(Initialize));
                try
                {
                    ListenLoop(cancellationToken);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        #region Local methods
        private void ListenLoop(CancellationToken cancellationToken)
        {
            // Grows by one second per accept-side failure and is never reset: failure n waits n
            // seconds, so after the 60th failure (1+…+60 = 1830 seconds in total) the loop ends.
            var secondsWaitingToReconnect = 1;
            // Cancellation is checked only between connections; a blocked AcceptTcpClient does not
            // observe it.
            while (!cancellationToken.IsCancellationRequested)
            {
                TcpClient tcpClientFromOtherEntity = null;

                try
                {
                    Utils.ReportProgress("Waiting for '" + NameOtherEntity + "'");
                    tcpClientFromOtherEntity = tcpListener.AcceptTcpClient();
                    var stream = tcpClientFromOtherEntity.GetStream();
                    // The stream is published so that Send can write from other threads while this
                    // thread reads.
                    _stream = stream;
                    Utils.ReportProgress("'" + NameOtherEntity + "' connected");
                    Online = true;

                    // IO and socket errors from a dropped peer are logged as expected; the
                    // disconnect and cancellation exceptions fall to the general catch; every case
                    // returns to accepting.
                    try
                    {
                        StartListening(stream, cancellationToken);
                    }
                    catch (IOException ex)
                    {
                        Utils.HandleExpectedException(ex, false, false);
                        Utils.ReportProgress(ex.Message);
                    }
                    catch (SocketException ex)
                    {
                        Utils.HandleExpectedException(ex, false, false);
                        Utils.ReportProgress(ex.Message);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                    finally
                    {
                        // The stream is cleared before Online goes false, so later sends are
                        // dropped instead of written to a closed stream.
                        _stream = null;
                        Online = false;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                    // Waiting on the token's handle returns early if cancellation is requested.
                    cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(secondsWaitingToReconnect++));
                    if (secondsWaitingToReconnect > 60)
                    {
                        Trace.WriteLine("Too many errors, give up");
                        break;
                    }
                }
                finally
                {
                    // Runs on both paths, so each accepted client is closed before the next
                    // accept.
                    tcpClientFromOtherEntity?.Close();
                }
            }
        }

        private void StartListening(Stream stream, CancellationToken cancellationToken)
        {
            Utils.ReportProgress("Listening to '" + NameOtherEntity + "' ...");
            var bytes = new byte[1024];
            int i;

            while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
            {
                try
                {
                    var bytes2 = new byte[i];
                    Array.Copy(bytes, bytes2, bytes2.Length);
                    LogReceive(Utils.ByteArrayToString(bytes2));
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }

                // Checked only after a chunk arrives; the resulting exception leaves this method,
                // and the while condition in ListenLoop then ends the loop.
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Reached only when the client closes its side; ListenLoop logs the exception and goes
            // back to accepting.
            throw new DisconnectedException("The '" + NameOtherEntity + "' has been disconnected (it may be shutdown)",
                ApplicationErrors.OtherEntityHasShutDownSocket);
        }

        /// <summary>Sends to the connected client; without one the bytes are logged and dropped.</summary>
        public void Send(byte[] bytes)
        {
            // Snapshot of the stream that ListenLoop may clear at any time.
            var stream = _stream;
            if (stream == null)
            {
                Trace.WriteLine(Utils.Timestamp + " > Hermes_" + NameOtherEntity + " not connected, not sent");
                return;
            }
            stream.Write(bytes, 0, bytes.Length);
        }

        #region Logging
        private void LogReceive(String msg)
        {
            Trace.WriteLine(Utils.Timestamp + " < " + "Hermes" + "_" + NameOtherEntity + "." + msg);
        }
        #endregion
        #endregion
        #endregion

        #region Implementation of IDisposable

        /// <summary>Marks this instance as disposed.</summary>
        protected virtual void Dispose(bool disposing)
        {
            // Sets the flag once; repeated calls change nothing further.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
        }
        #endregion

        #region Fields
        private bool disposedValue;
        private TcpListener tcpListener;
        /// <summary>
        /// Non-null only while a client is connected; written by the accept thread and read by
        /// Send.
        /// </summary>
        private Stream _stream;
        private bool _online;
        #endregion
    }
}
