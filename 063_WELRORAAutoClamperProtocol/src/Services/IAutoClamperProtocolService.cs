/*
 * Internal contract for the protocol service. Initialize receives every collaborator, including
 * the codec and the event handler that the container registers as single instances. The device
 * identity getters, the command sends and the communication lifecycle control all sit behind it.
 */
using System;
using System.Threading.Tasks;

using WELRORA.Communication.Protocol;
using WELRORA.NuGet.Communication;
using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.AutoClamperProtocol.Services
{
  internal interface IAutoClamperProtocolService
  {
    /// <summary>
    /// Takes the event handler and codec as arguments, which the public UI Initialize does not.
    /// </summary>
    void Initialize(ICommunicationServiceAsync communicator,
                    IAutoClamperProtocolEventHandler autoClamperProtocolEventHandler,
                    IProtocolCodec codec,
                    IMainLoggerInterceptor logger,
                    IMainExceptionHandlerInterceptor exceptionHandler);

    string GetDeviceCompany();
    string GetDeviceModel();
    string GetDeviceSerialNumber();
    string GetDeviceSoftwareVersion();
    void RegisterOnInitialDataExchange(Func<Task> onInitialDataExchangeAsync);

    Task SendPowerOnCommandAsync();
    Task SendPowerOffCommandAsync();
    Task SendGetErrorInfoCommandAsync();
    Task SendClearErrorsCommandAsync();
    Task SendHomeCommandAsync();
    Task SendClampCommandAsync();
    Task SendUnclampCommandAsync(uint targetPosition);
    Task SendAbortMotionCommandAsync();

    /// <summary>
    /// StopCommunication and StartCommunication appear only on this internal interface.
    /// </summary>
    void StopCommunication();
    void StartCommunication();
    void CancelMessageProcessing();
  }
}
