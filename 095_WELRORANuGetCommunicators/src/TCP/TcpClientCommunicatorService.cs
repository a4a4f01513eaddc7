/*
 * Connects to a TCP server as a client and reports through the request objects and handler
 * delegates of CommunicatorServiceBase instead of an IReceiver. Initialize starts a background
 * retry loop that connects, invokes the initial-data-exchange handler and stops. A separate
 * long-running task then reads the stream and hands each chunk to the async and plain receive
 * handlers. States are written into ConnectionStateRequest and passed to the connection-state
 * handler at Connecting, Connected and Disconnected. A lost connection restarts the retry loop,
 * while other read errors leave the service offline.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.Communicators.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.Communicators.TCP
{
    public class TcpClientCommunicatorService : CommunicatorServiceBase, ICommunicatorServiceBase, ICommunicator, IDisposable
    {
        /// <summary>
        /// Host, address, port, buffer size and logger are inherited; only the connection objects
        /// and the disposal flag are kept here.
        /// </summary>
        private TcpClient _tcpClient;
        private Stream _stream;
        private bool _disposed;

        public TcpClientCommunicatorService(string hostName, string ipAddress, int port, int inBufferSize, IMainLoggerInterceptor log)
        {
            log.Logger.Information($"{GetType().Name}.{nameof(TcpClientCommunicator)}({nameof(hostName)}: '{hostName}', {nameof(ipAddress)}: '{ipAddress}', {nameof(port)}: {port}, {nameof(inBufferSize)}: {inBufferSize})");
            _hostName = hostName;
            _ipAddress = ipAddress;
            _port = port;
            _inBufferSize = inBufferSize;
            _log = log;
        }

        /// <summary>
        /// Returns at once and connects on a background task. Set the handlers beforehand, because
        /// they are read as soon as a connection succeeds.
        /// </summary>
        public void Initialize(CancellationToken cancellationToken)
        {
            InitiateConnection(cancellationToken);
        }

        /// <summary>
        /// The parameter is ignored. Retries run on a never-cancelled default token until a connect
        /// succeeds or the communicator is disposed.
        /// </summary>
        private void InitiateConnection(CancellationToken e)
        {
            var cancellationToken = new CancellationToken();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    while (!cancellationToken.IsCancellationRequested && !_disposed)
                    {
                        try
                        {
                            Connect(cancellationToken);
                            try
                            {
                                // Runs on the retry task right after a connect; a failure is
                                // logged and the connection stays up.
                                _initialDataExchangHandler?.Invoke(InitialDataExchangeRequest);
                            }
                            catch (Exception exception)
                            {
                                HandleException(exception);
                            }
                            // One success is enough, because the listening task calls
                            // InitiateConnection again after a disconnect.
                            break;
                        }
                        catch (SocketException exception)
                        {
                            // A SocketException pauses 0.5 s before it is logged. Because this
                            // token is never cancelled, the pause always lasts the full half
                            // second.
                            cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.5));
                            HandleException(exception);
                        }
                        catch (Exception exception)
                        {
                            // Other exceptions are logged and retried with no pause.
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
            // Online is inherited; if it is already set, Connect returns early and the caller runs
            // the exchange handler again.
            if (Online)
            {
                _log.Logger.Information($"TcpClientCommunicatorService.Connect: Already online");
                return;
            }

            // The same ConnectionStateRequest is updated and passed on for each state change.
            ConnectionStateRequest.ConnectionState = ConnectionState.Connecting;
            _connectionStateHandler?.Invoke(ConnectionStateRequest);

            _tcpClient = new TcpClient();
            _tcpClient.Connect(_ipAddress, _port);
            _stream = _tcpClient.GetStream();

            Online = true;
            ConnectionStateRequest.ConnectionState = ConnectionState.Connected;
            _connectionStateHandler?.Invoke(ConnectionStateRequest);

            // The token passed on is the never-cancelled one created in InitiateConnection.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    StartListening();
                }
                catch (IOException exception)
                {
                    // IOException and DisconnectedException both mean a lost connection: offline,
                    // Disconnected reported, and the retry loop restarted.
                    HandleException(exception);
                    Online = false;
                    ConnectionStateRequest.ConnectionState = ConnectionState.Disconnected;
                    _connectionStateHandler?.Invoke(ConnectionStateRequest);
                    InitiateConnection(cancellationToken);
                }
                catch (DisconnectedException exception)
                {
                    HandleException(exception);
                    Online = false;
                    ConnectionStateRequest.ConnectionState = ConnectionState.Disconnected;
                    _connectionStateHandler?.Invoke(ConnectionStateRequest);
                    InitiateConnection(cancellationToken);
                }
                catch (Exception exception)
                {
                    // Other failures report Disconnected without reconnecting.
                    HandleException(exception);
                    Online = false;
                    ConnectionStateRequest.ConnectionState = ConnectionState.Disconnected;
                    _connectionStateHandler?.Invoke(ConnectionStateRequest);
                }
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public void RegisterReceiver(IReceiver receiver)
        {
        }

        private void StartListening()
        {
            byte[] buffer = new byte[_inBufferSize];
            // With no stream the method returns normally, and the listening task ends with no
            // state change.
            if (_stream != null)
            {
                int bytesRead;
                while ((bytesRead = _stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    try
                    {
                        // Each chunk is copied into an array of the exact length read; 10 bytes
                        // read into a 4096-byte buffer give a 10-byte array.
                        byte[] data = new byte[bytesRead];
                        Array.Copy(buffer, data, data.Length);

                        ReceiverRequest.ReceivedMessage = data;
                        // The async handler runs before the plain one. If it throws, the plain one
                        // is skipped for that chunk; either exception is logged and reading goes
                        // on.
                        _receiverAsyncHandler?.Invoke(ReceiverRequest);
                        _receiverHandler?.Invoke(ReceiverRequest);
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex);
                    }
                }

                // Reached only when Read returns 0, that is, when the server has closed the
                // connection.
                throw new DisconnectedException("The TCP server has disconnected (it may be shutdown)");
            }
        }

        public void Send(byte[] bytes)
        {
            // Throws before the first successful connect.
            if (_stream == null)
                throw new TcpClientCommunicatorException("No connection");
            _stream.Write(bytes, 0, bytes.Length);
        }

        protected virtual void Dispose(bool disposing)
        {
            _log.Logger.Debug(GetType().Name + ".Dispose");
            if (_disposed)
                return;

            if (disposing)
            {
                // Set before the stream is closed, so a reconnect started from the listening
                // task's handler exits without connecting.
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
