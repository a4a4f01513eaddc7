/*
 * Runs the auto clamper link: it sends commands through a codec and turns incoming bytes into
 * identification data or typed events passed to the event handler. Initialize registers two
 * communicator callbacks and starts a background loop. The first message after each start or
 * initial data exchange is parsed as a comma-separated identification reply; every later message
 * is queued and decoded by that loop on its own thread. Two token sources are kept apart: one is
 * handed to the communicator and cancelled by StopCommunication, the other stops only the queue
 * loop through CancelMessageProcessing. Initialize must run before any send or start call.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.AutoClamperProtocol.Protocol;
using WELRORA.AutoClamperProtocol.Protocol.Commands;
using WELRORA.AutoClamperProtocol.Protocol.Events;
using WELRORA.Communication.Protocol;
using WELRORA.NuGet.Communication;
using WELRORA.NuGet.Communication.Models;
using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.AutoClamperProtocol.Services;

internal class AutoClamperProtocolService : IAutoClamperProtocolService
{
    private string _deviceCompany = string.Empty;
    private string _deviceModel = string.Empty;
    private string _deviceSerialNumber = string.Empty;
    private string _deviceSoftwareVersion = string.Empty;

    /// <summary>
    /// True until one message has gone through HandleIdentificationMessage; set back to true on
    /// each initial data exchange and on StartCommunication, and OnReceivedMessage uses it to
    /// choose between the identification path and the queue.
    /// </summary>
    private bool _expectIdentificationMessage = true;
    /// <summary>
    /// Used both to build the identification query and to read the reply as text.
    /// </summary>
    private readonly Encoding _encoding = Encoding.ASCII;

    private IMainLoggerInterceptor _logger = null!;

    private IMainExceptionHandlerInterceptor _exceptionHandler = null!;

    private IAutoClamperProtocolEventHandler _autoClamperProtocolEventHandler = null!;

    private ICommunicationServiceAsync _communicator = null!;

    private IProtocolCodec _codec = null!;

    /// <summary>
    /// Token for the communicator's own work; replaced on each start, cancelled and nulled on stop.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;

    /// <summary>
    /// Token for the queue loop only; nulled by CancelMessageProcessing.
    /// </summary>
    private CancellationTokenSource? _messageHandlingCancellationTokenSource;

    private Func<Task>? _onInitialDataExchangeAsync;

    /// <summary>
    /// Filled by OnReceivedMessage on the receive path and drained by HandleQueuedMessages on the
    /// background task, hence the concurrent queue.
    /// </summary>
    private ConcurrentQueue<byte[]> _receivedMessages = null!;

    private Task? _messageHandlingTask;

    /// <summary>
    /// A second call replaces the queue with an empty one, while the ??= lines keep any existing
    /// loop task and token source rather than starting a second loop.
    /// </summary>
    public void Initialize(ICommunicationServiceAsync communicator,
        IAutoClamperProtocolEventHandler autoClamperProtocolEventHandler, IProtocolCodec codec,
        IMainLoggerInterceptor logger, IMainExceptionHandlerInterceptor exceptionHandler)
    {
        _receivedMessages = new ConcurrentQueue<byte[]>();

        _communicator = communicator;
        _communicator.RegisterInitialDataExchangeAsync(OnInitialDataExchange);
        _communicator.RegisterReceiverAsync(OnReceivedMessage);

        _logger = logger;
        _exceptionHandler = exceptionHandler;

        _autoClamperProtocolEventHandler = autoClamperProtocolEventHandler;

        _codec = codec;

        _cancellationTokenSource = new CancellationTokenSource();

        _messageHandlingCancellationTokenSource ??= new CancellationTokenSource();

        _messageHandlingTask ??= Task.Run(() => HandleQueuedMessages(_messageHandlingCancellationTokenSource.Token));
    }

    public void RegisterOnInitialDataExchange(Func<Task> onInitialDataExchangeAsync)
    {
        _onInitialDataExchangeAsync = onInitialDataExchangeAsync;
    }

    public string GetDeviceSoftwareVersion()
    {
        return _deviceSoftwareVersion;
    }

    public string GetDeviceCompany()
    {
        return _deviceCompany;
    }
    
    public string GetDeviceModel()
    {
        return _deviceModel;
    }

    public string GetDeviceSerialNumber()
    {
        return _deviceSerialNumber;
    }

    private async Task<InitialDataExchangeResponse> OnInitialDataExchange(InitialDataExchangeRequest request)
    {
        _expectIdentificationMessage = true;

        // The query is sent as raw ASCII bytes, not through the codec used for commands; the reply
        // is handled in OnReceivedMessage while the flag set above is true.
        var data = _encoding.GetBytes("*IDN?");
        await _communicator.SendAsync(data).ConfigureAwait(false);

        return new InitialDataExchangeResponse();
    }

    private async Task<ReceiverResponse> OnReceivedMessage(ReceiverRequest request)
    {
        var message = request.ReceivedMessage;
        if (message == null)
            return new ReceiverResponse();

        // The identification path runs inline on the receive callback. The registered
        // initial-data-exchange callback is awaited after it even when the reply did not split
        // into four fields, because HandleIdentificationMessage catches its own errors.
        if (_expectIdentificationMessage)
        {
            HandleIdentificationMessage(message);

            if (_onInitialDataExchangeAsync is not null)
                await _onInitialDataExchangeAsync.Invoke().ConfigureAwait(false);
        }
        else
        {
            // Messages are queued only while the loop task is pending or running; if no task
            // exists or it has ended, as after CancelMessageProcessing, the message is dropped.
            var status = _messageHandlingTask?.Status;
            if (status is TaskStatus.WaitingForActivation or TaskStatus.WaitingToRun or TaskStatus.Running)
            {
                _receivedMessages.Enqueue(request.ReceivedMessage);
            }
        }

        return new ReceiverResponse();
    }

    /// <summary>
    /// When the queue is empty the loop retries at once without waiting, and cancellation is
    /// checked once per pass. Any exception from decoding or from a callback is logged, and the
    /// loop goes on with the next message.
    /// </summary>
    private void HandleQueuedMessages(CancellationToken token)
    {
        while (true)
        {
            if (token.IsCancellationRequested)
            {
                _logger.Logger.Error($"{nameof(AutoClamperProtocolService)}.{nameof(HandleQueuedMessages)}: " +
                                    $"Message handling cancelled!");
                return;
            }

            try
            {
                if (!_receivedMessages.TryDequeue(out var payload))
                    continue;

                HandleProtocolEvents(payload);
            }
            catch (Exception ex)
            {
                _logger.Logger.Error(ex.Message);
            }
        }
    }
    
    private void HandleProtocolEvents(byte[] payload)
    {
        // Codec ids with no matching case reach the default branch, whose exception is caught and
        // logged by HandleQueuedMessages.
        var evtId = (AutoClamperProtocolEvents)_codec.GetEventId(payload);
        switch (evtId)
        {
            case AutoClamperProtocolEvents.Log:
            {
                var evt = _codec.DecodeEvent<LogEvent>(payload);
                _autoClamperProtocolEventHandler.HandleLogEvent(evt);
                break;
            }
            case AutoClamperProtocolEvents.ReportError:
            {
                var evt = _codec.DecodeEvent<ReportErrorEvent>(payload);
                _autoClamperProtocolEventHandler.HandleReportErrorEvent(evt);
                break;
            }
            case AutoClamperProtocolEvents.PowerStateChanged:
            {
                var evt = _codec.DecodeEvent<PowerStateChangedEvent>(payload);
                _autoClamperProtocolEventHandler.HandlePowerStateChangedEvent(evt);
                break;
            }
            case AutoClamperProtocolEvents.ErrorInfo:
            {
                var evt = _codec.DecodeEvent<ErrorInfoEvent>(payload);
                _autoClamperProtocolEventHandler.HandleErrorInfoEvent(evt);
                break;
            }
            case AutoClamperProtocolEvents.HomingResult:
            {
                var evt = _codec.DecodeEvent<HomingResultEvent>(payload);
                _autoClamperProtocolEventHandler.HandleHomingResultEvent(evt);
                break;
            }
            case AutoClamperProtocolEvents.ClampingResult:
            {
                var evt = _codec.DecodeEvent<ClampingResultEvent>(payload);
                _autoClamperProtocolEventHandler.HandleClampingResultEvent(evt);
                break;
            }
            case AutoClamperProtocolEvents.UnclampingResult:
            {
                var evt = _codec.DecodeEvent<UnclampingResultEvent>(payload);
                _autoClamperProtocolEventHandler.HandleUnclampingResultEvent(evt);
                break;
            }
            default:
                throw new Exception($"{nameof(AutoClamperProtocolService)}.{nameof(OnReceivedMessage)}: " +
                                    $"Unsupported event received '{evtId}'.");
        }
    }

    private void HandleIdentificationMessage(byte[] payload)
    {
        try
        {
            // A reply such as "Maker,Model,SN1,2.3" splits into four parts that fill the fields in
            // that order; any other count, for example a value containing an extra comma, leaves
            // the previous values unchanged and raises no callback.
            var identification = _encoding.GetString(payload).Split(new[] { ',' });
            if (identification.Length != 4)
                return;

            _deviceCompany = identification[0];
            _deviceModel = identification[1];
            _deviceSerialNumber = identification[2];
            _deviceSoftwareVersion = identification[3];

            _logger.Logger.Information("AutoClamperProtocolService connected to device (" +
                                 $"{_deviceCompany}|{_deviceModel}|{_deviceSerialNumber}|{_deviceSoftwareVersion})");

            _autoClamperProtocolEventHandler.HandleIdentificationMessage(_deviceCompany, _deviceModel, _deviceSerialNumber,
                _deviceSoftwareVersion);
        }
        catch (Exception ex)
        {
            _logger.Logger.Error($"{nameof(AutoClamperProtocolService)}.{nameof(OnReceivedMessage)} : {ex.Message}");
        }
        finally
        {
            // Cleared in every case, even on a bad reply, so the next message is queued as an
            // event instead of being parsed again as identification.
            _expectIdentificationMessage = false;
        }
    }

    public async Task SendPowerOnCommandAsync()
    {
        var cmd = new PowerOnCommand();
        await SendCommandAsync(cmd).ConfigureAwait(false);
    }

    public async Task SendPowerOffCommandAsync()
    {
        var cmd = new PowerOffCommand();
        await SendCommandAsync(cmd).ConfigureAwait(false);
    }

    public async Task SendGetErrorInfoCommandAsync()
    {
        var cmd = new GetErrorInfoCommand();
        await SendCommandAsync(cmd).ConfigureAwait(false);
    }

    public async Task SendClearErrorsCommandAsync()
    {
        var cmd = new ClearErrorsCommand();
        await SendCommandAsync(cmd).ConfigureAwait(false);
    }

    public async Task SendHomeCommandAsync()
    {
        var cmd = new HomeCommand();
        await SendCommandAsync(cmd).ConfigureAwait(false);
    }

    public async Task SendClampCommandAsync()
    {
        var cmd = new ClampCommand();
        await SendCommandAsync(cmd).ConfigureAwait(false);
    }

    public async Task SendUnclampCommandAsync(uint targetPosition)
    {
        var cmd = new UnclampCommand() { TargetPosition = targetPosition };
        await SendCommandAsync(cmd, targetPosition).ConfigureAwait(false);
    }

    public async Task SendAbortMotionCommandAsync()
    {
        var cmd = new AbortMotionCommand();
        await SendCommandAsync(cmd).ConfigureAwait(false);
    }

    /// <summary>
    /// Parameters are only used for the log line, joined with commas: SendUnclampCommandAsync(1500)
    /// logs "(1500)" and a command with no parameters logs "()". The bytes sent come solely from
    /// encoding the command object.
    /// </summary>
    private async Task SendCommandAsync(ProtocolCommand command, params object[] parameters)
    {
        var paramString = new StringBuilder();
        for (var i = 0; i < parameters.Length; i++)
        {
            paramString.Append(parameters[i]);
            if (i < parameters.Length - 1)
                paramString.Append(',');
        }

        _logger?.Logger?.Information($"Sending command " +
                                    $"{(AutoClamperProtocolCommands)command.CommandId}({paramString})");
        var data = _codec.EncodeCommand(command);
        await _communicator.SendAsync(data).ConfigureAwait(false);
    }

    /// <summary>
    /// Leaves the queue loop and its token untouched.
    /// </summary>
    public void StopCommunication()
    {
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = null;
    }

    /// <summary>
    /// Returns early when already online, so no new token source is made and the identification
    /// flag is not reset.
    /// </summary>
    public void StartCommunication()
    {
        if (_communicator.IsOnline())
            return;

        _expectIdentificationMessage = true;
        _cancellationTokenSource = new CancellationTokenSource();
        _communicator.Initialize(true, _cancellationTokenSource.Token, _logger, _exceptionHandler);

        // Each ??= creates an object only when its field is null, so a loop task that already
        // exists is never replaced here.
        _messageHandlingCancellationTokenSource ??= new CancellationTokenSource();

        _messageHandlingTask ??= Task.Run(() => HandleQueuedMessages(_messageHandlingCancellationTokenSource.Token));
    }

    public void CancelMessageProcessing()
    {
        _messageHandlingCancellationTokenSource?.Cancel();
        _messageHandlingCancellationTokenSource?.Dispose();
        _messageHandlingCancellationTokenSource = null;
    }
}
