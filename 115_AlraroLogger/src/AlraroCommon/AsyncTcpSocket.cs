using System;
using System.Net;
using System.Net.Sockets;

namespace Alraro.Common
{
    /// <summary>
    /// Active TCP client with asynchronous connect and receive; callbacks run on thread-pool
    /// threads. Same model as the HSMS socket of the communication library, with EventHandler
    /// events.
    /// </summary>
    public class AsyncTcpSocket
    {
        public event EventHandler Connected;
        public event EventHandler<DataEventArgs> ReceivedData;

        private const int BUFFER_SIZE = 5000;
        private byte[] data = new byte[BUFFER_SIZE];
        private Socket socket;
        private bool isClosing;

        public bool IsConnected
        {
            get { return socket != null && socket.Connected; }
        }

        /// <summary>
        /// Connection failure leaves IsConnected false, so a caller may simply retry.
        /// </summary>
        public bool StartConnect(string ipAddress, int portNr)
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint remoteEndpoint = new IPEndPoint(IPAddress.Parse(ipAddress), portNr);
            socket.BeginConnect(remoteEndpoint, new AsyncCallback(OnConnectedToServer), socket);
            return true;
        }

        /// <summary>
        /// Only drops a socket that is not yet connected, which aborts a pending connect.
        /// </summary>
        public void StopConnect()
        {
            if (socket != null && !socket.Connected)
            {
                socket.Close();
                socket = null;
            }
        }

        private void OnConnectedToServer(IAsyncResult ar)
        {
            Socket s = (Socket)ar.AsyncState;
            try
            {
                s.EndConnect(ar);
            }
            catch (SocketException)
            {
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }

            Connected?.Invoke(this, EventArgs.Empty);
            StartReceive(s);
        }

        private void StartReceive(Socket s)
        {
            try
            {
                s.BeginReceive(data, 0, BUFFER_SIZE, SocketFlags.None, new AsyncCallback(OnReceivedData), s);
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        private void OnReceivedData(IAsyncResult ar)
        {
            Socket s = (Socket)ar.AsyncState;
            byte[] bytes;

            try
            {
                int received = s.EndReceive(ar);
                // Zero bytes: the remote end closed the connection.
                if (received == 0)
                {
                    Close();
                    return;
                }

                bytes = new byte[received];
                Array.Copy(data, 0, bytes, 0, received);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
                return;
            }

            ReceivedData?.Invoke(this, new DataEventArgs(bytes));
            StartReceive(s);
        }

        public void Close()
        {
            if (!isClosing && socket != null && socket.Connected)
            {
                isClosing = true;
                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
                socket = null;
                isClosing = false;
            }
        }
    }
}
