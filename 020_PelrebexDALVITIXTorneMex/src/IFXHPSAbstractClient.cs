/*
 * Wraps one of two transports behind one send-and-receive API, chosen by the configured
 * ClientType: "EA/FA" builds a TcpipClientServer and "EAF" builds an XMLConnectorClient. Every
 * SendData overload goes through SendDataNow, which branches on the same ClientType. Incoming
 * traffic from either transport reaches callers through the OnMessage event.
 */
using Pelrebex.HPSEAFA.XMLAdapter;
using Ifx.Eaf.EquipmentConnector.XMLClient.Component;
using System;
using System.Xml;

namespace Pelrebex.DALVITIX.TorneMex
{
    internal class IFXHPSAbstractClient
    {
        // *****************************************************************************************************
        // * Member Variables                                                                                  *
        // *****************************************************************************************************
        private readonly AssemblyConfiguration _config;
        /// <summary>
        /// The constructor creates exactly one of these two transports, according to ClientType;
        /// the other stays null.
        /// </summary>
        private TcpipClientServer _tcpCommunication;
        private XMLConnectorClient _xmlCommunication;

        public event OnMessageDelegate OnMessage = null;
        public event XMLConnectorClient.OnEventHandler OnEvent = null;

        /// <summary>
        /// Handles each message the TCP transport receives. With no OnMessage subscriber, the
        /// message itself is the reply, so the peer gets an echo; with several subscribers, the
        /// last one's return value wins.
        /// </summary>
        private String OnMessageRouting(string message)
        {
            String xmlResponse = message;
            if (OnMessage != null)
            {
                xmlResponse = OnMessage(message);
            }

            return xmlResponse;
        }

        /// <summary>
        /// Wraps an EAF event's XML in a synchronous XmlMessage envelope without ACK, tagged with
        /// the configured equipment and operation, so subscribers get it in the same form as TCP
        /// traffic.
        /// </summary>
        private void OnEventRouting(object sender, XmlEventArgs e)
        {
            String xmlMessage = e.XmlDocument.OuterXml;

            XmlMessage message = new XmlMessage();

            message.ACKNeeded = false;
            message.Equipment = _config.EquipmentID;
            message.IsAsynchronous = false;
            message.Operation = _config.Operation;
            message.RequestID = "3421EAF";
            message.Message = xmlMessage;

            if (OnMessage != null)
            {
                xmlMessage = OnMessage(XmlMessage.SerializeToXml(message));
            }
        }

        /// <summary>
        /// For "EA/FA" the string is sent as is. For "EAF" it must be a serialized XmlMessage whose
        /// Message holds the XML payload, and host, port and timeout are ignored.
        /// </summary>
        private String SendDataNow(String host, int port, String message, int timeout)
        {
            switch (_config.ClientType)
            {
                case "EA/FA":
                    if (host == "")
                    {
                        return _tcpCommunication.SendData(message, timeout);
                    }
                    else
                    {
                        return _tcpCommunication.SendData(host, port, message, timeout);
                    }

                case "EAF":
                    XmlMessage xmlMessage = XmlMessage.DeserializeFromXml(message);
                    XmlDocument requestDocument = new XmlDocument();
                    requestDocument.LoadXml(xmlMessage.Message);

                    // An asynchronous send does not wait; the caller gets its own envelope back,
                    // with the payload replaced by <ACK/> only when ACKNeeded is set.
                    if (xmlMessage.IsAsynchronous == true)
                    {
                        _xmlCommunication.SendRequestAsync(requestDocument);
                        if (xmlMessage.ACKNeeded)
                        {
                            xmlMessage.Message = "<ACK/>";
                        }
                        return XmlMessage.SerializeToXml(xmlMessage);
                    }
                    else
                    {
                        // The reply's outer XML replaces the payload, so the envelope's RequestID
                        // and other fields return unchanged.
                        XmlDocument responseDocument = _xmlCommunication.SendRequest(requestDocument);
                        xmlMessage.Message = responseDocument.OuterXml;

                        return XmlMessage.SerializeToXml(xmlMessage);
                    }
            }

            return message;
        }

        public IFXHPSAbstractClient()
        {
            _config = AssemblyConfiguration.GetConfiguration();

            switch (_config.ClientType)
            {
                case "EA/FA":
                    String remoteHost = "127.0.0.1";
                    int remotePort = 8080;

                    // Only the first configured connection is used.
                    if (_config.Connections.Length > 0)
                    {
                        remoteHost = _config.Connections[0].Host;
                        remotePort = _config.Connections[0].Port;
                    }

                    _tcpCommunication = new TcpipClientServer(remoteHost, _config.ListenerPort, _config.KeepAlive);
                    _tcpCommunication.Port = remotePort;
                    _tcpCommunication.OnMessage += OnMessageRouting;
                    break;

                case "EAF":
                    _xmlCommunication = new XMLConnectorClient(_config.ListenerPort);
                    _xmlCommunication.OnEvent += OnEventRouting;
                    break;

                default:
                    // Any other ClientType, including a missing one, makes construction fail.
                    throw new Exception("Configuration-Error: Missing or invalid value for ClientType! Valid are only \"EA/FA\" or \"EAF\".");
            }
        }

        /// <summary>
        /// Start and Stop only affect the TCP transport.
        /// </summary>
        public void Start()
        {
            if (_tcpCommunication != null)
            {
                _tcpCommunication.Start();
            }
        }

        public void Stop()
        {
            if (_tcpCommunication != null)
            {
                _tcpCommunication.Stop();
            }
        }

        /// <summary>
        /// These overloads differ only in defaults: an empty host means the configured endpoint,
        /// and 0 is passed when no timeout is given.
        /// </summary>
        public String SendData(String message)
        {
            return SendDataNow("", 0, message, 0);
        }

        public String SendData(String message, int timeout)
        {
            return SendDataNow("", 0, message, timeout);
        }

        public String SendData(String host, int port, String message)
        {
            return SendDataNow(host, port, message, 0);
        }

        public String SendData(String host, int port, String message, int timeout)
        {
            return SendDataNow(host, port, message, timeout);
        }
    }
}
