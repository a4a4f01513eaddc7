// Stand-in for Pelrebex.HPSEAFA.XMLAdapter's TCP transport ("EA/FA"), written from its callers: it
// sends a message to the remote side and waits for the answer, and it listens on a port for
// messages of the remote side, answering each with what OnMessage returns. A message travels as
// its UTF-8 length (4 bytes, big-endian) and its UTF-8 text. The listener is on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Pelrebex.HPSEAFA.XMLAdapter
{
    public class TcpipClientServer
    {
        private readonly string host;
        private readonly int listenPort;
        private readonly bool keepAlive;
        private readonly object sendLock = new object();
        private TcpListener listener;
        private TcpClient kept;

        public TcpipClientServer(string host, int listenPort, bool keepAlive)
        {
            this.host = host;
            this.listenPort = listenPort;
            this.keepAlive = keepAlive;
        }

        /// <summary>The remote side's port.</summary>
        public int Port { get; set; }

        /// <summary>A message of the remote side; the returned text is the answer (none: the message comes back).</summary>
        public event Func<string, string> OnMessage;

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, listenPort);
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "TcpipClientServer " + listenPort }.Start();
        }

        public void Stop()
        {
            listener?.Stop();
            listener = null;
            lock (sendLock)
            {
                kept?.Close();
                kept = null;
            }
        }

        public string SendData(string message, int timeout) => SendData(host, Port, message, timeout);

        /// <summary>The remote side's answer; a timeout of 0 waits without limit.</summary>
        public string SendData(string host, int port, string message, int timeout)
        {
            lock (sendLock)
            {
                var client = keepAlive && kept != null && kept.Connected ? kept : new TcpClient(host, port);
                try
                {
                    client.ReceiveTimeout = timeout;
                    client.SendTimeout = timeout;
                    var stream = client.GetStream();
                    Write(stream, message);
                    return Read(stream);
                }
                finally
                {
                    if (keepAlive)
                    {
                        kept = client;
                    }
                    else
                    {
                        client.Close();
                    }
                }
            }
        }

        private void Listen()
        {
            var current = listener;
            try
            {
                while (true)
                {
                    var client = current.AcceptTcpClient();
                    new Thread(() => Answer(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // stopped
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Answer(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                try
                {
                    string message;
                    while ((message = Read(stream)) != null)
                    {
                        var handler = OnMessage;
                        Write(stream, handler != null ? handler(message) : message);
                    }
                }
                catch (IOException)
                {
                    // the remote side went away
                }
            }
        }

        internal static void Write(Stream stream, string message)
        {
            byte[] text = Encoding.UTF8.GetBytes(message ?? string.Empty);
            byte[] length = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(text.Length));
            stream.Write(length, 0, 4);
            stream.Write(text, 0, text.Length);
        }

        /// <summary>The next message, or null when the other side closed the connection.</summary>
        internal static string Read(Stream stream)
        {
            byte[] length = ReadExactly(stream, 4);
            if (length == null)
            {
                return null;
            }
            byte[] text = ReadExactly(stream, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(length, 0)));
            return text == null ? null : Encoding.UTF8.GetString(text);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }
    }
}
