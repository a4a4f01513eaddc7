/*
 * Holds the state and callback slots shared by the pipe services that derive from it. Callers
 * register one synchronous and one asynchronous handler for each event kind: connection state,
 * initial data exchange, online state and received data. Derived classes fill the matching request
 * object and invoke the handler. The connection settings are internal fields that derived
 * constructors assign, and the logging helpers need _log set before they are used. Changes to
 * Online are pushed through the shared OnlineStateRequest to the synchronous online handler.
 */
using System;
using System.Threading.Tasks;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.Communicators.Models
{
    public class CommunicatorServiceBase : BindableBase
    {
        /// <summary>
        /// Last progress text logged, kept so ReportProgress can skip repeats; it starts empty, so
        /// the first non-empty message is always logged.
        /// </summary>
        private string _lastMessage = "";

        /// <summary>
        /// Each slot holds at most one delegate; a later Register call replaces the earlier
        /// handler, and passing null clears it.
        /// </summary>
        protected internal Func<ConnectionStateRequest, Task<ConnectionStateResponse>> _connectionStateAsyncHandler;
        protected internal Func<ConnectionStateRequest, ConnectionStateResponse> _connectionStateHandler;
        protected internal Func<InitialDataExchangeRequest, Task<InitialDataExchangeResponse>> _initialDataExchangAsyncHandler;
        protected internal Func<InitialDataExchangeRequest, InitialDataExchangeResponse> _initialDataExchangHandler;
        protected internal Func<OnlineStateRequest, Task<OnlineStateResponse>> _onlineStateAsyncHandler;
        protected internal Func<OnlineStateRequest, OnlineStateResponse> _onlineStateHandler;
        protected internal Func<ReceiverRequest, Task<ReceiverResponse>> _receiverAsyncHandler;
        protected internal Func<ReceiverRequest, ReceiverResponse> _receiverHandler;

        private bool _online;
               
        /// <summary>
        /// Connection settings are assigned by derived constructors; the base constructor leaves
        /// them at their defaults (false, 0, null).
        /// </summary>
        internal bool _anyIpAddress;
        internal int _inBufferSize;
        internal int _outBufferSize;
        internal int _port;
        internal string _computer;
        internal string _hostName;
        internal string _ipAddress;
        internal string _pipeName;
        /// <summary>
        /// Every logging helper below dereferences _log, so it must be set before any of them runs.
        /// </summary>
        internal IMainLoggerInterceptor _log;

        public bool Online
        {
            get => _online;
            set
            {
                // Acting only on a real change means that assigning the current value again raises
                // no PropertyChanged and calls no handler.
                if(_online != value)
                {
                    _online = value;

                    // The same OnlineStateRequest instance is reused for every change, so a
                    // handler that keeps a reference to it sees later values.
                    OnlineStateRequest.OnlineState = value;
                    RaisePropertyChanged(nameof(Online));

                    // Only the synchronous handler is called here, and its OnlineStateResponse is
                    // discarded.
                    _onlineStateHandler?.Invoke(OnlineStateRequest);
                }

            }
        }

        /// <summary>
        /// Each request is one long-lived instance that derived classes overwrite before each
        /// handler call.
        /// </summary>
        public ConnectionStateRequest ConnectionStateRequest { get; set; } = new ConnectionStateRequest();
        public InitialDataExchangeRequest InitialDataExchangeRequest { get; set; } = new InitialDataExchangeRequest();
        public OnlineStateRequest OnlineStateRequest { get; set; } = new OnlineStateRequest();
        public ReceiverRequest ReceiverRequest { get; set; } = new ReceiverRequest();
                
        public CommunicatorServiceBase()
        {            
        }

        public void RegisterAsyncConnectionState(Func<ConnectionStateRequest, Task<ConnectionStateResponse>> handler)
        {
            _connectionStateAsyncHandler = handler;
        }

        public void RegisterConnectionState(Func<ConnectionStateRequest, ConnectionStateResponse> handler)
        {
            _connectionStateHandler = handler;
        }

        public void RegisterAsyncInitialDataExchange(Func<InitialDataExchangeRequest, Task<InitialDataExchangeResponse>> handler)
        {
            _initialDataExchangAsyncHandler = handler;
        }

        public void RegisterInitialDataExchange(Func<InitialDataExchangeRequest, InitialDataExchangeResponse> handler)
        {
            _initialDataExchangHandler = handler;
        }

        public void RegisterAsyncOnlineState(Func<OnlineStateRequest, Task<OnlineStateResponse>> handler)
        {
            _onlineStateAsyncHandler = handler;
        }

        public void RegisterOnlineState(Func<OnlineStateRequest, OnlineStateResponse> handler)
        {
            _onlineStateHandler = handler;
        }

        public void RegisterAsyncReceiver(Func<ReceiverRequest, Task<ReceiverResponse>> handler)
        {
            _receiverAsyncHandler = handler;
        }

        public void RegisterReceiver(Func<ReceiverRequest, ReceiverResponse> handler)
        {
            _receiverHandler = handler;
        }

        protected void HandleException(Exception ex)
        {
            // Writes the message and stack trace between separator lines as a single error entry.
            string exceptionOutput = "\n-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-\n";
            exceptionOutput = exceptionOutput + ex.Message + "\n";
            exceptionOutput = exceptionOutput + ex.StackTrace + "\n";
            exceptionOutput += "\n-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-\n";

            _log.Logger.Error(exceptionOutput);
        }

        /// <summary>
        /// Example: LogReceive("0A-FF", typeof(X), "Read") logs " &lt; X.Read(0A-FF)"; LogSend
        /// writes the same shape with " &gt; " for outgoing data.
        /// </summary>
        protected void LogReceive(string parameters, Type type, string name)
        {
            _log.Logger.Information($" < {type.Name}.{name}({parameters})");
        }

        protected void LogSend(string parameters, Type type, string name)
        {
            _log.Logger.Information($" > {type.Name}.{name}({parameters})");
        }

        protected void ReportProgress(string message)
        {
            // Logs only when the text differs from the previous call, so a loop repeating "Wait
            // for connection" logs it once; the {0,3} placeholder formats the literal 0 in three
            // characters, giving "Progress:   0% Connected".
            if (_lastMessage != message)
            {
                _log.Logger.Information($"Progress: {0,3}% {message}");
            }

            _lastMessage = message;
        }
    }

    public class ConnectionStateRequest
    {
        public ConnectionState ConnectionState { get; set; }

        public ConnectionStateRequest()
        {            
        }
    }

    public class ConnectionStateResponse
    {
        public bool IsConnected { get; set; }

        public ConnectionStateResponse()
        {
        }
    }

    public class InitialDataExchangeRequest
    {
        public bool IsInitialDataExchanged { get; set; }

        public InitialDataExchangeRequest()
        {
        }
    }

    public class InitialDataExchangeResponse
    {
        public InitialDataExchangeResponse()
        {
        }
    }

    public class OnlineStateRequest
    {
        public bool OnlineState { get; set; }

        public OnlineStateRequest()
        {
        }
    }

    public class OnlineStateResponse
    {
        public bool Online { get; set; }

        public OnlineStateResponse()
        {
        }
    }

    /// <summary>
    /// The pipe services' listen loops fill this with a fresh array of exactly the bytes read, plus
    /// the loop's cancellation token, before calling _receiverHandler.
    /// </summary>
    public class ReceiverRequest
    {
        public System.Threading.CancellationToken CancellationToken { get; set; }
        public byte[] ReceivedMessage { get; set; }

        public ReceiverRequest()
        {
        }
    }

    public class ReceiverResponse
    {
        public byte[] SendMessage { get; set; }

        public ReceiverResponse()
        {
        }
    }
}
