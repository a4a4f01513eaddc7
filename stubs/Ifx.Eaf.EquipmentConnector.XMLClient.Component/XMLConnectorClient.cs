// Stand-in for Ifx.Eaf.EquipmentConnector.XMLClient.Component: the client of the local EAF
// equipment connector, written from its callers. It sends an XML document to the connector on
// 127.0.0.1 at the given port and reads its answer document; the answer to an asynchronous request
// arrives as OnEvent. A document travels as its UTF-8 length (4 bytes, big-endian) and its text.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace Ifx.Eaf.EquipmentConnector.XMLClient.Component
{
    public class XmlEventArgs : EventArgs
    {
        public XmlEventArgs(XmlDocument document)
        {
            XmlDocument = document;
        }

        public XmlDocument XmlDocument { get; }
    }

    public class XMLConnectorClient
    {
        public delegate void OnEventHandler(object sender, XmlEventArgs e);

        private readonly int port;

        public XMLConnectorClient(int port)
        {
            this.port = port;
        }

        public event OnEventHandler OnEvent;

        public XmlDocument SendRequest(XmlDocument request)
        {
            using (var client = new TcpClient(IPAddress.Loopback.ToString(), port))
            {
                var stream = client.GetStream();
                byte[] text = Encoding.UTF8.GetBytes(request.OuterXml);
                stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(text.Length)), 0, 4);
                stream.Write(text, 0, text.Length);

                byte[] length = ReadExactly(stream, 4);
                var answer = new XmlDocument { XmlResolver = null };
                answer.LoadXml(Encoding.UTF8.GetString(ReadExactly(stream, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(length, 0)))));
                return answer;
            }
        }

        public void SendRequestAsync(XmlDocument request)
        {
            Task.Run(() => OnEvent?.Invoke(this, new XmlEventArgs(SendRequest(request))));
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new System.IO.IOException("The EAF connector closed the connection.");
                }
                read += n;
            }
            return buffer;
        }
    }
}
