/*
 * Task-based counterpart of the synchronous service base, with the same connect, listen and
 * frame-reassembly flow, where handlers and transport calls return tasks that are awaited one
 * after another. It adds a disconnect flag. DisconnectAsync sets it and closes the link, after
 * which the connect loop stops retrying and a failing listen loop does not reconnect.
 * ForceReconnectAsync clears the flag and then either closes a connected link, leaving the listen
 * loop's failure path to reconnect, or starts a new connect loop after a disconnect.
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
    public abstract class CommunicationServiceBaseAsync : CommunicationBase, ICommunicationServiceAsync
    {
        public abstract CommunicationType GetCommunicationType();

        /// <summary>
        /// The settings are stored before CreateConnection because the connect task reads them as
        /// soon as it starts.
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

        public void RegisterConnectionStateAsync(Func<ConnectionStateRequest, Task<ConnectionStateResponse>> handler)
        {
            ConnectionStateHandlerAsync = handler;
        }

        public void RegisterInitialDataExchangeAsync(Func<InitialDataExchangeRequest, Task<InitialDataExchangeResponse>> handler)
        {
            InitialDataExchangeHandlerAsync = handler;
        }

        public void RegisterReceiverAsync(Func<ReceiverRequest, Task<ReceiverResponse>> handler)
        {
            ReceiverHandlerAsync = handler;
        }

        public void RegisterOnlineStateAsync(Func<OnlineStateRequest, Task<OnlineStateResponse>> handler)
        {
            OnlineStateHandlerAsync = handler;
        }

        /// <summary>
        /// Send failures are reported and not rethrown; the link is marked offline, then its state
        /// reset to None, with each handler awaited in turn.
        /// </summary>
        public async Task SendAsync(byte[] bytes)
        {
            if (this.UseProtocolHeader)
            {
                bytes = this.MakeMessage(bytes);
            }
            try
            {
                await SendDataAsync(bytes).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                ExceptionHandler?.HandleException(ex);

                await UpdateOnlineAsync(false).ConfigureAwait(false);
                await UpdateConnectionStateAsync(ConnectionState.None).ConfigureAwait(false);
            }
        }

        protected abstract Task SendDataAsync(byte[] bytes);

        /// <summary>
        /// Each Register method replaces the matching handler, and the response a handler's task
        /// produces is not used.
        /// </summary>
        protected Func<ConnectionStateRequest, Task<ConnectionStateResponse>> ConnectionStateHandlerAsync;

        protected Func<InitialDataExchangeRequest, Task<InitialDataExchangeResponse>> InitialDataExchangeHandlerAsync;

        protected Func<OnlineStateRequest, Task<OnlineStateResponse>> OnlineStateHandlerAsync;

        protected Func<ReceiverRequest, Task<ReceiverResponse>> ReceiverHandlerAsync;

        /// <summary>
        /// Returns the handler's task, or a completed task when no handler is set, so callers can
        /// always await the result.
        /// </summary>
        protected Task UpdateOnlineAsync(bool isOnline)
        {
            OnlineStateRequest.OnlineState = isOnline;

            return OnlineStateHandlerAsync?.Invoke(OnlineStateRequest) ?? Task.CompletedTask;
        }

        protected Task UpdateConnectionStateAsync(ConnectionState connectionState)
        {
            ConnectionStateRequest.ConnectionState = connectionState;
            
            return ConnectionStateHandlerAsync?.Invoke(ConnectionStateRequest) ?? Task.CompletedTask;
        }

        protected abstract Task ConnectAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Task.Run unwraps the async lambda, so CreateConnectionTask completes only when the loop
        /// ends; a requested disconnect is checked before each attempt and stops further retries.
        /// </summary>
        protected internal virtual void CreateConnection()
        {
            this.CreateConnectionTask = Task.Run(async () =>
            {
                while (this.ConnectionStateRequest.ConnectionState != ConnectionState.Connected && !this._disconnectRequested)
                {
                    try
                    {
                        await this.UpdateConnectionStateAsync(ConnectionState.Connecting).ConfigureAwait(false);
                        await this.ConnectAsync(this.CancellationToken).ConfigureAwait(false);
                        await this.UpdateConnectionStateAsync(ConnectionState.Connected).ConfigureAwait(false);
                        await this.UpdateOnlineAsync(true).ConfigureAwait(false);
                        this.NumberConnectionTryLogged = 0;

                        if (this.InitialDataExchangeHandlerAsync != null)
                        {
                            // The initial exchange is awaited before the listen loop starts, so it
                            // finishes before any received data is handled here.
                            await this.InitialDataExchangeHandlerAsync.Invoke(this.InitialDataExchangeRequest).ConfigureAwait(false);
                        }

                        this._leftoverBytes = Array.Empty<byte>();

                        // The listen loop runs on its own task, so the connect task completes
                        // right after starting it.
                        this.ListenLoopTask = Task.Run(async () =>
                        {
                            await this.RunListenLoopAsync();
                        }, this.CancellationToken);

                        break;
                    }
                    catch (OperationCanceledException ex)
                    {
                        // Cancellation tears the link down and ends the retry loop.
                        ExceptionHandler?.HandleException(ex);

                        await this.UpdateConnectionStateAsync(ConnectionState.None);
                        await this.UpdateOnlineAsync(false);
                        await this.CloseConnectionAsync();

                        break;
                    }
                    catch (Exception ex)
                    {
                        // A failure after the Connected update tears the link down so the loop
                        // retries; a failure inside ConnectAsync leaves the state at Connecting
                        // and retries too.
                        if (this.ConnectionStateRequest.ConnectionState == ConnectionState.Connected)
                        {
                            await this.UpdateConnectionStateAsync(ConnectionState.None).ConfigureAwait(false);
                            await this.UpdateOnlineAsync(false).ConfigureAwait(false);
                            await this.CloseConnectionAsync().ConfigureAwait(false);
                        }

                        if (this.ConnectionErrorTypes.Contains(ex.GetType()))
                        {
                            // Waits synchronously for the retry period, ending early on
                            // cancellation; unlisted exception types retry at once.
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

        protected abstract Task ListenLoopAsync(CancellationToken token);
        /// <summary>
        /// A normal return changes no state; cancellation closes the link, and any other exception
        /// closes it and reconnects unless a disconnect was requested.
        /// </summary>
        private async Task RunListenLoopAsync()
        {
            try
            {
                await ListenLoopAsync(CancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException ex)
            {
                ExceptionHandler?.HandleException(ex);

                await UpdateConnectionStateAsync(ConnectionState.None).ConfigureAwait(false);
                await UpdateOnlineAsync(false).ConfigureAwait(false);
                await CloseConnectionAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                ExceptionHandler?.HandleException(ex);

                await UpdateConnectionStateAsync(ConnectionState.None).ConfigureAwait(false);
                await UpdateOnlineAsync(false).ConfigureAwait(false);
                await CloseConnectionAsync().ConfigureAwait(false);
                // A requested disconnect suppresses the reconnect, so the link stays closed until
                // ForceReconnectAsync.
                if (!_disconnectRequested)
                {
                    CreateConnection();
                }
            }
        }

        protected abstract Task CloseConnectionAsync();

        /// <summary>
        /// Volatile so that a flag set on a caller's thread is seen by the connect and listen
        /// tasks.
        /// </summary>
        private volatile bool _disconnectRequested;

        /// <summary>
        /// Closes the link and keeps it closed until ForceReconnectAsync.
        /// </summary>
        public Task DisconnectAsync()
        {
            _disconnectRequested = true;
            return CloseConnectionAsync();
        }

        /// <summary>
        /// Closes a connected link, which the listen loop then connects again; after a disconnect
        /// a new connect starts.
        /// </summary>
        public async Task ForceReconnectAsync()
        {
            // When a disconnect has already left the state at None, wasDisconnected is true and a
            // new connect loop starts; while still Connected, the link is only closed. If neither
            // holds, for example while a connect loop is still retrying, only the flag is cleared.
            bool wasDisconnected = _disconnectRequested;
            _disconnectRequested = false;
            if (ConnectionStateRequest.ConnectionState == ConnectionState.Connected)
            {
                await CloseConnectionAsync().ConfigureAwait(false);
            }
            else if (wasDisconnected)
            {
                CreateConnection();
            }
        }
        
        private byte[] _leftoverBytes = Array.Empty<byte>();

        /// <summary>
        /// Works like the synchronous version, but each receiver call is awaited before the next
        /// frame is parsed, so payloads arrive one at a time and in order.
        /// </summary>
        protected internal async Task HandleReceivedMessageAsync(byte[] data)
        {
            this.ReceiverRequest.ReceivedMessage = data;
            this.ReceiverRequest.CancellationToken = this.CancellationToken;

            if (!this.UseProtocolHeader)
            {
                if (this.ReceiverHandlerAsync != null)
                {
                    await this.ReceiverHandlerAsync.Invoke(new ReceiverRequest { CancellationToken = this.ReceiverRequest.CancellationToken, ReceivedMessage = this.ReceiverRequest.ReceivedMessage }).ConfigureAwait(false);
                }

                return;
            }

            try
            {
                byte[] messageBytes;
                // Bytes kept from the previous call go in front of the new data so that a frame
                // split across reads is rebuilt.
                byte[] leftoverBytes = this._leftoverBytes;
                byte[] receivedData = this.ReceiverRequest.ReceivedMessage;

                int index = 0;
                
                var passData = new byte[leftoverBytes.Length + receivedData.Length];
                new Span<byte>(leftoverBytes).CopyTo(new Span<byte>(passData).Slice(index, leftoverBytes.Length));
                index += leftoverBytes.Length;

                new Span<byte>(receivedData).CopyTo(new Span<byte>(passData).Slice(index, receivedData.Length));
                index += receivedData.Length;

                var tmp = passData;

                do
                {
                    (messageBytes, leftoverBytes) = GetSingleMessagePayload(tmp);
                    if (this.ReceiverHandlerAsync != null && messageBytes.Length != 0)
                    {
                        await this.ReceiverHandlerAsync.Invoke(new ReceiverRequest { CancellationToken = this.ReceiverRequest.CancellationToken, ReceivedMessage = messageBytes }).ConfigureAwait(false);
                    }

                    tmp = leftoverBytes;
                }
                while (messageBytes.Length != 0 && leftoverBytes.Length != 0);

                // The incomplete tail is kept for the next call; an exception skips this, leaving
                // the earlier bytes in place.
                this._leftoverBytes = leftoverBytes;
            }
            catch (Exception ex)
            {
                // Parse and checksum errors are logged and then rethrown to the caller.
                this.Logger?.Logger.Error(ex.Message);

                throw;
            }
        }

        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Only completed tasks are disposed because Task.Dispose throws otherwise; the transport
        /// is then released through Dispose(bool).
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
