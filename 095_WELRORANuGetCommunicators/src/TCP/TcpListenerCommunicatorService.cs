/*
 * Accepts TCP connections from one peer at a time and passes each received chunk to the receive
 * handler of CommunicatorServiceBase, together with the caller's cancellation token. Initialize
 * builds the listener, and a long-running task starts it and runs the accept loop. The loop reads
 * each connection until the peer closes it, the buffer fills or an error occurs, then closes the
 * socket and accepts again. Send writes to the current socket, and a failed send sets Online
 * false, which also ends the current receive loop. Configuration fields and Online come from the
 * base class.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.Communicators.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.Communicators.TCP
{
    public class TcpListenerCommunicatorService : CommunicatorServiceBase, ICommunicator, IDisposable
    {
        /// <summary>
        /// The connection accepted most recently, and the one Send writes to; each accept replaces
        /// it.
        /// </summary>
        private TcpListener _tcpListener;
        private Socket _socket;
        private bool _disposed;

        public TcpListenerCommunicatorService(string hostName, bool anyIpAddress, string ipAddress, int port, int inBufferSize, IMainLoggerInterceptor log)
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
            // Picks IPAddress.Any or parses _ipAddress; a malformed address throws FormatException
            // here, on the caller's thread.
            _tcpListener = _anyIpAddress ? new TcpListener(IPAddress.Any, _port) : new TcpListener(IPAddress.Parse(_ipAddress), _port);
            // The task gets a new token that is never cancelled, so it always starts whatever the
            // caller's token says.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Start failures, such as a port already in use, land in the catch below.
                    // ListenLoop is async void, so this task ends at its first await while the
                    // loop keeps running.
                    _tcpListener.Start();
                    // The caller's token is handed on to the loop and receivers.
                    ListenLoop(cancellationToken);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                    ReportProgress(ex.Message + Environment.NewLine + "Restart this simulation");
                }
            }, new CancellationToken(), TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private async void ListenLoop(CancellationToken cancellationToken)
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
                    // A null listener gives a null socket, and the loop goes round again at once.
                    _socket = _tcpListener != null ? await _tcpListener.AcceptSocketAsync() : null;
                    if (_socket != null)
                    {
                        _socket.ReceiveBufferSize = _inBufferSize;
                        _log.Logger.Information(string.Format("{0} = {1} [bytes]", "ReceiveBufferSize", _socket.ReceiveBufferSize));
                        _log.Logger.Information(string.Format("{0}    = {1} [bytes]", "SendBufferSize", _socket.SendBufferSize));
                        ReportProgress(string.Format("{0} connected @ '{1}'", _hostName, _socket.RemoteEndPoint));
                        Online = true;
                        try
                        {
                            while (Online && !_disposed)
                            {
                                // The array is sized to the ReceiveBufferSize the socket reports
                                // after being set from _inBufferSize.
                                byte[] bytes = new byte[_socket.ReceiveBufferSize];
                                int bytesRead = _socket.Receive(bytes);
                                // A read that fills the array counts as a message that may be cut
                                // off and drops this connection. With 4096 bytes, a read of 4096
                                // closes the socket while a read of 4095 is delivered.
                                if (bytesRead == _socket.ReceiveBufferSize)
                                    throw new TcpListenerCommunicatorException(string.Format("Receiving {0} [bytes]. This is the max bufer size. The message has probably not been received completely", (object)bytesRead));
                                // Zero bytes means the peer closed its side.
                                if (bytesRead == 0)
                                    throw new TcpListenerCommunicatorException("'" + _hostName + "' has been disconnected (it may be shutdown)");

                                byte[] buffer = new byte[bytesRead];
                                Array.Copy(bytes, buffer, buffer.Length);

                                try
                                {
                                    // The request is updated for each chunk before the handler
                                    // runs; a handler exception is logged and receiving goes on.
                                    ReceiverRequest.CancellationToken = cancellationToken;
                                    ReceiverRequest.ReceivedMessage = buffer;
                                    _receiverHandler?.Invoke(ReceiverRequest);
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
                            // Runs whatever ended the inner loop, so every new accept starts
                            // offline with the old socket closed.
                            Online = false;
                            _socket.Close();
                        }
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    HandleException(ex);
                }
                catch (InvalidOperationException ex)
                {
                    // Accepting on a listener that has not been started throws
                    // InvalidOperationException; it is wrapped with an address hint and retried
                    // after 1 ms.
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

        public void RegisterReceiver(IReceiver receiver)
        {
        }

        public void Send(byte[] bytes)
        {
            try
            {
                if (_socket == null)
                    throw new Exception(_hostName + ": Trying to send a message while not yet connected");
                _socket.Send(bytes);
                // A successful send marks the service online and a failed one offline; the failure
                // is logged and rethrown.
                Online = true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                Online = false;
                throw;
            }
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
