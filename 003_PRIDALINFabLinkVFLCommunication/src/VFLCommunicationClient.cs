using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.VFLCommunication.Client;
using PRIDALIN.FabLink.VFLCommunication.Client.Requests;
using PRIDALIN.FabLink.VFLCommunication.Messaging;
#pragma warning disable 618

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// The FabLink Communication Client indented to be used by .NET Clients.
    /// </summary>
    public class VFLCommunicationClient : IHostInterfaceCommunication
    {
        internal const string LoggerIdentity = "VFLCommClient";
        /// <summary>
        /// Processes the requests that are not sent synchronously.
        /// </summary>
        private readonly AsyncActionProcessor<IServiceRequest> requestProcessor;

        /// <summary>
        /// Connection to the equipment
        /// </summary>
        private readonly EquipmentEndpoint equipmentEndpoint;

        /// <summary>
        /// The message provider we will  use to send message over the current transport layer.
        /// </summary>
        private readonly Lazy<IMessageProvider> messageProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="VFLCommunicationClient"/> class. 
        /// </summary>
        public VFLCommunicationClient()
        {
            // Only this constructor configures the shared logging coordinator; it writes ASCII to
            // "APIClient" and turns this client's identity up to Verbose, which affects every user
            // of that singleton.
            LoggingFileHandlerConfigurator loggingConfigurator = new LoggingFileHandlerConfigurator() { FilePath = "APIClient", FileEncoding = Encoding.ASCII };
            LoggingCoordinator.Instance.SetConfiguration(string.Empty, loggingConfigurator.ToString());
            LoggingCoordinator.Instance.SetSeverity(LoggerIdentity, LoggingSeverity.Verbose);
            Logger = LoggingCoordinator.Instance;
            equipmentEndpoint = new EquipmentEndpoint(Logger);
            // The provider is created on first access of MessageProvider, so constructing the
            // client never builds it, and it always shares this client's endpoint and logger.
            messageProvider = new Lazy<IMessageProvider>(() => new MessageProvider(equipmentEndpoint, Logger, LoggerIdentity));
            // Requests queued with syncCall false are handed to the single-argument
            // ProcessRequest, which forwards them to the endpoint off the caller's thread.
            requestProcessor = new AsyncActionProcessor<IServiceRequest>(ProcessRequest);
            // Event forwarding is wired here, before any Open call, so no endpoint event raised
            // after construction is missed.
            Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VFLCommunicationClient"/> class. 
        /// </summary>
        /// <param name="loggingMessages">Logger which should be used for FCCClient instance</param>
        public VFLCommunicationClient(ILoggingMessages loggingMessages)
        {
            // This constructor leaves the logging coordinator untouched; the caller's logger is
            // used as given.
            Logger = loggingMessages;
            equipmentEndpoint = new EquipmentEndpoint(Logger);
            messageProvider = new Lazy<IMessageProvider>(() => new MessageProvider(equipmentEndpoint, Logger, LoggerIdentity));
            requestProcessor = new AsyncActionProcessor<IServiceRequest>(ProcessRequest);
            Initialize();
        }

        /// <summary>
        /// Received equipment constants from the server
        /// </summary>
        public event EventHandler<ConstantsEventArgs> ConstantsReceived;

        /// <summary>
        /// Server requesting initial message in order to send equipment constants, status variables, and events
        /// </summary>
        public event EventHandler<EventArgs> InitRequestReceived;

        /// <summary>
        /// Information about a received command ACK
        /// </summary>
        public event EventHandler<CommandEventArgs> CommandReceived;

        /// <summary>
        /// Upcoming status information
        /// </summary>
        public event EventHandler<StatusInformationEventArgs> StatusInformationReceived;

        /// <summary>
        /// Raised whenever the connection of the client to the server changed
        /// </summary>
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;

        /// <summary>
        /// Exception logging information
        /// </summary>
        [Obsolete("Please use ConnectionStatusChanged to identify broken connection.")]
        public event EventHandler<LogMessage> ExceptionLoggingInformation;

        /// <summary>
        /// Server requesting process program directory information
        /// </summary>
        [Obsolete("Please use the event ProcessProgramsRequestReceived")]
        public event EventHandler<EventArgs> PPM_EPPDRequestReceived;

        /// <summary>
        /// Server requesting process program directory information
        /// </summary>
        public event EventHandler<EventArgs> ProcessProgramsRequestReceived;

        /// <summary>
        /// A custom message from the FL-Server.
        /// </summary>
        public event EventHandler<CustomMessageEventArgs> CustomMessageReceived;

        /// <summary>
        /// Gets or sets the communication timeout used by the equipment endpoint.
        /// </summary>
        public int CommunicationTimeout
        {
            get
            {
                return equipmentEndpoint.CommunicationTimeout;
            }

            set
            {
                equipmentEndpoint.CommunicationTimeout = value;
            }
        }

        /// <summary>
        /// Gets the IMessageProvider.
        /// </summary>
        /// <remarks>
        /// If you want to send a message that is not in the HostInterfaceCommunication class you can do it using this property.
        /// </remarks> 
        public IMessageProvider MessageProvider => messageProvider.Value;

        /// <summary>
        /// Gets the logger of the client
        /// </summary>
        public ILoggingMessages Logger { get; }

        /// <summary>
        /// Opens a connection to the FL-Server
        /// </summary>
        /// <param name="address">IP-Address of the host</param>
        /// <param name="port">Port for tcp binding</param>
        /// <param name="maxReceivedMessageSize">Max. incoming message size</param>
        /// <returns>True if successful, else false</returns>
        public bool Open(string address, int port, uint maxReceivedMessageSize)
        {
            try
            {
                // The size is set before opening so the connection is built with it; an exception
                // here is logged and reported as false, like a failed open.
                equipmentEndpoint.MaxReceivedMessageSize = maxReceivedMessageSize;
                return Open(address, port);
            }
            catch (Exception ex)
            {
                Logger.WriteMessage(LoggerIdentity, LoggingSeverity.Critical, ex, "Unable to open connection");
                return false;
            }
        }

        /// <summary>
        /// Opens a connection to the FL-Server
        /// </summary>
        /// <param name="address">IP-Address of the host</param>
        /// <param name="port">Port for tcp binding</param>
        /// <returns>True if successful, else false</returns>
        public bool Open(string address, int port)
        {
            try
            {
                // Any exception from the endpoint is swallowed and turned into false, so callers
                // never see it thrown from Open.
                return equipmentEndpoint.Open(address, port);
            }
            catch (Exception ex)
            {
                Logger.WriteMessage(LoggerIdentity, LoggingSeverity.Critical, ex, "Unable to open connection");
                return false;
            }
        }

        /// <summary>
        /// Send equipment constants to FL-Server
        /// </summary>
        /// <param name="equipmentConstants">List of equipment constants</param>
        /// <param name="syncCall">Whether the request should be done synchronous or async</param>
        /// <returns>True if request could be added to processor</returns>
        public bool SendConstants(List<EquipmentConstant> equipmentConstants, bool syncCall = false)
        {
            try
            {
                if (!equipmentEndpoint.IsConnected)
                {
                    LogMessage("Unable to send equipment constants - No connection to server");
                    return false;
                }

                // Splits the list into at most two groups, valid and invalid, so that the valid
                // constants still go out when some are invalid. An empty list yields no groups and
                // the method returns false.
                var groupedConstants = equipmentConstants.GroupBy(x => x.SemiValue.IsValid());
                bool sent = false;
                foreach (var constantGroup in groupedConstants)
                {
                    if (constantGroup.Key)
                    {
                        // Only the valid group is sent, as one request; in async mode true means
                        // queued, not delivered.
                        ProcessRequest(new SendConstantsRequest(constantGroup), syncCall);
                        sent = true;
                    }
                    else
                    {
                        // Invalid constants are dropped and only logged by name; the caller learns
                        // of it only if no constant was valid, because then the result is false.
                        var ids = String.Join(", ", constantGroup.Select(x => x.Name));
                        Logger.WriteMessage(LoggerIdentity, LoggingSeverity.Warning, "EquipmentConstant(s) {0} not send because they are not valid", ids);
                    }
                }

                return sent;
            }
            catch (Exception ex)
            {
                Logger.WriteMessage(LoggerIdentity, LoggingSeverity.Critical, ex, "Exception while sending constants");
                return false;
            }
        }

        /// <summary>
        /// Send variables to FL-Server
        /// </summary>
        /// <param name="variables">List of variables to be send</param>
        /// <param name="syncCall">Whether the request should be done synchronous or async</param>
        /// <returns>True if request could be added to processor</returns>
        public bool SendVariables(List<Variable> variables, bool syncCall = false)
        {
            try
            {
                if (!equipmentEndpoint.IsConnected)
                {
                    LogMessage("Unable to send variables - No connection to server");
                    return false;
                }

                // Same split as for constants: valid variables go out as one request, invalid ones
                // are logged and dropped, and an empty list returns false.
                var groupedVariables = variables.GroupBy(x => x.SemiValue.IsValid());
                bool sent = false;
                foreach (var variableGroup in groupedVariables)
                {
                    if (variableGroup.Key)
                    {
                        ProcessRequest(new SendVariablesRequest(variableGroup), syncCall);
                        sent = true;
                    }
                    else
                    {
                        var ids = String.Join(", ", variableGroup.Select(x => x.Name));
                        Logger.WriteMessage(LoggerIdentity, LoggingSeverity.Warning, "Variable(s) {0} not send because they are not valid", ids);
                    }
                }

                return sent;
            }
            catch (Exception ex)
            {
                Logger.WriteMessage(LoggerIdentity, LoggingSeverity.Critical, ex, "Exception while sending variables");
                return false;
            }
        }

        /// <summary>
        /// Send event to FL-Server
        /// </summary>
        /// <param name="eventName">Name of event</param>
        /// <param name="eventData">Variables that should be send with event</param>
        /// <param name="syncCall">Whether the request should be done synchronous or async</param>
        /// <returns>True if request could be added to processor</returns>
        public bool SendEvent(string eventName, IEnumerable<Variable> eventData, bool syncCall = false)
        {
            // An empty name is rejected the same way as null. Unlike the other send methods this
            // one has no try/catch, so this exception and any failure from a sync send reach the
            // caller.
            if (string.IsNullOrEmpty(eventName))
            {
                throw new ArgumentNullException("eventName", "No event name specified");
            }

            if (!equipmentEndpoint.IsConnected)
            {
                LogMessage("Unable to send event - No connection to server");
                return false;
            }

            SendEventWithParameterRequest sendEventRequest = new SendEventWithParameterRequest();
            // Builds one request carrying one event; eventData is passed on unchecked.
            sendEventRequest.AddEvent(eventName, eventData);
            ProcessRequest(sendEventRequest, syncCall);
            return true;
        }

        /// <summary>
        /// Send events to FL-Server
        /// </summary>
        /// <param name="events">List of event names</param>
        /// <param name="syncCall">Whether the request should be done synchronous or async</param>
        /// <returns>True if request could be added to processor</returns>
        public bool SendEvents(List<string> events, bool syncCall = false)
        {
            try
            {
                if (!equipmentEndpoint.IsConnected)
                {
                    LogMessage("Unable to send events - No connection to server");
                    return false;
                }

                // The event list is not validated here; null or empty lists are passed straight to
                // the request.
                ProcessRequest(new SendEventsRequest(events), syncCall);
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteMessage(LoggerIdentity, LoggingSeverity.Critical, ex, "Exception occurred");
                return false;
            }
        }

        /// <summary>
        /// Send Alarms to FL-Server
        /// </summary>
        /// <param name="alarms">List of alarms to be send</param>
        /// <param name="syncCall">Whether the request should be done synchronous or async</param>
        /// <returns>True if request could be added to processor</returns>
        public bool SendAlarms(List<Alarm> alarms, bool syncCall = false)
        {
            try
            {
                if (!equipmentEndpoint.IsConnected)
                {
                    LogMessage("Unable to send alarms - No connection to server");
                    return false;
                }

                ProcessRequest(new SendAlarmsRequest(alarms), syncCall);
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteMessage(LoggerIdentity, LoggingSeverity.Critical, ex, "Exception occurred");
                return false;
            }
        }
        
        /// <summary>
        /// Send the acknowledge for a received command
        /// </summary>
        /// <param name="acknowledge">Message ACK</param>
        /// <param name="syncCall">Whether the request should be done synchronous or async</param>
        /// <returns>True if request could be added to processor</returns>
        [Obsolete("Please use the method SendCommandAcknowledge")]
        public bool SendCommandACK(RemoteCommandACK acknowledge, bool syncCall = false)
        {
            return SendCommandAcknowledge(acknowledge, syncCall);
        }

        /// <summary>
        /// Send the acknowledge for a received command
        /// </summary>
        /// <param name="acknowledge">Message ACK</param>
        /// <param name="syncCall">Whether the request should be done synchronous or async</param>
        /// <returns>True if request could be added to processor</returns>
        public bool SendCommandAcknowledge(RemoteCommandACK acknowledge, bool syncCall = false)
        {
            try
            {
                if (!equipmentEndpoint.IsConnected)
                {
                    LogMessage("Unable to send remote command acknowledge - No connection to server");
                    return false;
                }

                // The ACK itself is checked first; then every parameter pair must have both a
                // valid name and a valid value, otherwise nothing is sent.
                if (acknowledge.IsValid())
                {
                    foreach (var item in acknowledge.ParametersACK)
                    {
                        // Stops at the first bad pair, so only the first problem is logged.
                        if (!item.FirstValue.IsValid())
                        {
                            LogMessage("Invalid Command ACK - CPNAME invalid");
                            return false;
                        }

                        if (!item.SecondValue.IsValid())
                        {
                            LogMessage(string.Format(
                                "Invalid Command ACK - CEPACK value for CPNAME {0} invalid",
                                item.FirstValue.Value));
                            return false;
                        }
                    }
                }
                else
                {
                    LogMessage("Invalid Command ACK - HCACK/CMDA invalid");
                    return false;
                }

                ProcessRequest(new SendRemoteCommandAckRequest(acknowledge), syncCall);
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteMessage(LoggerIdentity, LoggingSeverity.Critical, ex, "Exception occurred");
                return false;
            }
        }

        /// <summary>
        /// Send control information to host/FL-Server
        /// </summary>
        /// <param name="controlInformation">Control information like current control state, processing recipe, etc.</param>
        /// <param name="syncCall">Whether the request should be done synchronous or async</param>
        /// <returns>True if request could be added to processor</returns>
        public bool SendControlInformation(ControlInformation controlInformation, bool syncCall = false)
        {
            try
            {
                if (!equipmentEndpoint.IsConnected)
                {
                    LogMessage("Unable to send control information - No connection to server");
                    return false;
                }

                ProcessRequest(new SendControlInformationRequest(controlInformation), syncCall);
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteMessage(LoggerIdentity, LoggingSeverity.Critical, ex, "Exception occurred");
                return false;
            }
        }
        /// <summary>
        /// Sends the init response.
        /// </summary>
        /// <returns>Returns true when this command could be send to the server.</returns>
        public bool SendInitResponse()
        {
            try
            {
                if (!equipmentEndpoint.IsConnected)
                {
                    LogMessage("Unable to send initial response - No connection to server");
                    return false;
                }

                // Goes straight to the endpoint and never through the request queue, so it always
                // runs synchronously.
                equipmentEndpoint.SendInitResponse();
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteMessage(LoggerIdentity, LoggingSeverity.Critical, ex, "Exception occurred");
                return false;
            }
        }

        /// <summary>
        /// Send Process Programs to host over FL-Server.
        /// </summary>
        /// <param name="valueList">List of Process Programs id</param>
        /// <param name="syncCall">Whether the request should be done synchronous or async</param>
        /// <returns>True if request could be added to processor</returns>
        [Obsolete("Please the use corresponding methods with the messages ProcessProgramDirectoryRequest and ProcessProgramDirectoryReply in the IProcessProgramManagementinterface.")]
        public bool PPM_SendEPPD(SemiValueList valueList, bool syncCall = false)
        {
            return SendProcessPrograms(valueList, syncCall);
        }

        /// <summary>
        /// Send Process Programs to host over FL-Server.
        /// </summary>
        /// <param name="valueList">List of Process Programs id</param>
        /// <param name="syncCall">Whether the request should be done synchronous or async</param>
        /// <returns>True if request could be added to processor</returns>
        [Obsolete("Please the use corresponding methods with the messages ProcessProgramDirectoryRequest and ProcessProgramDirectoryReply in the IProcessProgramManagementinterface.")]
        public bool SendProcessPrograms(SemiValueList valueList, bool syncCall = false)
        {
            try
            {
                if (!equipmentEndpoint.IsConnected)
                {
                    LogMessage("Unable to send process programs - No connection to server");
                    return false;
                }

                bool isValid = true;
                // Every item must be binary or ASCII; the loop keeps going after a mismatch, but
                // one bad item rejects the whole list. An empty list passes and is sent.
                foreach (SemiValue item in valueList)
                {
                    if (item.Type != SemiType.B && item.Type != SemiType.A)
                    {
                        isValid = false;
                    }
                }

                if (!isValid)
                {
                    LogMessage("used data types in process program id list is not valid; valid types: binary, ASCII");
                    return false;
                }

                ProcessRequest(new SendProcessProgramDirectoryRequest(valueList), syncCall);
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteMessage(LoggerIdentity, LoggingSeverity.Critical, ex, "Exception occurred");
                return false;
            }
        }

        /// <summary>
        /// Send a custom message.
        /// </summary>
        /// <param name="messageContent">Message content.</param>
        /// <param name="syncCall">Whether the request should be done synchronous or async</param>
        /// <returns>True if request could be added to processor.</returns>
        public bool SendCustomMessage(string messageContent, bool syncCall = false)
        {
            try
            {
                if (!equipmentEndpoint.IsConnected)
                {
                    LogMessage("Unable to send equipment constants - No connection to server");
                    return false;
                }

                ProcessRequest(new SendCustomMessageRequest(messageContent), syncCall);

                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteMessage(LoggerIdentity, LoggingSeverity.Critical, ex, "Exception occurred");
                return false;
            }
        }

        /// <summary>
        /// Closes connection to server and shutdown the client
        /// </summary>
        public void Shutdown()
        {
            // Same as Dispose.
            Dispose();
        }

        /// <summary>
        /// Closes connections to server and shutdown the client
        /// </summary>
        public void Dispose()
        {
            // Closes with a reason before disposing, so the endpoint can report the close to
            // listeners before it is torn down.
            equipmentEndpoint.Close("the client was disposed");
            equipmentEndpoint.Dispose();
        }

        private void Initialize()
        {
            // Each handler reads the client event when the endpoint event fires, so subscribers
            // added after construction are still called.
            equipmentEndpoint.IsConnectedChanged += (sender, args) => ConnectionStatusChanged?.Invoke(sender, args);
            // Endpoint log messages are passed on through the obsolete event, which this class
            // still raises.
            equipmentEndpoint.LogMessageChanged += (sender, args) => ExceptionLoggingInformation?.Invoke(sender, args);
            equipmentEndpoint.ProcessProgramsRequestReceived += (sender, args) =>
                {
                    // Both the obsolete and the current event are raised for one request, old one
                    // first, so subscribers to both get two calls.
                    PPM_EPPDRequestReceived?.Invoke(sender, args);
                    ProcessProgramsRequestReceived?.Invoke(sender, args);
                };
            equipmentEndpoint.InitRequestReceived += (sender, args) => InitRequestReceived?.Invoke(sender, args);
            equipmentEndpoint.StatusInformationReceived += (sender, args) =>
                StatusInformationReceived?.Invoke(sender, args);
            equipmentEndpoint.EquipmentConstantsReceived += (sender, args) => ConstantsReceived?.Invoke(sender, args);
            equipmentEndpoint.RemoteCommandReceived += (sender, args) => CommandReceived?.Invoke(sender, args);

            equipmentEndpoint.CustomMessageReceived += (sender, args) => CustomMessageReceived?.Invoke(sender, args);

            Logger.WriteStatus(LoggerIdentity, "FL Communication Client (APIClient) started");
        }

        /// <summary>
        /// The sync path blocks on the endpoint and lets its exceptions reach the calling send
        /// method; the async path only enqueues.
        /// </summary>
        private void ProcessRequest(IServiceRequest request, bool sync)
        {
            if (sync)
            {
                equipmentEndpoint.ProcessRequest(request);
            }
            else
            {
                requestProcessor.Enqueue(request);
            }
        }

        /// <summary>
        /// Callback for the async queue; it does the same endpoint call as the sync path.
        /// </summary>
        private void ProcessRequest(IServiceRequest request)
        {
            equipmentEndpoint.ProcessRequest(request);
        }

        private void LogMessage(string message)
        {
            // Empty messages are dropped so that subscribers never get a blank entry.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // Connection and validation failures are reported only through this obsolete event,
            // not through Logger.
            ExceptionLoggingInformation?.Invoke(this, new LogMessage(message));
        }
    }
}
