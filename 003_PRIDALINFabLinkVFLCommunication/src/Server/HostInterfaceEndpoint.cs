/*
 * Serves as the single WCF service instance that an equipment client calls, forwarding each
 * received item to the hosting VFLCommunicationServer. Ping sets up a session: when the session id
 * changes, it closes the previous connection, wraps the client's callback channel in an
 * EquipmentEndpointProxy and registers it with the host. It then hooks channel close and fault
 * events and starts a one-second watchdog. Each watchdog tick sends Pong to the client and counts
 * how long it has been since the last Ping. Close tears down the proxy, the watchdog and the host
 * connection, and raises ConnectionClosed.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Timers;
using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.VFLCommunication.Client;
using PRIDALIN.FabLink.VFLCommunication.Messaging;

namespace PRIDALIN.FabLink.VFLCommunication.Server
{
    /// <summary>
    /// With a single instance, all clients share sessionId, the proxy and the timer, so a new
    /// session replaces the current one.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal sealed class HostInterfaceEndpoint : IHostInterfaceContract, ITransportLayer
    {
        #region Constants

        private const int PingSentIntervalMilliseconds = 1000;

        private const int DefaultCommunicationTimeoutSeconds = 30;

        /// <summary>
        /// Splits CommunicationTimeout into tolerance windows; with the default 30 seconds, each
        /// window is 10 seconds.
        /// </summary>
        private const int MaxRetryCount = 3;

        #endregion

        #region Fields

        private readonly Timer pingTimer;

        private VFLCommunicationServer publicServerObject;

        private bool isDisposed;

        private DateTime lastReplyTimeUtc;

        private ILoggingMessages logger;

        private EquipmentEndpointProxy equipmentEndpointProxy;

        /// <summary>
        /// Compared in Ping to tell a new client session from a repeated Ping on the current one.
        /// </summary>
        private string sessionId;

        /// <summary>
        /// Consecutive watchdog ticks on which the last Ping was older than the tolerance window;
        /// reset to zero by any on-time tick.
        /// </summary>
        private int numberOfRetries;

        #endregion

        #region Constructors and Destructors

        internal HostInterfaceEndpoint()
        {
            pingTimer = new Timer(PingSentIntervalMilliseconds);
            pingTimer.Elapsed += PingTimerOnElapsed;

            CommunicationTimeout = DefaultCommunicationTimeoutSeconds;
        }

        #endregion

        #region Events

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public event EventHandler ConnectionClosed;

        #endregion

        #region Properties

        /// <summary>
        /// In seconds; zero or negative turns off the missed-reply check in the watchdog.
        /// </summary>
        public int CommunicationTimeout { get; set; }

        #endregion

        #region Public Methods and Operators

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void SendMessage(string message)
        {
            // When no session is set up, the message is not sent.
            equipmentEndpointProxy?.SendCustomMessage(message);
        }

        public void SendConstants(List<EquipmentConstant> constants)
        {
            // Relies on Ping having run first, because Ping is the only place publicServerObject
            // is assigned; the other Send methods forward the same way.
            publicServerObject.ProcessReceivedEquipmentConstants(constants);
        }

        public void SendVariables(List<Variable> variables)
        {
            publicServerObject.ProcessReceivedVariables(variables);
        }

        public void SendEvents(List<string> events)
        {
            publicServerObject.ProcessReceivedEvents(events);
        }

        public void SendEvent(string eventName, List<Variable> eventData)
        {
            publicServerObject.ProcessReceivedEvent(eventName, eventData);
        }

        public void SendAlarms(List<Alarm> alarms)
        {
            publicServerObject.ProcessReceivedAlarms(alarms);
        }

        public void SendRemoteCommandAck(RemoteCommandACK ack)
        {
            publicServerObject.ProcessReceivedRemoteCommandAcknowlegdes(ack);
        }

        public void Ping()
        {
            var context = OperationContext.Current;
            // A null context leaves the session as it is and only refreshes the timestamp, and so
            // does a Ping from the current session.
            if (context != null && sessionId != context.SessionId)
            {
                // On the very first session there is no proxy, so Close returns at once and no
                // ConnectionClosed is raised.
                Close("a new session started");
                IEquipmentContract equipmentCallback = context.GetCallbackChannel<IEquipmentContract>();
                equipmentEndpointProxy = new EquipmentEndpointProxy(equipmentCallback);
                publicServerObject = (VFLCommunicationServer)context.Host;
                publicServerObject.SetService(this, equipmentEndpointProxy);
                sessionId = context.SessionId;
                // Close unsubscribes these handlers again before it closes the channel.
                equipmentEndpointProxy.Channel.Closed += ChannelOnClosed;
                equipmentEndpointProxy.Channel.Faulted += ChannelOnFaulted;

                StartWatchdog();
            }

            // Every Ping, new session or not, resets the time the watchdog measures against.
            lastReplyTimeUtc = DateTime.UtcNow;
        }

        public void SendControlInformation(ControlInformation info)
        {
            publicServerObject.ProcessReceivedControlInformation(info);
        }

        public void SendInitResponse()
        {
            publicServerObject.ProcessReceivedInitializationResponse();
        }

        public void SendProcessProgramDirectory(SemiValueList directory)
        {
            publicServerObject.ProcessReceivedProcessProgramResponse(directory);
        }

        public void SendCustomMessage(string messageContent)
        {
            // Subscribers to MessageReceived see the message before the host server processes it.
            MessageReceived?.Invoke(this, new MessageReceivedEventArgs(messageContent));
            publicServerObject.ProcessReceivedCustomMessage(messageContent);
        }

        internal void SetLogger(ILoggingMessages newLogger)
        {
            logger = newLogger;
        }

        #endregion

        #region Methods

        private void Dispose(bool disposing)
        {
            // Guards against repeat calls, so a second Dispose does nothing.
            if (!isDisposed)
            {
                if (disposing)
                {
                    Close("of disposing endpoint");
                }

                isDisposed = true;
            }
        }

        private void Close(string because)
        {
            // Makes Close idempotent: after the first teardown nulls the proxy, later calls from
            // events or the watchdog return here.
            if (equipmentEndpointProxy == null)
            {
                return;
            }

            logger?.WriteMessage(
                "VFLCommServer",
                LoggingSeverity.Debug,
                "Closing connection to communication client because {0}",
                because);

            StopWatchdog();

            publicServerObject.CloseConnection();

            var channel = equipmentEndpointProxy.Channel;
            if (channel != null)
            {
                // Removed first so that channel.Close below does not raise Closed and re-enter
                // this method.
                channel.Closed -= ChannelOnClosed;
                channel.Faulted -= ChannelOnFaulted;


                // Closing a channel that is already faulted throws, so a faulted channel is only
                // abandoned.
                if (channel.State != System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Close();
                }
            }

            equipmentEndpointProxy = null;

            ConnectionClosed?.Invoke(this, EventArgs.Empty);
        }

        private void ChannelOnFaulted(object sender, EventArgs e)
        {
            Close("channel faulted");
        }

        private void ChannelOnClosed(object sender, EventArgs e)
        {
            Close("channel closed");
        }

        private void PingTimerOnElapsed(object sender, ElapsedEventArgs args)
        {
            // The timer is stopped while Pong runs so that ticks cannot overlap. It restarts only
            // if a proxy exists and Pong did not fail with a communication error.
            pingTimer.Stop();

            try
            {
                if (equipmentEndpointProxy != null)
                {
                    equipmentEndpointProxy.Pong();
                    pingTimer.Start();
                }
            }
            catch (CommunicationException exception)
            {
                Close("pong failed with '" + exception.Message + "'");
            }
            catch (Exception exception)
            {
                logger?.WriteMessage(
                    "VFLCommServer",
                    LoggingSeverity.Error,
                    exception,
                    "Exception occurred in VFLServiceFactory.PingTimerOnElapsed");
                pingTimer.Start();
            }

            // This check runs on every tick, even when there is no proxy or Pong failed.
            var timeSinceLastReply = (DateTime.UtcNow - lastReplyTimeUtc);
            // Example: with a CommunicationTimeout of 30 and the last Ping 12 seconds ago, 12
            // exceeds the 10-second tolerance, so the retry count grows.
            var maxIntervalTolerance = TimeSpan.FromSeconds((double)(CommunicationTimeout) / MaxRetryCount);

            if (CommunicationTimeout <= 0 || timeSinceLastReply <= maxIntervalTolerance)
            {
                numberOfRetries = 0;
            }
            else
            {
                // Retries go 1, 2, 3, 4 on the first four late ticks; on the fifth, 4 > 3 and
                // Close runs.
                if (numberOfRetries > MaxRetryCount)
                {
                    Close("client does not respond");
                }

                numberOfRetries++;
            }
        }

        private void StartWatchdog()
        {
            // Starts the timer only if it is not already running, so a repeated session setup does
            // not restart it.
            if (!pingTimer.Enabled)
            {
                pingTimer.Start();
            }
        }

        private void StopWatchdog()
        {
            // A tick handler already running may still finish after this and call Close, which
            // then returns early.
            pingTimer.Stop();
        }

        #endregion
    }
}
