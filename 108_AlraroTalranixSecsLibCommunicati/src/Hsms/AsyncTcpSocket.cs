/*
 * Wraps one IPv4 TCP socket that either listens and accepts a single client or connects out to a
 * server, and then reads from it asynchronously. Both paths end in the same step: raise Connected,
 * then start a receive loop. The loop reads into one shared 5000-byte buffer. It copies each chunk
 * into a new array, raises ReceivedData, and then re-arms. The accepting path and the connecting
 * path both store their connection in the single socket field, which Send, IsConnected and Close
 * also use. End of stream or a read failure is reported through RemoteClosed, and a failed
 * outbound connect is reported through ConnectionErrorEvent.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using Alraro.Logger;

namespace Alraro.Talranix.SecsLib.Communication.Hsms
{
    public class AsyncTcpSocket
    {
        public delegate void ConnectedEventHandler();
        public delegate void ReceivedDataEventHandler(byte[] data);
        /// <summary>
        /// The state argument is either the exception that ended the connection or a short text
        /// reason, so handlers must not assume a single type.
        /// </summary>
        public delegate void ClosedEventHandler(object state);

        public event AsyncTcpSocket.ConnectedEventHandler Connected;
        public event AsyncTcpSocket.ReceivedDataEventHandler ReceivedData;
        public event AsyncTcpSocket.ClosedEventHandler RemoteClosed;
        #region ConnectionError
        // event
        public event EventHandler ConnectionErrorEvent;

        // event invoking method that allows derived classes to override the event invocation behavior
        protected virtual void OnConnectionErrorEvent(EventArgs e)
        {
            // The event is raised only when at least one handler is attached, because invoking a
            // null delegate would throw.
            if (ConnectionErrorEvent != null)
                ConnectionErrorEvent(this, e);
        }
        #endregion

        private const int BUFFER_SIZE = 5000;
        /// <summary>
        /// Every receive reuses this buffer, so a chunk is at most BUFFER_SIZE bytes. Because TCP
        /// is a byte stream, a chunk may hold part of an HSMS message or several messages.
        /// </summary>
        private byte[] data = new byte[BUFFER_SIZE];

        private ILogger hsmsLogger;
        public AsyncTcpSocket(ILogger hsmsLogger)
        {
            this.hsmsLogger = hsmsLogger;
        }

        /// <summary>
        /// This reports Socket.Connected, which reflects the state after the most recent I/O, so a
        /// peer that vanished silently can still read as connected until a send or receive fails.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (socket != null && socket.Connected)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Once a listener exists, further calls do nothing. A bind failure, such as the port
        /// already being in use, is logged and the method returns without listening.
        /// </summary>
        public void StartListen(int portNr)
        {
            if (listener == null)
            {
                listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint LocalEndpoint = new IPEndPoint(IPAddress.Any, portNr);

                try
                {
                    hsmsLogger.Info("Bind " + LocalEndpoint.ToString());
                    listener.Bind(LocalEndpoint);
                }
                catch (Exception ex) 
                {
                    hsmsLogger.Debug("Bind Exception: " + ex.Message);
                    return;
                }

                try
                {
                    // The backlog is 1 and only one BeginAccept is issued, so at most one client
                    // is accepted per listener. Accepting another client takes StopListen followed
                    // by StartListen.
                    listener.Listen(1);
                    serverResult = listener.BeginAccept(new AsyncCallback(OnConnectedToClient), listener);
                }
                catch (Exception ex)
                {
                    hsmsLogger.Debug("Listen Exception: " + ex.Message);
                }
            }
        }

        public void StopListen()
        {
            if (listener != null)
            {
                listener.Close();
                listener = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when a client arrives and replaces the socket field with
        /// the accepted connection. Connected is raised before the first read so that handlers can
        /// prepare before any ReceivedData arrives.
        /// </summary>
        private void OnConnectedToClient(IAsyncResult ar)
        {
            Socket listener = (Socket)ar.AsyncState;

            try
            {
                socket = listener.EndAccept(ar);
            }
            catch (InvalidOperationException ex)
            {
                hsmsLogger.Debug("SOCKET: " + ex.Message);
                return;
            }
            catch (SocketException ex)
            {
                hsmsLogger.Debug("SOCKET: " + ex.Message);
                return;
            }

            if (Connected != null)
            {
                Connected();
            }

            // start reading asynchronously
            StartReceive();
        }

        /// <summary>
        /// IPAddress.Parse throws on a malformed address string. The method always returns true
        /// because the outcome of the connection arrives later, through Connected or
        /// ConnectionErrorEvent.
        /// </summary>
        public bool StartConnect(string ipAddress, int portNr)
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint LocalEndpoint = new IPEndPoint(IPAddress.Parse(ipAddress), portNr);
            socket.BeginConnect(LocalEndpoint, new AsyncCallback(OnConnectedToServer), socket);
            return true;
        }

        /// <summary>
        /// Acts only while a connect is still pending or has failed. A socket that is already
        /// connected is left for Close, so calling this after success does nothing.
        /// </summary>
        public void StopConnect()
        {
            if (socket != null && !socket.Connected)
            {
                socket.Close();
                socket = null;
            }
        }

        /// <summary>
        /// A refused or timed-out connect surfaces as a SocketException and raises
        /// ConnectionErrorEvent. An ObjectDisposedException means StopConnect closed the socket
        /// first, so it is only logged.
        /// </summary>
        private void OnConnectedToServer(IAsyncResult ar)
        {
            Socket socket = (Socket)ar.AsyncState;
            try
            {
                socket.EndConnect(ar);
            }
            catch (SocketException ex)
            {
                OnConnectionErrorEvent(EventArgs.Empty);
                Console.WriteLine(ex.Message);
                return;
            }
            catch (ObjectDisposedException ex)
            {
                hsmsLogger.Debug("SOCKET: " + ex.Message);
                return;
            }
            if (Connected != null)
            {
                Connected();
            }
            // start reading asynchronously
            StartReceive();
        }

        /// <summary>
        /// Sends synchronously. Returns false when there is no socket, when the socket is not
        /// connected, or when Socket.Send reports fewer bytes than the array length. For example, 3
        /// sent out of 14 returns false.
        /// </summary>
        public bool Send(byte[] data)
        {
            if (socket != null)
            {
                if (socket.Connected)
                {
                    try
                    {
                        if (socket.Send(data) < data.GetLength(0))
                        {
                            return false;
                        }
                    }
                    catch (SocketException ex)
                    {
                        hsmsLogger.Debug("SOCKET: " + ex.Message);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        IAsyncResult aRes;

        /// <summary>
        /// Re-arms the read on the current socket. A disposed socket or a socket error here is
        /// reported as a remote close, so a failure to restart reading ends the session the same
        /// way a read failure does.
        /// </summary>
        private void StartReceive()
        {
            try
            {
                aRes = socket.BeginReceive(data, 0, BUFFER_SIZE, SocketFlags.None, new AsyncCallback(OnReceivedData), socket);
            }
            catch (ObjectDisposedException ex)
            {
                hsmsLogger.Debug("Socket has been closed");
                OnRemoteClosed(ex);
            }
            catch (ArgumentNullException ex)
            {
                hsmsLogger.Debug("SOCKET: " + ex.Message);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                hsmsLogger.Debug("SOCKET: " + ex.Message);
            }
            catch (SocketException ex)
            {
                hsmsLogger.Debug("SOCKET: " + ex.Message);
                OnRemoteClosed(ex);
            }
        }

        /// <summary>
        /// Zero bytes from EndReceive means the peer closed its side. In that case the socket is
        /// closed before RemoteClosed fires, so handlers already see IsConnected as false.
        /// </summary>
        private void OnReceivedData(IAsyncResult ar)
        {
            Socket socket = (Socket)ar.AsyncState;

            int received;
            byte[] bytes;

            try
            {
                received = socket.EndReceive(ar);
                // If zero bytes are received, it means the connection has been closed.
                if (received == 0)
                {
                    Close();
                    OnRemoteClosed("Received Bytes = 0");
                    return;
                }

                // The chunk must be copied because the shared buffer is overwritten by the next
                // read. For example, 14 received bytes produce a 14-byte array.
                bytes = new byte[received];
                Array.Copy(data, 0, bytes, 0, received);
            }
            catch (ObjectDisposedException ex)
            {
                hsmsLogger.Debug("SOCKET: " + ex.Message);
                OnRemoteClosed(ex);
                return;
            }
            catch (SocketException ex)
            {
                hsmsLogger.Debug("SOCKET: " + ex.Message);
                OnRemoteClosed(ex);
                return;
            }
            // The handler runs on the callback thread before the next read is armed, so no further
            // data is read until it returns.
            if (ReceivedData != null)
            {
                ReceivedData(bytes);
            }

            StartReceive();
        }

        /// <summary>
        /// Acts only on a connected socket. It also stops the listener, so a passive side does not
        /// accept a new client after closing. isClosing blocks re-entry while shutdown is in
        /// progress.
        /// </summary>
        public void Close()
        {
            if (!isClosing && socket != null && socket.Connected)
            {
                StopListen();

                isClosing = true;
                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
                socket = null;
                isClosing = false;
            }
        }

        private void OnRemoteClosed(object state)
        {
            if (RemoteClosed != null)
            {
                RemoteClosed(state);
            }
        }

        private bool isClosing;
        private Socket listener;
        private Socket socket;

        private IAsyncResult serverResult;
    }

}
