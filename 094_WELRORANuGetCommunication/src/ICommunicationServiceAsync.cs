/*
 * Declares an awaitable, disposable byte transport. A caller initializes it with a framing flag, a
 * cancellation token, a logger and an exception handler, and registers task-returning handlers for
 * connection state, initial data exchange, online state and received data. It can then send bytes,
 * disconnect or force a reconnect.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using WELRORA.NuGet.MainLogger.Services;

using WELRORA.NuGet.Communication.Models;

namespace WELRORA.NuGet.Communication
{
    /// <summary>
    /// Asynchronous twin of ICommunicationService: the handlers return tasks and sending is
    /// awaited. Initialize starts connecting in the background.
    /// </summary>
    public interface ICommunicationServiceAsync : IDisposable
    {
        /// <summary>
        /// Returns void, so connecting goes on after the call returns. IsOnline is the way to tell
        /// when sending can start.
        /// </summary>
        void Initialize(bool useProtocolHeader, CancellationToken cancellationToken, IMainLoggerInterceptor logger, IMainExceptionHandlerInterceptor exceptionHandler);

        bool IsOnline();

        CommunicationType GetCommunicationType();

        Task SendAsync(byte[] bytes);

        Task DisconnectAsync();

        Task ForceReconnectAsync();

        /// <summary>
        /// Each Register method takes a handler that returns a task.
        /// </summary>
        void RegisterConnectionStateAsync(Func<ConnectionStateRequest, Task<ConnectionStateResponse>> handler);

        void RegisterInitialDataExchangeAsync(Func<InitialDataExchangeRequest, Task<InitialDataExchangeResponse>> handler);

        void RegisterOnlineStateAsync(Func<OnlineStateRequest, Task<OnlineStateResponse>> handler);

        void RegisterReceiverAsync(Func<ReceiverRequest, Task<ReceiverResponse>> handler);
    }
}
