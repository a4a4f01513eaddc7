namespace PRIDALIN.FabLink.VFLCommunication
{
    using PRIDALIN.Core.IO;
    using PRIDALIN.Core.ComponentModel;
    using PRIDALIN.FabLink.VFLCommunication.Messaging;
    using PRIDALIN.FabLink.VFLCommunication.Server;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Class for communication between FabLinkServer and Router.
    /// You shall call Open() method with given Port to accept incoming claims by router.
    /// Once a connection is estabilshed SendRemoteCommand, SendState,
    /// SendConstants and SendInitRequest can be used to send messages to router.
    /// </summary>
    public class VFLCommunicationServer : ServiceHost, IEquipmentCommunication
    {
        /// <summary>
        /// The identity to log the messages of this unit.
        /// </summary>
        public const string LoggerIdentity = "VFLCommServer";
        /// <summary>
        /// Fixed at construction from the static Logger or the coordinator instance, so setting
        /// Logger later does not affect existing servers.
        /// </summary>
        private readonly LoggingCoordinator logger;
        private readonly Lazy<IMessageProvider> messageProvider;

        /// <summary>
        /// Created once per server and bound to the endpoint in SetService, so the message provider
        /// can be built before a connection exists.
        /// </summary>
        private readonly TransportLayerProxy transportLayer = new TransportLayerProxy();
        private EquipmentEndpointProxy equipmentEndpointProxy;
        private HostInterfaceEndpoint hostInterfaceEndpoint;
        private bool isConnected;
        /// <summary>
        /// Default receive limit of 65536 bytes; Open(int, uint) overrides it unless 0 is passed.
        /// </summary>
        private uint maxRcvdMsgSize = 65536; // same as equipment side

        #region Internal methods
        /// <summary>
        /// Called when equipment values have been received.
        /// </summary>
        /// <param name="constants">Collection of the names of the constants and thier values.</param>
        internal void ProcessReceivedEquipmentConstants(List<EquipmentConstant> constants)
        {
            OnEventOccurred(ConstantsReceived, new ConstantsEventArgs(constants));
        }

        /// <summary>
        /// Called when materialdata has been recieved
        /// </summary>
        /// <param name="variables">Array of name / value couples</param>
        internal void ProcessReceivedVariables(List<Variable> variables)
        {
            OnEventOccurred(VariablesReceived, new VariablesEventArgs(variables));
        }

        /// <summary>
        /// Called when a list of events has been received.
        /// </summary>
        /// <param name="events">List of events</param>
        internal void ProcessReceivedEvents(List<string> events)
        {
            OnEventOccurred(EventsReceived, new SECSEventsEventArgs(events));
        }

        /// <summary>
        /// Called when equipment alarms have been recieved.
        /// </summary>
        /// <param name="alarms">List of Alarms</param>
        internal void ProcessReceivedAlarms(List<Alarm> alarms)
        {
            OnEventOccurred(AlarmsReceived, new AlarmsEventArgs(alarms));
        }

        /// <summary>
        /// Called when a remote command acknowledge has been received.
        /// </summary>
        /// <param name="ack">Returns the command ID, command state code and a list of command parameters</param>
        internal void ProcessReceivedRemoteCommandAcknowlegdes(RemoteCommandACK ack)
        {
            OnEventOccurred(RemoteCommandAckReceived, new CommandAckEventArgs(ack));
        }

        /// <summary>
        /// Called when controlinformation has been recieved
        /// </summary>
        /// <param name="info">Information about control</param>
        internal void ProcessReceivedControlInformation(ControlInformation info)
        {           
            OnEventOccurred(ControlInformationReceived, new ControlInformationEventArgs(info));
        }

        /// <summary>
        /// Called when an initialization acknowledge message has been received
        /// </summary>
        internal void ProcessReceivedInitializationResponse()
        {
            OnEventOccurred(InitResponseReceived, EventArgs.Empty);
        }

        /// <summary>
        /// Called when recipe management parameters have been received.
        /// </summary>
        /// <param name="directory"></param>
        internal void ProcessReceivedProcessProgramResponse(SemiValueList directory)
        {
            OnEventOccurred(ProcessProgramDirectoryReceived, new PPM_EPPDEventArgs(directory));
        }

        /// <summary>
        /// Raises CustomMessageReceived with the received text.
        /// </summary>
        internal void ProcessReceivedCustomMessage(string messageContent)
        {
            OnEventOccurred(CustomMessageReceived, new CustomMessageEventArgs(messageContent));
        }

        /// <summary>
        /// Raises CollectionEventReceived with the event name and its variables.
        /// </summary>
        internal void ProcessReceivedEvent(string eventName, IEnumerable<Variable> eventData)
        {
            OnEventOccurred(CollectionEventReceived, new CollectionEventArgs(eventName, eventData));
        }

        /// <summary>
        /// This method will be called if an incoming connection is accepted.
        /// </summary>
        /// <param name="hostInterface">Communication endpoint for router</param>
        /// <param name="equipment">Communication proxy attached to equipment</param>
        internal void SetService(HostInterfaceEndpoint hostInterface, EquipmentEndpointProxy equipment)
        {
            // only one connection at a time allowed, not thread-safe
            this.equipmentEndpointProxy = equipment;
            // Set before the endpoint check, so a reconnect through the same endpoint still raises
            // IsConnectedChanged if the server was disconnected.
            IsConnected = true;

            // during the same connection no external changes in proxy objects are required
            if (hostInterface == null || this.hostInterfaceEndpoint == hostInterface)
                return;

            // The logger, timeout and transport binding are wired only when the endpoint instance
            // changes; a null or identical endpoint keeps the previous wiring.
            this.hostInterfaceEndpoint = hostInterface;
            this.hostInterfaceEndpoint.SetLogger(this.logger);
            this.hostInterfaceEndpoint.CommunicationTimeout = this.CommunicationTimeout;
            // From here, the message provider sends through this endpoint.
            this.transportLayer.SetRealObject(this.hostInterfaceEndpoint);
        }

        /// <summary>
        /// This method will be called if an established connection is closed
        /// </summary>
        internal void CloseConnection()
        {
            // Clearing the proxy makes the Send methods return false or do nothing until
            // SetService runs again.
            this.equipmentEndpointProxy = null;
            this.IsConnected = false;
        }

        /// <summary>
        /// iterates over all delegates in eventHandler and executes them non-parallel.
        /// any exceptions (per delegate) will be logged as component exceptions
        /// </summary>
        private void OnEventOccurred<T>(EventHandler<T> eventHandler, T args) where T : EventArgs
        {
            // No subscribers means nothing to raise.
            if (eventHandler == null) return;

            // Handlers run one after another on the calling thread, so a slow handler delays the
            // rest.
            foreach (var d in eventHandler.GetInvocationList())
            {
                var dgt = (EventHandler<T>)d;
                try
                {
                    dgt(this, args);
                }
                catch (Exception ex)
                {
                    // A throwing handler is logged and the remaining handlers still run.
                    logger.WriteMessage(LoggerIdentity, LoggingSeverity.Exception, ex, "Exception occurred", new object[0]);
                }
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Event to receive equipment constants
        /// </summary>
        public event EventHandler<ConstantsEventArgs> ConstantsReceived;

        /// <summary>
        /// Event to receive material data
        /// </summary>
        public event EventHandler<VariablesEventArgs> VariablesReceived;

        /// <summary>
        /// Event to receive a secs event
        /// </summary>
        public event EventHandler<SECSEventsEventArgs> EventsReceived;

        /// <summary>
        /// Event to receive equipment alarms
        /// </summary>
        public event EventHandler<AlarmsEventArgs> AlarmsReceived;

        /// <summary>
        /// Event to recieve a remotecommand acknowledge message
        /// </summary>
        public event EventHandler<CommandAckEventArgs> RemoteCommandAckReceived;

        /// <summary>
        /// Event to recieve control information
        /// </summary>
        public event EventHandler<ControlInformationEventArgs> ControlInformationReceived;

        /// <summary>
        /// Event to recieve the state of connection
        /// </summary>
        public event EventHandler<ConnectionStatusEventArgs> IsConnectedChanged;

        /// <summary>
        /// Event to recieve exception messages
        /// </summary>
        public event EventHandler<LogMessage> ExceptionLoggingInformation;

        /// <summary>
        /// Event to receive an initialization response
        /// </summary>
        public event EventHandler<EventArgs> InitResponseReceived;

        /// <summary>
        /// Event to receive the process program directory
        /// </summary>
        public event EventHandler<PPM_EPPDEventArgs> ProcessProgramDirectoryReceived;

        /// <summary>
        /// Event to recieve events from Fab
        /// </summary>
        public event EventHandler<CollectionEventArgs> CollectionEventReceived;

        /// <summary>
        /// Event to recieve custom message from client
        /// </summary>
        public event EventHandler<CustomMessageEventArgs> CustomMessageReceived;
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the shared <see cref="LoggingCoordinator"/> instance to be used for logging of this communication class.
        /// Must be set before Loggings will occur as there is no such socket-based communcation used for this purpose.
        /// </summary>
        /// <remarks>
        /// Variable is static shared to have a well-defined Loggercoordinator for all instances of VFLCommunicationServer.
        /// </remarks>
        public static LoggingCoordinator Logger { private get; set; }

        /// <summary>
        /// Indicates whether this server is connected to a remote peer or not.
        /// Only the last connection of this server will be managed.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
            private set
            {
                // The event fires and the status is logged only on a real change, so repeated sets
                // are silent.
                if (isConnected == value) return;
                isConnected = value;
                OnEventOccurred(IsConnectedChanged, new ConnectionStatusEventArgs(value));
                this.logger.WriteStatus(LoggerIdentity, "IsConnected changed to {0}", value);
            }
        }

        /// <summary>
        /// Gets or set message communication timeout in seconds.
        /// </summary>
        public int CommunicationTimeout { get; set; }

        /// <inheritdoc />
        public IMessageProvider MessageProvider => this.messageProvider.Value;

        /// <summary>
        /// Gets the port this server is listening on (once you called Open).
        /// </summary>
        public int Port { get; private set; }
        #endregion

        /// <summary>
        /// Ctor of class.
        /// </summary>
        public VFLCommunicationServer() :
            base(typeof(HostInterfaceEndpoint))
        {
            // The static Logger is read here, so it must be assigned before the server is
            // constructed.
            this.logger = Logger ?? LoggingCoordinator.Instance;
            // Lazy, so the message provider is created on first access and not in the constructor.
            this.messageProvider = new Lazy<IMessageProvider>(() => new MessageProvider(this.transportLayer, this.logger, LoggerIdentity));
            this.logger.WriteStatus(LoggerIdentity, "FL Communication Server (APIServer) started");
        }

        #region IEquipmentCommunication Methods

        /// <summary>
        /// Open server to a specific port.
        /// This call will accept a parameter to use another max message size. This parameter will set the <see cref="NetTcpBinding.MaxReceivedMessageSize"/>.
        /// else than that it is same as <see cref="Open(int)"/>.
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool Open(int port, uint maxRcvdMessageSize)
        {
            // A value of 0 keeps the current limit, which is 65536 unless changed earlier.
            if (maxRcvdMessageSize != 0)
            {
                maxRcvdMsgSize = maxRcvdMessageSize; // preferred of client
            }

            return Open(port);
        }

        /// <summary>
        /// Open server to a specific port.
        /// Maximal message size is set from member variable maxRcvdMsgSize (default 65536).
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool Open(int port)
        {
            try
            {
                // There is no transport security. The 30 s send and open timeouts bound each call,
                // and the infinite receive timeout keeps an idle connection open.
                var binding = new NetTcpBinding(SecurityMode.None)
                {
                    SendTimeout = new TimeSpan(0, 0, 30),
                    OpenTimeout = new TimeSpan(0, 0, 30),
                    ReceiveTimeout = TimeSpan.MaxValue,
                };

                // The WCF property is a long but the buffer is int-sized, so a uint above
                // int.MaxValue, such as 3000000000, is capped at 2147483647.
                if (int.MaxValue < this.maxRcvdMsgSize)
                {
                    binding.MaxReceivedMessageSize = int.MaxValue;
                    binding.MaxBufferSize = int.MaxValue;
                    this.logger.WriteStatus(LoggerIdentity, "Communication endpoint can not used the given MaxReceivedMessageSize ({0}) because the MaxBufferSize ({1}) is smaller than that.", this.maxRcvdMsgSize, binding.MaxBufferSize);
                }
                else
                {
                    binding.MaxBufferSize = (int)this.maxRcvdMsgSize;
                    binding.MaxReceivedMessageSize = this.maxRcvdMsgSize;                    
                }

                // this service will listen on tcp
                var endpoint = AddServiceEndpoint(
                    typeof(IHostInterfaceContract),
                    binding,
                    String.Format("net.tcp://localhost:{0}//VFLCommunicationService", port));
                endpoint.Name = "VFLCommunicationService";

                // ServiceHost.Open; if it throws, Port is not set and the server is not
                // registered.
                Open();
                this.logger.WriteStatus(LoggerIdentity, "Communication endpoint is open and available ({0})", endpoint.ListenUri);
                Port = port;
                // Registered only after a successful open, so the registry never holds a server
                // that failed to listen.
                ApplicationContainer.RegistryInstance.Register<IEquipmentCommunication>(this);

                return true;
            }
            catch (Exception e)
            {
                // Every failure is reported as false plus a log entry and
                // ExceptionLoggingInformation; no exception reaches the caller.
                CreateLogMessage(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Creates a log message. Update ExceptionLoggingInformation with parameter message.
        /// </summary>
        /// <param name="message">Information of the log message</param>
        public void CreateLogMessage(string message)
        {
            this.logger.WriteMessage(LoggerIdentity, LoggingSeverity.Error, message);
            // Avoids building a LogMessage when nobody is subscribed.
            if (ExceptionLoggingInformation == null) return; // no hassle here => skip call
            OnEventOccurred(ExceptionLoggingInformation, new LogMessage(message));
        }

        /// <summary>
        /// Sends equipment constants to router/client.
        /// </summary>
        /// <param name="constants">Collection of the names of the constants and thier values.</param>
        public bool SendConstants(List<EquipmentConstant> constants)
        {
            try
            {
                // False with no log entry means there is no connection. False after a logged
                // exception means the send failed.
                if (equipmentEndpointProxy == null)
                {
                    return false;
                }
                equipmentEndpointProxy.SendConstants(constants);

                return true;
            }
            catch (Exception e)
            {
                CreateLogMessage(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sends a remote command to router/client.
        /// </summary>
        /// <param name="cmd">Remote command object</param>
        public bool SendRemoteCommand(RemoteCommand cmd)
        {
            try
            {
                if (equipmentEndpointProxy == null)
                {
                    return false;
                }
                equipmentEndpointProxy.SendCommand(cmd);

                return true;
            }
            catch (Exception e)
            {
                CreateLogMessage(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sends current state of equipment to router/client.
        /// </summary>
        /// <param name="info">Equipment state code and string</param>
        public void SendStatusInformation(StatusInformation info)
        {
            try
            {
                // Without a connection the status is dropped and the caller is not told.
                if (equipmentEndpointProxy != null)
                {
                    equipmentEndpointProxy.SendStatusInformation(info);
                }
            }
            catch (Exception e)
            {
                CreateLogMessage(e.ToString());
            }
        }

        /// <summary>
        /// Sends an initialization request message to router/client.
        /// </summary>
        public void SendInitRequest()
        {
            try
            {
                // Without a connection the request is dropped and the caller is not told.
                if (equipmentEndpointProxy != null)
                {
                    equipmentEndpointProxy.SendInitRequest();
                }
            }
            catch (Exception e)
            {
                CreateLogMessage(e.ToString());
            }
        }

        /// <summary>
        /// Sends an process program directory request message to router/client.
        /// </summary>
        public void RequestProcessProgramDirectory()
        {
            try
            {
                // Without a connection the request is dropped and the caller is not told.
                if (equipmentEndpointProxy != null)
                {
                    equipmentEndpointProxy.RequestProcessProgramDirectory();
                }
            }
            catch (Exception e)
            {
                CreateLogMessage(e.ToString());
            }
        }

        /// <summary>
        /// Sends custom message to communication partner
        /// </summary>
        /// <param name="messageContent">Message content that will be sent</param>
        public bool SendCustomMessage(string messageContent)
        {
            try
            {
                // Returns false with no log entry when there is no connection.
                if(equipmentEndpointProxy == null)
                {
                    return false;
                }
                equipmentEndpointProxy.SendCustomMessage(messageContent);

                return true;
            }
            catch (Exception e)
            {
                CreateLogMessage(e.ToString());
                return false;
            }
        }
        #endregion
    }
}
