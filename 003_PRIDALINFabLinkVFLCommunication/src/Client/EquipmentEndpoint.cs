/*
 * Keeps one WCF net.tcp duplex connection from the equipment to the FabLink server, sends the
 * outgoing calls and turns the server's callbacks into events. Open builds a factory and channel
 * under the sync lock, pings once and starts the one-second watchdog before reporting IsConnected.
 * Close tears the channel down under the same lock and raises its events afterwards, outside it.
 * Every outgoing call goes through Call. A communication failure there, a failed Pong answer, a
 * faulted channel or a watchdog timeout all end in Close, and service being null is what Call,
 * Close and the watchdog test for "not connected".
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Timers;
using System.Xml;
using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.VFLCommunication.Client.Requests;
using PRIDALIN.FabLink.VFLCommunication.Messaging;
using PRIDALIN.FabLink.VFLCommunication.Server;

namespace PRIDALIN.FabLink.VFLCommunication.Client
{
    /// <summary>
    /// The equipment side of the WCF duplex channel to the FabLink server (the counterpart of
    /// HostInterfaceEndpoint). Calls go out through IHostInterfaceContract; the server calls back
    /// through IEquipmentContract. The first Ping makes the server bind this callback; after that
    /// the server sends a Pong every second and each Pong is answered with a Ping. No Pong within
    /// CommunicationTimeout seconds closes the connection.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal sealed class EquipmentEndpoint : IEquipmentContract, ITransportLayer, IDisposable
    {
        private const string ServiceName = "VFLCommunicationService";
        private const int WatchdogIntervalMilliseconds = 1000;
        /// <summary>
        /// Used until CommunicationTimeout is set; with a check every second, a silent connection
        /// is closed roughly 30 to 31 seconds after the last Pong.
        /// </summary>
        private const int DefaultCommunicationTimeoutSeconds = 30;
        private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(2);

        private readonly ILoggingMessages logger;
        private readonly object sync = new object();
        private readonly Timer watchdog;
        private DuplexChannelFactory<IHostInterfaceContract> factory;
        private IHostInterfaceContract service;
        private DateTime lastPongUtc;
        private bool isConnected;

        public EquipmentEndpoint(ILoggingMessages logger)
        {
            this.logger = logger;
            CommunicationTimeout = DefaultCommunicationTimeoutSeconds;
            MaxReceivedMessageSize = 65536; // same as the server side
            watchdog = new Timer(WatchdogIntervalMilliseconds);
            watchdog.Elapsed += WatchdogOnElapsed;
        }

        public event EventHandler<ConnectionStatusEventArgs> IsConnectedChanged;
        public event EventHandler<LogMessage> LogMessageChanged;
        public event EventHandler<EventArgs> ProcessProgramsRequestReceived;
        public event EventHandler<EventArgs> InitRequestReceived;
        public event EventHandler<StatusInformationEventArgs> StatusInformationReceived;
        public event EventHandler<ConstantsEventArgs> EquipmentConstantsReceived;
        public event EventHandler<CommandEventArgs> RemoteCommandReceived;
        public event EventHandler<CustomMessageEventArgs> CustomMessageReceived;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler ConnectionClosed;

        /// <summary>Seconds without a Pong from the server before the connection is closed; 0 or less: never.</summary>
        public int CommunicationTimeout { get; set; }

        /// <summary>
        /// Read only by Open, so a change applies from the next Open on.
        /// </summary>
        public uint MaxReceivedMessageSize { get; set; }

        public bool IsConnected
        {
            get => isConnected;
            private set
            {
                // Subscribers see a change only when the value flips; setting the same value again
                // logs and raises nothing.
                if (isConnected == value)
                {
                    return;
                }
                isConnected = value;
                logger?.WriteStatus(VFLCommunicationClient.LoggerIdentity, "IsConnected changed to {0}", value);
                Raise(IsConnectedChanged, new ConnectionStatusEventArgs(value));
            }
        }

        /// <summary>Connects to net.tcp://address:port//VFLCommunicationService. Throws when the server can't be reached.</summary>
        public bool Open(string address, int port)
        {
            // A connection that is already open is closed first, so reopening raises
            // IsConnectedChanged(false) and ConnectionClosed before the new connection reports
            // true.
            Close("a new connection is opened");
            lock (sync)
            {
                // The property is a uint but the buffer size is an int, so large values are
                // clamped: 4294967295 becomes 2147483647, while 65536 passes as is.
                int maxSize = MaxReceivedMessageSize > int.MaxValue ? int.MaxValue : (int)MaxReceivedMessageSize;
                // ReceiveTimeout is unlimited so WCF does not drop a quiet session by itself;
                // liveness is judged only by the Pongs and the watchdog.
                var binding = new NetTcpBinding(SecurityMode.None)
                {
                    SendTimeout = CallTimeout,
                    OpenTimeout = CallTimeout,
                    CloseTimeout = CloseTimeout,
                    ReceiveTimeout = TimeSpan.MaxValue,
                    MaxReceivedMessageSize = maxSize,
                    MaxBufferSize = maxSize,
                    ReaderQuotas = XmlDictionaryReaderQuotas.Max,
                };
                var uri = string.Format("net.tcp://{0}:{1}//{2}", address, port, ServiceName);
                // InstanceContext(this) makes this object receive the IEquipmentContract callbacks
                // of the channel.
                factory = new DuplexChannelFactory<IHostInterfaceContract>(new InstanceContext(this), binding, new EndpointAddress(uri));
                try
                {
                    service = factory.CreateChannel();
                    var channel = (IClientChannel)service;
                    channel.Faulted += ChannelOnFaulted;
                    channel.Open();
                    // Makes the server bind this endpoint as its equipment and start its Pongs.
                    service.Ping();
                }
                catch
                {
                    // A failed open or first Ping aborts and clears the channel and factory, then
                    // rethrows, so the watchdog never starts and IsConnected stays false; Open
                    // therefore returns true or throws, never false.
                    AbortChannel();
                    throw;
                }
                // The timeout is counted from this connect, not from a Pong of an earlier
                // connection.
                lastPongUtc = DateTime.UtcNow;
                watchdog.Start();
                logger?.WriteStatus(VFLCommunicationClient.LoggerIdentity, "Connected to {0}", uri);
            }
            // Set outside the lock, so IsConnectedChanged subscribers run without holding sync.
            IsConnected = true;
            return true;
        }

        public void ProcessRequest(IServiceRequest request)
        {
            Call(request.Process);
        }

        public void SendInitResponse()
        {
            Call(s => s.SendInitResponse());
        }

        /// <summary>Sends a message of the MessageProvider as a custom message.</summary>
        public void SendMessage(string message)
        {
            Call(s => s.SendCustomMessage(message));
        }

        public void Close(string because)
        {
            bool wasOpen;
            lock (sync)
            {
                // Whether a connection existed is taken under the lock; a second Close then finds
                // service null and raises no events.
                wasOpen = service != null;
                CloseChannel(because);
            }
            if (wasOpen)
            {
                IsConnected = false;
                ConnectionClosed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            Close("the endpoint was disposed");
            watchdog.Dispose();
        }

        #region IEquipmentContract (calls from the server)

        void IEquipmentContract.SendEquipmentConstants(List<EquipmentConstant> constants)
        {
            Raise(EquipmentConstantsReceived, new ConstantsEventArgs(constants));
        }

        void IEquipmentContract.SendRemoteCommandRequest(RemoteCommand command)
        {
            Raise(RemoteCommandReceived, new CommandEventArgs(command));
        }

        void IEquipmentContract.SendStatusInformation(StatusInformation info)
        {
            Raise(StatusInformationReceived, new StatusInformationEventArgs(info));
        }

        void IEquipmentContract.SendInitRequest()
        {
            Raise(InitRequestReceived, EventArgs.Empty);
        }

        void IEquipmentContract.SendProcessProgramDirectoryRequest()
        {
            Raise(ProcessProgramsRequestReceived, EventArgs.Empty);
        }

        void IEquipmentContract.SendCustomMessage(string messageContent)
        {
            // As on the server: the message provider sees the message before the event subscribers.
            Raise(MessageReceived, new MessageReceivedEventArgs(messageContent));
            Raise(CustomMessageReceived, new CustomMessageEventArgs(messageContent));
        }

        void IEquipmentContract.Pong()
        {
            // Each Pong restarts the timeout the watchdog checks.
            lastPongUtc = DateTime.UtcNow;
            // Answered off the callback thread, so the server's Pong call is never held up.
            Task.Run(() =>
                {
                    try
                    {
                        // service may already be null after a Close, in which case no Ping is
                        // sent; a failing Ping closes the connection through OnCallFailed.
                        service?.Ping();
                    }
                    catch (Exception ex)
                    {
                        OnCallFailed(ex);
                    }
                });
        }

        #endregion

        private void Call(Action<IHostInterfaceContract> call)
        {
            // service is read once, so a Close on another thread that nulls the field cannot turn
            // the call into a null reference.
            var current = service;
            if (current == null)
            {
                throw new InvalidOperationException("No connection to server");
            }
            try
            {
                call(current);
            }
            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
            {
                // Only CommunicationException and TimeoutException close the connection; any other
                // exception, such as the ArgumentNullException of a request, reaches the caller
                // with the connection left open. Both kinds are rethrown.
                OnCallFailed(ex);
                throw;
            }
        }

        private void OnCallFailed(Exception ex)
        {
            LogError("Call to the server failed: " + ex.Message);
            Close("a call failed with '" + ex.Message + "'");
        }

        private void WatchdogOnElapsed(object sender, ElapsedEventArgs e)
        {
            // With CommunicationTimeout 30 and the last Pong at second 0, the first tick more than
            // 30 seconds later closes, so at about second 31. A timeout of 0 or less, or no open
            // service, skips the check.
            if (CommunicationTimeout > 0 && service != null
                && DateTime.UtcNow - lastPongUtc > TimeSpan.FromSeconds(CommunicationTimeout))
            {
                LogError("No answer from the server within " + CommunicationTimeout + " s");
                Close("server does not respond");
            }
        }

        private void ChannelOnFaulted(object sender, EventArgs e)
        {
            LogError("The connection to the server faulted");
            // Close runs on a pool thread rather than inside the channel's Faulted handler, and
            // takes the sync lock there.
            Task.Run(() => Close("channel faulted"));
        }

        private void CloseChannel(string because)
        {
            // Nothing is open, so nothing is logged and the watchdog is left as it is.
            if (service == null && factory == null)
            {
                return;
            }
            logger?.WriteMessage(VFLCommunicationClient.LoggerIdentity, LoggingSeverity.Debug, "Closing connection to server because {0}", because);
            watchdog.Stop();
            var channel = service as IClientChannel;
            if (channel != null)
            {
                // Unsubscribed before closing, so a fault raised while closing does not start
                // another Close.
                channel.Faulted -= ChannelOnFaulted;
                try
                {
                    // Only an opened channel is closed gracefully, within CloseTimeout; a channel
                    // in any other state goes straight to Abort.
                    if (channel.State == System.ServiceModel.CommunicationState.Opened)
                    {
                        channel.Close(CloseTimeout);
                    }
                }
                catch (Exception)
                {
                    // A close that fails or times out ends in Abort below.
                }
            }
            // AbortChannel runs after every close attempt and clears service and factory, which is
            // what later calls test to see that no connection is open.
            AbortChannel();
        }

        private void AbortChannel()
        {
            (service as IClientChannel)?.Abort();
            factory?.Abort();
            service = null;
            factory = null;
        }

        private void LogError(string message)
        {
            logger?.WriteMessage(VFLCommunicationClient.LoggerIdentity, LoggingSeverity.Error, message);
            // Errors go both to the logger and to LogMessageChanged subscribers, through Raise, so
            // a throwing subscriber is only logged.
            Raise(LogMessageChanged, new LogMessage(message));
        }

        private void Raise<T>(EventHandler<T> handler, T args)
        {
            if (handler == null)
            {
                return;
            }
            try
            {
                handler(this, args);
            }
            catch (Exception ex)
            {
                // A failing subscriber must not fault the channel to the server.
                logger?.WriteMessage(VFLCommunicationClient.LoggerIdentity, LoggingSeverity.Exception, ex, "Exception in an event handler");
            }
        }
    }
}
