/*
 * Public contract for driving an auto clamper as an identifiable device. A caller initializes it
 * with a communicator, logger and exception handler, registers callbacks for each device event,
 * and then sends commands asynchronously. The callback shapes match those of the internal event
 * handler interface.
 */
using System;
using System.Threading.Tasks;

using WELRORA.Communication.Protocol;
using WELRORA.NuGet.Communication;
using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.AutoClamperProtocol.ServiceUI
{
  public interface IAutoClamperProtocolServiceUi : IIdentifiableDevice
  {
    /// <summary>
    /// Unlike the internal service's Initialize, this takes no codec or event handler, only the
    /// communicator, logger and exception handler.
    /// </summary>
    void Initialize(ICommunicationServiceAsync communicator, IMainLoggerInterceptor logger, IMainExceptionHandlerInterceptor exceptionHandler);

    void RegisterOnInitialDataExchange(Func<Task> onInitialDataExchangeAsync);
    void RegisterCallbackLogEvent(Action<byte, string> callback);
    void RegisterCallbackReportErrorEvent(Action<short, byte, string> callback);
    void RegisterCallbackPowerStateChangedEvent(Action<bool> callback);
    void RegisterCallbackErrorInfoEvent(Action<int> callback);
    void RegisterCallbackHomingResultEvent(Action<bool> callback);
    void RegisterCallbackClampingResultEvent(Action<bool> callback);
    void RegisterCallbackUnclampingResultEvent(Action<bool> callback);

    Task SendPowerOnCommandAsync();
    Task SendPowerOffCommandAsync();
    Task SendGetErrorInfoCommandAsync();
    Task SendClearErrorsCommandAsync();
    Task SendHomeCommandAsync();
    Task SendClampCommandAsync();
    /// <summary>
    /// This is the only send method that takes an argument.
    /// </summary>
    Task SendUnclampCommandAsync(uint targetPosition);
    Task SendAbortMotionCommandAsync();

    /// <summary>
    /// There is no start or stop method here, only cancellation of message processing.
    /// </summary>
    void CancelMessageProcessing();
  }
}
