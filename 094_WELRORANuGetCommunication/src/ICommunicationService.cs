/*
 * Contract of a synchronous link: set it up once, send bytes, and register one handler each for
 * connection state, initial exchange, online state and received data.
 */
using System;
using System.Threading;

using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using WELRORA.NuGet.MainLogger.Services;

using WELRORA.NuGet.Communication.Models;

namespace WELRORA.NuGet.Communication
{
    public interface ICommunicationService : IDisposable
    {
        /// <summary>
        /// In CommunicationServiceBase this starts connecting at once, so handlers registered
        /// afterwards can miss the first state changes.
        /// </summary>
        void Initialize(bool useProtocolHeader, CancellationToken cancellationToken, IMainLoggerInterceptor logger, IMainExceptionHandlerInterceptor exceptionHandler);

        bool IsOnline();

        CommunicationType GetCommunicationType();

        void Send(byte[] bytes);

        void RegisterConnectionState(Func<ConnectionStateRequest, ConnectionStateResponse> handler);

        void RegisterInitialDataExchange(Func<InitialDataExchangeRequest, InitialDataExchangeResponse> handler);

        void RegisterOnlineState(Func<OnlineStateRequest, OnlineStateResponse> handler);

        void RegisterReceiver(Func<ReceiverRequest, ReceiverResponse> handler);
    }
}
