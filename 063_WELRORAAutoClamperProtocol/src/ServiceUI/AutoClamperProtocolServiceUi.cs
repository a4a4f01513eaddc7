/*
 * Exposes the auto clamper protocol to callers through a thin wrapper. Initialize builds a
 * dependency container and resolves the protocol service, the event handler and the codec from it.
 * It wires them to the supplied communicator, logger and exception handler, then starts
 * communication. Every other member forwards to one of three objects held after Initialize:
 * identity getters and send commands go to the service, callback registrations go to the event
 * handler, and IsOnline and GetCommunicationService use the communicator directly.
 */
using System;
using System.Threading.Tasks;
using WELRORA.AutoClamperProtocol.Bootstrapper;
using WELRORA.AutoClamperProtocol.Services;
using WELRORA.Communication.Protocol;
using WELRORA.NuGet.Communication;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.AutoClamperProtocol.ServiceUI;

public class AutoClamperProtocolServiceUi : IAutoClamperProtocolServiceUi, IIdentifiableDevice
{
    private const uint MajorVersion = 1;
    private const uint MinorVersion = 0;

    private IAutoClamperProtocolService _autoClamperProtocolService = null!;

    private ICommunicationServiceAsync _communicator;

    private IAutoClamperProtocolEventHandler _autoClamperProtocolEventHandler = null!;

    /// <summary>
    /// Must be called before any other member, because until then the service and handler fields
    /// are null. It starts the link: the communicator connects in the background and asks the
    /// device for its identification once connected.
    /// </summary>
    public void Initialize(ICommunicationServiceAsync communicator, IMainLoggerInterceptor logger,
        IMainExceptionHandlerInterceptor exceptionHandler)
    {
        _communicator = communicator;

        var builder = new AutoClamperProtocolContainer().Bootstrap();
        // Build runs before the Resolve calls below; the service, handler and codec all come from
        // this one container.
        builder.Build();

        _autoClamperProtocolService = builder.Resolve<IAutoClamperProtocolService>();
        // The same handler instance is kept here and passed to the service below, so callbacks
        // registered through this class are the ones the service invokes when events arrive.
        _autoClamperProtocolEventHandler = builder.Resolve<IAutoClamperProtocolEventHandler>();

        var protocolCodec = builder.Resolve<IProtocolCodec>();

        _autoClamperProtocolService.Initialize(_communicator, _autoClamperProtocolEventHandler, protocolCodec,
            logger, exceptionHandler);
        // Returns without reconnecting if the communicator already reports itself online.
        _autoClamperProtocolService.StartCommunication();
    }

    /// <summary>
    /// The four device getters return the identification fields the service parsed from the
    /// device's reply; before that reply they return empty strings.
    /// </summary>
    public string GetDeviceCompany()
    {
        return _autoClamperProtocolService.GetDeviceCompany();
    }
    
    public string GetDeviceModel()
    {
        return _autoClamperProtocolService.GetDeviceModel();
    }

    public string GetDeviceSerialNumber()
    {
        return _autoClamperProtocolService.GetDeviceSerialNumber();
    }

    public string GetDeviceSoftwareVersion()
    {
        return _autoClamperProtocolService.GetDeviceSoftwareVersion();
    }

    /// <summary>
    /// Stores a single callback that the service awaits after each identification reply, whether or
    /// not the reply split into four fields; a later registration replaces it.
    /// </summary>
    public void RegisterOnInitialDataExchange(Func<Task> onInitialDataExchangeAsync)
    {
        _autoClamperProtocolService.RegisterOnInitialDataExchange(onInitialDataExchangeAsync);
    }
    
    #region RegisterCallbacks

    /// <summary>
    /// Each registration replaces any earlier callback for that event, and only events dispatched
    /// after registration reach the new callback.
    /// </summary>
    public void RegisterCallbackIdentificationMessage(Action<string, string, string, string> callback)
    {
        _autoClamperProtocolEventHandler.RegisterCallbackIdentificationMessage(callback);
    }

    public void RegisterCallbackLogEvent(Action<byte, string> callback)
    {
        _autoClamperProtocolEventHandler.RegisterCallbackLogEvent(callback);
    }

    public void RegisterCallbackReportErrorEvent(Action<short, byte, string> callback)
    {
        _autoClamperProtocolEventHandler.RegisterCallbackReportErrorEvent(callback);
    }

    public void RegisterCallbackPowerStateChangedEvent(Action<bool> callback)
    {
        _autoClamperProtocolEventHandler.RegisterCallbackPowerStateChangedEvent(callback);
    }

    public void RegisterCallbackErrorInfoEvent(Action<int> callback)
    {
        _autoClamperProtocolEventHandler.RegisterCallbackErrorInfoEvent(callback);
    }

    public void RegisterCallbackHomingResultEvent(Action<bool> callback)
    {
        _autoClamperProtocolEventHandler.RegisterCallbackHomingResultEvent(callback);
    }

    public void RegisterCallbackClampingResultEvent(Action<bool> callback)
    {
        _autoClamperProtocolEventHandler.RegisterCallbackClampingResultEvent(callback);
    }

    public void RegisterCallbackUnclampingResultEvent(Action<bool> callback)
    {
        _autoClamperProtocolEventHandler.RegisterCallbackUnclampingResultEvent(callback);
    }

    #endregion

    #region SendBasicCommands

    /// <summary>
    /// Each send task completes once the encoded command has been handed to the communicator;
    /// outcomes such as homing or clamping results come back later through the registered
    /// callbacks, not from these tasks.
    /// </summary>
    public async Task SendPowerOnCommandAsync()
    {
        await _autoClamperProtocolService.SendPowerOnCommandAsync().ConfigureAwait(false);
    }

    public async Task SendPowerOffCommandAsync()
    {
        await _autoClamperProtocolService.SendPowerOffCommandAsync().ConfigureAwait(false);
    }

    public async Task SendGetErrorInfoCommandAsync()
    {
        await _autoClamperProtocolService.SendGetErrorInfoCommandAsync().ConfigureAwait(false);
    }

    public async Task SendClearErrorsCommandAsync()
    {
        await _autoClamperProtocolService.SendClearErrorsCommandAsync().ConfigureAwait(false);
    }

    public async Task SendHomeCommandAsync()
    {
        await _autoClamperProtocolService.SendHomeCommandAsync().ConfigureAwait(false);
    }

    public async Task SendClampCommandAsync()
    {
        await _autoClamperProtocolService.SendClampCommandAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// targetPosition is passed unchanged to the service, which puts it in the command and in the
    /// log line.
    /// </summary>
    public async Task SendUnclampCommandAsync(uint targetPosition)
    {
        await _autoClamperProtocolService.SendUnclampCommandAsync(targetPosition).ConfigureAwait(false);
    }

    public async Task SendAbortMotionCommandAsync()
    {
        await _autoClamperProtocolService.SendAbortMotionCommandAsync().ConfigureAwait(false);
    }

    #endregion

    public bool IsOnline()
    {
        return _communicator.IsOnline();
    }

    /// <summary>
    /// Cancels only the token given to the communicator; the background queue loop keeps running
    /// until CancelMessageProcessing.
    /// </summary>
    public void StopCommunication()
    {
        _autoClamperProtocolService.StopCommunication();
    }

    /// <summary>
    /// Does nothing if already online; otherwise re-arms identification so the next received
    /// message is parsed as the device's identity.
    /// </summary>
    public void StartCommunication()
    {
        _autoClamperProtocolService.StartCommunication();
    }

    public ICommunicationServiceAsync GetCommunicationService()
    {
        return _communicator;
    }

    /// <summary>
    /// Stops the background loop that decodes queued events; after it ends, non-identification
    /// messages are no longer queued.
    /// </summary>
    public void CancelMessageProcessing()
    {
        _autoClamperProtocolService.CancelMessageProcessing();
    }
}
