/*
 * Runs a synchronous link over a transport that derived classes supply through Connect,
 * ListenLoop, SendData and CloseConnection. Initialize stores the settings and starts a background
 * task that retries the connect until it succeeds, then runs the initial data exchange and starts
 * the listen loop on its own task. When the listen loop fails with anything other than
 * cancellation, the link is closed and a new connect loop starts. State changes pass through
 * UpdateConnectionState and UpdateOnline, which update the shared request objects and call the
 * registered handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using WELRORA.NuGet.Communication.Models;
using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.Communication
{
    public abstract class CommunicationServiceBase : CommunicationBase, ICommunicationService
    {
        public abstract CommunicationType GetCommunicationType();

        /// <summary>
        /// The fields are set before CreateConnection because the connect task reads the token,
        /// handlers and exception handler right away.
        /// </summary>
        public virtual void Initialize(bool useProtocolHeader, CancellationToken cancellationToken, IMainLoggerInterceptor logger, IMainExceptionHandlerInterceptor exceptionHandler)
        {
            UseProtocolHeader = useProtocolHeader;
            CancellationToken = cancellationToken;
            Logger = logger;
            ExceptionHandler = exceptionHandler;

            this.CreateConnection();
        }

        public bool IsOnline()
        {
            return OnlineStateRequest.OnlineState;
        }

        /// <summary>
        /// Send failures go to the exception handler and are not rethrown; the link is then marked
        /// offline and its state reset to None.
        /// </summary>
        public void Send(byte[] bytes)
        {
            if (this.UseProtocolHeader)
            {
                bytes = this.MakeMessage(bytes);
            }
            try
            {
                SendData(bytes);
            }
            catch (Exception ex)
            {
                ExceptionHandler?.HandleException(ex);

                UpdateOnline(false);
                UpdateConnectionState(ConnectionState.None);
            }
        }

        protected abstract void SendData(byte[] bytes);

        /// <summary>
        /// Each Register call replaces the earlier handler, and the value a handler returns is not
        /// used.
        /// </summary>
        public void RegisterConnectionState(Func<ConnectionStateRequest, ConnectionStateResponse> handler)
        {
            ConnectionStateHandler = handler;
        }

        public void RegisterInitialDataExchange(Func<InitialDataExchangeRequest, InitialDataExchangeResponse> handler)
        {
            InitialDataExchangeHandler = handler;
        }

        public void RegisterOnlineState(Func<OnlineStateRequest, OnlineStateResponse> handler)
        {
            OnlineStateHandler = handler;
        }

        public void RegisterReceiver(Func<ReceiverRequest, ReceiverResponse> handler)
        {
            ReceiverHandler = handler;
        }

        protected Func<ConnectionStateRequest, ConnectionStateResponse> ConnectionStateHandler;

        protected Func<InitialDataExchangeRequest, InitialDataExchangeResponse> InitialDataExchangeHandler;

        protected Func<OnlineStateRequest, OnlineStateResponse> OnlineStateHandler;

        protected Func<ReceiverRequest, ReceiverResponse> ReceiverHandler;

        /// <summary>
        /// The flag is stored before the handler runs, so IsOnline already returns the new value
        /// inside the handler.
        /// </summary>
        protected void UpdateOnline(bool isOnline)
        {
            OnlineStateRequest.OnlineState = isOnline;
            OnlineStateHandler?.Invoke(OnlineStateRequest);
        }

        protected void UpdateConnectionState(ConnectionState connectionState)
        {
            ConnectionStateRequest.ConnectionState = connectionState;
            ConnectionStateHandler?.Invoke(ConnectionStateRequest);
        }

        protected abstract void Connect(CancellationToken cancellationToken);

        /// <summary>
        /// The loop ends on a successful connect or on cancellation, and keeps retrying while
        /// connects fail; if the state is already Connected when called, the loop body never runs.
        /// </summary>
        protected internal virtual void CreateConnection()
        {
            this.CreateConnectionTask = Task.Run(() =>
            {
                while (this.ConnectionStateRequest.ConnectionState != ConnectionState.Connected)
                {
                    try
                    {
                        this.UpdateConnectionState(ConnectionState.Connecting);
                        this.Connect(this.CancellationToken);
                        this.UpdateConnectionState(ConnectionState.Connected);
                        this.UpdateOnline(true);
                        this.NumberConnectionTryLogged = 0;
                        
                        this.InitialDataExchangeHandler?.Invoke(this.InitialDataExchangeRequest);

                        // Clearing buffered bytes on each new link stops a partial frame from the
                        // old link from being joined to new data.
                        this._leftoverBytes = Array.Empty<byte>();
                        
                        // The listen loop gets its own task, so the connect task finishes right
                        // after starting it.
                        this.ListenLoopTask = Task.Run(this.RunListenLoop, this.CancellationToken);

                        break;
                    }
                    catch (OperationCanceledException ex)
                    {
                        // Cancellation tears the link down and stops retrying.
                        ExceptionHandler?.HandleException(ex);

                        this.UpdateConnectionState(ConnectionState.None);
                        this.UpdateOnline(false);
                        this.CloseConnection();

                        break;
                    }
                    catch (Exception ex)
                    {
                        // A failure after the Connected update, such as in the initial data
                        // exchange, tears the link down, and the loop retries because the state is
                        // no longer Connected; a failure inside Connect leaves the state at
                        // Connecting and also retries.
                        if (this.ConnectionStateRequest.ConnectionState == ConnectionState.Connected)
                        {
                            this.UpdateConnectionState(ConnectionState.None);
                            this.UpdateOnline(false);
                            this.CloseConnection();
                        }

                        if (this.ConnectionErrorTypes.Contains(ex.GetType()))
                        {
                            // Waits the retry period but wakes early if the token is cancelled;
                            // other exception types retry at once.
                            this.CancellationToken.WaitHandle.WaitOne(this.ConnectionRetryPeriod);
                        }

                        if (this.NumberConnectionTryLogged < MaxLoggingForConnectionTry)
                        {
                            this.NumberConnectionTryLogged++;

                            ExceptionHandler?.HandleException(ex);
                        }
                    }
                }
            }, this.CancellationToken);
        }
        
        protected abstract void ListenLoop(CancellationToken token);

        /// <summary>
        /// A normal return from ListenLoop changes no state; cancellation closes the link without
        /// reconnecting, and any other exception closes it and starts a new connect loop.
        /// </summary>
        private void RunListenLoop()
        {
            try
            {
                ListenLoop(CancellationToken);
            }
            catch(OperationCanceledException ex)
            {
                ExceptionHandler?.HandleException(ex);

                this.UpdateConnectionState(ConnectionState.None);
                this.UpdateOnline(false);
                this.CloseConnection();
            }
            catch (Exception ex)
            {
                ExceptionHandler?.HandleException(ex);
                
                this.UpdateConnectionState(ConnectionState.None);
                this.UpdateOnline(false);
                this.CloseConnection();
                this.CreateConnection();
            }
        }

        protected abstract void CloseConnection();

        private byte[] _leftoverBytes = Array.Empty<byte>();

        /// <summary>
        /// Without the header, each call hands its data straight to the receiver. With it, bytes
        /// kept from the last call are prepended, each complete frame's payload is passed on in
        /// order, and the incomplete tail is kept. Example: with nothing kept and data 01 02 65 AA
        /// BB 01 03, AA BB is delivered and 01 03 stays buffered for the next call.
        /// </summary>
        protected internal void HandleReceivedMessage(byte[] data)
        {
            this.ReceiverRequest.ReceivedMessage = data;
            this.ReceiverRequest.CancellationToken = this.CancellationToken;

            if (!this.UseProtocolHeader)
            {
                ReceiverHandler?.Invoke(new ReceiverRequest { CancellationToken = this.ReceiverRequest.CancellationToken, ReceivedMessage = this.ReceiverRequest.ReceivedMessage });

                return;
            }

            try
            {
                byte[] messageBytes;
                byte[] leftoverBytes = this._leftoverBytes;
                byte[] receivedData = this.ReceiverRequest.ReceivedMessage;

                int index = 0;

                // passData is the kept bytes followed by the newly received bytes.
                var passData = new byte[leftoverBytes.Length + receivedData.Length];
                new Span<byte>(leftoverBytes).CopyTo(new Span<byte>(passData).Slice(index, leftoverBytes.Length));
                index += leftoverBytes.Length;

                new Span<byte>(receivedData).CopyTo(new Span<byte>(passData).Slice(index, receivedData.Length));
                index += receivedData.Length;

                var tmp = passData;

                // Stops at an incomplete frame, which shows as an empty payload, or when no bytes
                // remain.
                do
                {
                    (messageBytes, leftoverBytes) = GetSingleMessagePayload(tmp);
                    if (ReceiverHandler != null && messageBytes.Length != 0)
                    {
                        ReceiverHandler(new ReceiverRequest { CancellationToken = this.ReceiverRequest.CancellationToken, ReceivedMessage = messageBytes });
                    }

                    tmp = leftoverBytes;
                } while (messageBytes.Length != 0 && leftoverBytes.Length != 0);

                this._leftoverBytes = leftoverBytes;
            }
            catch (Exception ex)
            {
                // Parse errors are logged and rethrown; payloads already delivered in this call
                // stay delivered, and _leftoverBytes keeps its earlier value.
                this.Logger?.Logger.Error(ex.Message);

                throw;
            }
        }

        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Task.Dispose throws for a task that has not completed, so only finished tasks are
        /// disposed before the transport is released through Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            if (this.CreateConnectionTask?.IsCompleted == true)
            {
                this.CreateConnectionTask.Dispose();
            }
            if (this.ListenLoopTask?.IsCompleted == true)
            {
                this.ListenLoopTask.Dispose();
            }
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
