/*
 * Connects to a TCP server as a client, reconnecting in the background, and passes each chunk it
 * reads to a single registered IReceiver. Initialize starts a long-running task that retries
 * Connect every half second while the server refuses. Once connected, an optional initial data
 * exchange runs, and a second task reads the stream until the server closes it. A lost connection
 * marks the communicator offline and starts the retry loop again, while other read errors leave it
 * offline. Online changes raise PropertyChanged and reach the receiver, and a receiver that also
 * implements ISupportsChangeConnectionState is told Connecting, Connected and Disconnected.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.Communicators.TCP
{
    public class TcpClientCommunicator : BindableBase, ICommunicator, IDisposable
    {
        private readonly string _hostName;
        private readonly string _ipAddress;
        private readonly int _port;
        private readonly IMainLoggerInterceptor _log;
        /// <summary>
        /// Size of the reusable read buffer, which caps the bytes handed to the receiver in one
        /// call.
        /// </summary>
        private readonly int _inBufferSize;
        private TcpClient _tcpClient;
        private Stream _stream;
        /// <summary>
        /// Both this field and _supportsChangeConnectionState are set only by RegisterReceiver; the
        /// second is null when the receiver lacks that interface.
        /// </summary>
        private IReceiver _receiver;
        private ISupportsChangeConnectionState _supportsChangeConnectionState;
        private bool _online;
        private string _lastMessage;
        private bool _disposed;

        public bool Online
        {
            get
            {
                return _online;
            }
            // Notifies only on a real change, so assigning the same value again raises nothing; it
            // is assigned from the background tasks.
            private set
            {
                if (_online != value)
                {
                    _online = value;
                    RaisePropertyChanged(nameof(Online));
                    _receiver?.OnlineStateChanged(this, _online);
                }
            }
        }

        public TcpClientCommunicator(string hostName, string ipAddress, int port, int inBufferSize, IMainLoggerInterceptor log)
        {
            log.Logger.Information($"{GetType().Name}.{nameof(TcpClientCommunicator)}({nameof(hostName)}: '{hostName}', {nameof(ipAddress)}: '{ipAddress}', {nameof(port)}: {port}, {nameof(inBufferSize)}: {inBufferSize})");
            _hostName = hostName;
            _ipAddress = ipAddress;
            _port = port;
            _inBufferSize = inBufferSize;
            _log = log;
        }

        /// <summary>
        /// Returns at once and connects on a background task. Register the receiver first, because
        /// it is read while connecting and receiving.
        /// </summary>
        public void Initialize(CancellationToken cancellationToken)
        {
            InitiateConnection(cancellationToken);
        }

        /// <summary>
        /// The loop runs on the token passed in, so it retries until a connect succeeds, the token
        /// is cancelled or the communicator is disposed.
        /// </summary>
        private void InitiateConnection(CancellationToken e)
        {
            var cancellationToken = e;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    while (!cancellationToken.IsCancellationRequested && !_disposed)
                    {
                        try
                        {
                            Connect(cancellationToken);
                            // The exchange runs on this retry task before the loop breaks; if it
                            // fails the failure is logged and the connection stays up.
                            if (_receiver is IWantsInitialDataExchange receiverAsync)
                            {
                                try
                                {
                                    receiverAsync.InitialDataExchange(cancellationToken);
                                }
                                catch (Exception exception)
                                {
                                    HandleException(exception);
                                }
                            }

                            // One success ends the loop, because the listening task calls
                            // InitiateConnection again after a disconnect.
                            break;
                        }
                        catch (SocketException)
                        {
                            // A refused or failed connect waits 0.5 s on the token's wait handle,
                            // so cancelling the token cuts the pause short; this exception is not
                            // logged.
                            cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.5));
                        }
                        catch (Exception exception)
                        {
                            // Any other exception is logged and the loop retries at once, without
                            // the pause.
                            HandleException(exception);
                        }
                    }
                }
                catch (Exception exception)
                {
                    HandleException(exception);
                }
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void Connect(CancellationToken cancellationToken)
        {
            // When already connected this returns early, so the caller still runs the initial
            // exchange and then leaves its loop.
            if (Online)
            {
                _log.Logger.Information($"Already online");
                return;
            }

            _supportsChangeConnectionState?.ChangeConnectionState(ConnectionState.Connecting);

            // A new TcpClient is created for each attempt; the blocking Connect throws
            // SocketException when the server cannot be reached, which the retry loop catches.
            _tcpClient = new TcpClient();
            _tcpClient.Connect(_ipAddress, _port);
            _stream = _tcpClient.GetStream();

            Online = true;

            _supportsChangeConnectionState?.ChangeConnectionState(ConnectionState.Connected);

            // Reading runs on its own long-running task so this method returns and the retry loop
            // can finish.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    StartListening(cancellationToken);
                }
                catch (IOException exception)
                {
                    // IOException from the stream and DisconnectedException from a clean close
                    // both count as a lost connection: offline, Disconnected reported, and the
                    // retry loop restarted with the same token.
                    HandleException(exception);
                    Online = false;
                    _supportsChangeConnectionState?.ChangeConnectionState(ConnectionState.Disconnected);
                    InitiateConnection(cancellationToken);
                }
                catch (DisconnectedException exception)
                {
                    HandleException(exception);
                    Online = false;
                    _supportsChangeConnectionState?.ChangeConnectionState(ConnectionState.Disconnected);
                    InitiateConnection(cancellationToken);
                }
                catch (Exception exception)
                {
                    // Any other failure reports Disconnected but starts no reconnection.
                    HandleException(exception);
                    Online = false;
                    _supportsChangeConnectionState?.ChangeConnectionState(ConnectionState.Disconnected);
                }
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void StartListening(CancellationToken cancellationToken)
        {
            ReportProgress("Listening ...");
            byte[] buffer = new byte[_inBufferSize];
            int bytesRead;
            // Read blocks until data arrives and returns 0 only when the server closes its side,
            // which ends the loop.
            while ((bytesRead = _stream.Read(buffer, 0, buffer.Length)) != 0)
            {
                try
                {
                    // The buffer is reused, so each chunk is copied out; with a 1024-byte buffer
                    // and 10 bytes read, the receiver gets a 10-byte array. Chunk boundaries
                    // follow TCP reads, not message boundaries.
                    byte[] data = new byte[bytesRead];
                    Array.Copy(buffer, data, data.Length);

                    _receiver?.Receive(this, data, cancellationToken);
                }
                catch (Exception ex)
                {
                    // A receiver exception is logged and reading goes on.
                    HandleException(ex);
                }
            }

            throw new DisconnectedException("The TCP server has disconnected (it may be shutdown)");
        }

        public void RegisterReceiver(IReceiver receiver)
        {
            _receiver = receiver;
            // A later call replaces the earlier receiver.
            _supportsChangeConnectionState = receiver as ISupportsChangeConnectionState;
        }

        public void Send(byte[] bytes)
        {
            // Throws before the first successful connect; the write runs on the caller's thread.
            if (_stream == null)
                throw new TcpClientCommunicatorException("No connection");
            _stream.Write(bytes, 0, bytes.Length);
        }

        private void HandleException(Exception ex)
        {
            // Logs the message and stack trace at Error level between separator lines and rethrows
            // nothing.
            string separator = "\n-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-\n";
            string message = separator + ex.Message + "\n";
            message = message + ex.StackTrace + "\n";
            message += "\n-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-\n";
            _log.Logger.Error(message);
        }

        private void ReportProgress(string message)
        {
            // Consecutive identical messages are logged once. The interpolation places the
            // constant 0 right-aligned in three characters, so each entry reads "Progress:   0%
            // ...".
            if (_lastMessage == message)
                return;
            _log.Logger.Information($"Progress: {0,3}% {message}");
            _lastMessage = message;
        }

        protected virtual void Dispose(bool disposing)
        {
            _log.Logger.Debug(GetType().Name + ".Dispose");
            if (_disposed)
                return;

            if (disposing)
            {
                // The flag is set before the stream is released, so a reconnect started by the
                // listening task's handler sees it and exits without connecting.
                _disposed = true;
                _stream?.Dispose();
                _tcpClient?.Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
