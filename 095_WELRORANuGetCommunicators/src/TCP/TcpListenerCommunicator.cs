/*
 * Accepts TCP connections from one peer at a time and hands each received chunk to the registered
 * IReceiver. Initialize builds a listener on any address or on a parsed one, and a long-running
 * task starts it and enters the accept loop. Each accepted socket is read until the peer closes
 * it, a read fills the whole buffer or an error occurs; the socket is then closed and the loop
 * accepts again. Send writes to the current socket, and a failed send marks the communicator
 * offline, which also ends the receive loop. Online changes raise PropertyChanged and reach the
 * receiver.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.Communicators.TCP
{
    public class TcpListenerCommunicator : BindableBase, ICommunicator, IDisposable
    {
        private readonly string _hostName;
        /// <summary>
        /// Chooses IPAddress.Any over parsing _ipAddress when the listener is built.
        /// </summary>
        private readonly bool _anyIpAddress;
        private readonly string _ipAddress;
        private readonly int _port;
        private readonly int _inBufferSize;
        private readonly IMainLoggerInterceptor _log;
        private TcpListener _tcpListener;
        private IReceiver _receiver;
        /// <summary>
        /// The connection accepted most recently; each accept replaces it, and Send writes to it.
        /// </summary>
        private Socket _socket;
        private bool _online;
        private string _lastMessage;
        private bool _disposed;

        public bool Online
        {
            get
            {
                return _online;
            }
            // Raises PropertyChanged and tells the receiver only on a real change; both the accept
            // loop and Send assign it.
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

        public TcpListenerCommunicator(string hostName, bool anyIpAddress, string ipAddress, int port, int inBufferSize, IMainLoggerInterceptor log)
        {
            log.Logger.Information($"{GetType().Name}.{nameof(TcpClientCommunicator)}({nameof(hostName)}: '{hostName}', {nameof(ipAddress)}: '{ipAddress}', {nameof(port)}: {port}, {nameof(inBufferSize)}: {inBufferSize})");
            _hostName = hostName;
            _anyIpAddress = anyIpAddress;
            _ipAddress = ipAddress;
            _port = port;
            _inBufferSize = inBufferSize;
            _log = log;
        }

        public void Initialize(CancellationToken cancellationToken)
        {
            _log.Logger.Debug(GetType().Name + ".Initialize");

            // IPAddress.Parse throws FormatException here, on the caller's thread, when _ipAddress
            // is not a valid address.
            if (_anyIpAddress)
                _tcpListener = new TcpListener(IPAddress.Any, _port);
            else
                _tcpListener = new TcpListener(IPAddress.Parse(_ipAddress), _port);
            // The task gets a token that is never cancelled, so a cancelled caller token cannot
            // keep it from starting; the caller's token goes only to the receiver.
            var noCancellation = new CancellationToken();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Start throws, for example when the port is already in use; that is logged
                    // and reported with a request to restart.
                    _tcpListener.Start();
                    // _receiver is read when the task runs and then kept by the loop, so
                    // RegisterReceiver has to be called before Initialize. ListenLoop is async
                    // void, so this task ends at its first await and the loop continues on its
                    // own.
                    ListenLoop(_receiver, cancellationToken);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                    ReportProgress(ex.Message + Environment.NewLine + "Restart this simulation");
                }
            }, noCancellation, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public void RegisterReceiver(IReceiver receiver)
        {
            _receiver = receiver;
        }

        public void Send(byte[] bytes)
        {
            try
            {
                // Before any accept this throws, and the catch below logs it, sets Online to false
                // and rethrows.
                if (_socket == null)
                    throw new Exception(_hostName + ": Trying to send a message while not yet connected");
                _socket.Send(bytes);
                // A successful send also marks the communicator online.
                Online = true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                // Online false also stops the receive loop once its current Receive returns.
                Online = false;
                throw;
            }
        }

        private async void ListenLoop(IReceiver dataReceiver, CancellationToken cancellationToken)
        {
            // sleepTime grows by one second with each unexpected error and is never reset: the
            // first error sleeps 1 s, the 60th sleeps 60 s and leaves sleepTime at 61, which ends
            // the loop after 1830 s of sleep in all.
            var sleepTime = 1;
            while (!_disposed)
            {
                try
                {
                    if (_anyIpAddress)
                        ReportProgress(string.Format("Waiting for '{0}' at port {1}", _hostName, _port));
                    else
                        ReportProgress(string.Format("Waiting for '{0}' at port {1}, from {2}", _hostName, _port, _ipAddress));
                    // Waits for the next client without blocking; the previous socket was already
                    // closed by the finally below.
                    _socket = await _tcpListener.AcceptSocketAsync();
                    _socket.ReceiveBufferSize = _inBufferSize;
                    _log.Logger.Information(string.Format("{0} = {1} [bytes]", "ReceiveBufferSize", _socket.ReceiveBufferSize));
                    _log.Logger.Information(string.Format("{0}    = {1} [bytes]", "SendBufferSize", _socket.SendBufferSize));
                    ReportProgress(string.Format("{0} connected @ '{1}'", _hostName, _socket.RemoteEndPoint));
                    Online = true;
                    try
                    {
                        while (Online && !_disposed)
                        {
                            // The array matches ReceiveBufferSize as the socket reports it after
                            // being set from _inBufferSize.
                            byte[] bytes = new byte[_socket.ReceiveBufferSize];
                            int bytesRead = _socket.Receive(bytes);
                            // A read that fills the whole array counts as a message that may be
                            // cut off, and the exception drops this connection. With 8192 bytes, a
                            // read of 8192 closes the socket while a read of 8191 is delivered.
                            if (bytesRead == _socket.ReceiveBufferSize)
                                throw new TcpListenerCommunicatorException(string.Format("Receiving {0} [bytes]. This is the max bufer size. The message has probably not been received completely", (object)bytesRead));
                            // Zero bytes means the peer closed its side.
                            if (bytesRead == 0)
                                throw new TcpListenerCommunicatorException("'" + _hostName + "' has been disconnected (it may be shutdown)");

                            byte[] buffer = new byte[bytesRead];
                            Array.Copy(bytes, buffer, buffer.Length);

                            try
                            {
                                // A receiver failure is logged for that chunk and does not close
                                // the connection.
                                dataReceiver.Receive(this, buffer, cancellationToken);
                            }
                            catch (Exception ex)
                            {
                                HandleException(ex);
                            }
                        }
                    }
                    catch (SocketException ex)
                    {
                        HandleException(ex);
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex);
                    }
                    finally
                    {
                        // Whatever ended the receive loop, Online is reset and the socket closed
                        // before the next accept.
                        Online = false;
                        _socket.Close();
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    // Logged, and the loop goes round again; after Dispose the while condition
                    // ends it.
                    HandleException(ex);
                }
                catch (InvalidOperationException ex)
                {
                    // AcceptSocketAsync throws InvalidOperationException when the listener has not
                    // been started; the exception is wrapped with a hint about the configured
                    // address and retried after 1 ms.
                    HandleException(new TcpListenerCommunicatorException("Possibily no network adapter matches the IP address configured for the " + _hostName, ex));
                    Thread.Sleep(1);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                    Thread.Sleep(TimeSpan.FromSeconds(sleepTime++));
                    if (sleepTime > 60)
                    {
                        _log.Logger.Information(this.GetType().Name + ".ListenLoop: Too many errors, give up");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Logs the message and stack trace at Error level between separator lines and rethrows
        /// nothing.
        /// </summary>
        private void HandleException(Exception ex)
        {
            var message = "\n-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-\n";
            message = message + ex.Message + "\n";
            message = message + ex.StackTrace + "\n";
            message += "\n-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-\n";
            _log.Logger.Error(message);
        }

        private void ReportProgress(string message)
        {
            // Consecutive identical messages are logged once; the {0,3} places a constant 0, so
            // each line shows "  0%".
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
                // Stopping the listener makes a pending accept fail, and the flag ends the loop.
                // An accepted socket is not closed here; the receive loop's finally closes it once
                // its current Receive returns.
                _tcpListener?.Stop();
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
