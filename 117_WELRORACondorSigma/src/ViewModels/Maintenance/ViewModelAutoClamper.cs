/*
 * Maintenance view model for the auto clamper: it exposes device, power, connection and error
 * state as bindable properties, forwards UI commands to the clamper service, and turns device
 * callbacks into property updates, error-list entries and log lines. Initialize must run before
 * anything else, because every command and callback reads the services it stores. Identification
 * and power callbacks hand their property writes to
 * TaskServices.PerformQueueInvokeDispatcherAction, while connection and online callbacks write
 * their properties directly. An error report goes through a resource lookup in the invariant and
 * the current UI culture, then comma-separated parameter substitution, then ErrorTypesMap, which
 * gives the severity. The result is added to ErrorList and written to the logger.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using WELRORA.AutoClamper.Models;
using WELRORA.AutoClamper.ServiceUI;
using WELRORA.CondorSigma.Helper;
using WELRORA.NuGet.Communication;
using WELRORA.NuGet.Communication.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;
using RelayCommand = WELRORA.NuGet.MVVM.Commands.RelayCommand;

namespace WELRORA.CondorSigma.ViewModels.Maintenance
{
    public partial class ViewModelAutoClamper : ViewModelModuleBase
    {
        /// <summary>
        /// The template is given by its key name as a string, not as a template object.
        /// </summary>
        public override String ModuleName { get; set; } = "Auto Clamper";
        public override Object ModuleTemplate { get; } = "ViewAutoClamperTemplate";

        /// <summary>
        /// All commands stay null until Initialize calls InitializeCommands.
        /// </summary>
        public ICommand PowerOnCommand { get; set; }
        public ICommand PowerOffCommand { get; set; }
        public ICommand GetErrorInfoCommand { get; set; }
        public ICommand ClearErrorsCommand { get; set; }
        public ICommand HomeCommand { get; set; }
        public ICommand ClampCommand { get; set; }
        public ICommand UnclampCommand { get; set; }
        public ICommand AbortMotionCommand { get; set; }
        public ICommand DisconnectCommand { get; set; }
        public ICommand ReconnectCommand { get; set; }

        /// <summary>
        /// Initialize sets this to "Connected" or "Offline". After that, OnConnectionStateChanged
        /// sets it to the text of the communicator's connection state value.
        /// </summary>
        public String ConnectionState
        {
            get => GetProperty<String>(nameof(ConnectionState));
            set => SetProperty(value, nameof(ConnectionState));
        }

        public Boolean IsOnline
        {
            get => GetProperty<Boolean>(nameof(IsOnline));
            set => SetProperty(value, nameof(IsOnline));
        }

        /// <summary>
        /// The four device identification properties are filled by Initialize only when the device
        /// is online at that moment. Otherwise they keep their default until
        /// OnIdentificationMessage arrives.
        /// </summary>
        public String DeviceCompany
        {
            get => GetProperty<String>(nameof(DeviceCompany));
            set => SetProperty(value, nameof(DeviceCompany));
        }

        public String DeviceModel
        {
            get => GetProperty<String>(nameof(DeviceModel));
            set => SetProperty(value, nameof(DeviceModel));
        }

        public String DeviceSerialNumber
        {
            get => GetProperty<String>(nameof(DeviceSerialNumber));
            set => SetProperty(value, nameof(DeviceSerialNumber));
        }

        public String DeviceSoftwareVersion
        {
            get => GetProperty<String>(nameof(DeviceSoftwareVersion));
            set => SetProperty(value, nameof(DeviceSoftwareVersion));
        }

        public Boolean IsPowered
        {
            get => GetProperty<Boolean>(nameof(IsPowered));
            set => SetProperty(value, nameof(IsPowered));
        }

        /// <summary>
        /// Wraps the device's 32-bit error status word. Initialize replaces it, and
        /// OnErrorInfoEvent updates it.
        /// </summary>
        public ViewModelAutoClamperErrorState ErrorState
        {
            get => GetProperty<ViewModelAutoClamperErrorState>(nameof(ErrorState));
            set => SetProperty(value, nameof(ErrorState));
        }

        public ViewModelErrorList ErrorList
        {
            get => GetProperty<ViewModelErrorList>(nameof(ErrorList));
            set => SetProperty(value, nameof(ErrorList));
        }

        /// <summary>
        /// Set only by Initialize. Every command and callback uses these without a null check.
        /// </summary>
        private IAutoClamperServiceUi _autoClamper;
        private IMainLoggerInterceptor _logger;
        private ICommunicationServiceAsync _communicator;
        private ResourceManager _errorMessageManager;

        public void Initialize(IAutoClamperServiceUi autoClamper, ICommunicationServiceAsync communicator, IMainLoggerInterceptor logger, IUserRightsEvaluator userRightsEvaluator)
        {
            _autoClamper = autoClamper;
            _logger = logger;
            _communicator = communicator;
            UserRightsEvaluator = userRightsEvaluator;

            // ErrorState and ErrorList are created before any callback is registered, so an event
            // raised straight after registration finds them non-null.
            ErrorState = new ViewModelAutoClamperErrorState();
            ErrorList = new ViewModelErrorList(userRightsEvaluator);

            _autoClamper.RegisterCallbackIdentificationMessage(OnIdentificationMessage);
            _autoClamper.RegisterCallbackPowerStateChangedEvent(OnPowerStateChanged);

            _autoClamper.RegisterCallbackErrorInfoEvent(OnErrorInfoEvent);
            _autoClamper.RegisterCallbackLogEvent(OnLogEvent);
            _autoClamper.RegisterCallbackReportErrorEvent(OnReportErrorEvent);

            communicator.RegisterConnectionStateAsync(OnConnectionStateChanged);
            communicator.RegisterOnlineStateAsync(OnOnlineStateChanged);

            // The message table is looked up by enum member name of AutoClamperErrors, in the
            // assembly that defines that enum.
            _errorMessageManager = new ResourceManager("WELRORA.AutoClamper.Models.AutoClamperErrorMessages", typeof(AutoClamperErrors).Assembly);

            InitializeCommands();

            // These are initial values read directly from the communicator. Later changes arrive
            // only through the two callbacks registered above.
            ConnectionState = communicator.IsOnline() ? "Connected" : "Offline";
            IsOnline = communicator.IsOnline();

            if (IsOnline == true)
            {
                // These four calls are synchronous reads through the clamper service, made on the
                // thread that calls Initialize.
                DeviceCompany = _autoClamper.GetDeviceCompany();
                DeviceModel = _autoClamper.GetDeviceModel();
                DeviceSerialNumber = _autoClamper.GetDeviceSerialNumber();
                DeviceSoftwareVersion = _autoClamper.GetDeviceSoftwareVersion();
            }
        }

        private void InitializeCommands()
        {
            // Each command wraps a parameterless method and passes no can-execute condition, so
            // the buttons are always enabled by the command itself.
            PowerOnCommand = new RelayCommand(PowerOn);
            PowerOffCommand = new RelayCommand(PowerOff);
            GetErrorInfoCommand = new RelayCommand(GetErrorInfo);
            ClearErrorsCommand = new RelayCommand(ClearErrors);
            HomeCommand = new RelayCommand(Home);
            ClampCommand = new RelayCommand(Clamp);
            UnclampCommand = new RelayCommand(Unclamp);
            AbortMotionCommand = new RelayCommand(AbortMotion);
            DisconnectCommand = new RelayCommand(Disconnect);
            ReconnectCommand = new RelayCommand(ForceReconnect);
        }

        private void PowerOn()
        {
            // PowerOn, PowerOff, GetErrorInfo and ClearErrors send one command each and return
            // without reading a result.
            _autoClamper.SendPowerOnCommand();
        }

        private void PowerOff()
        {
            _autoClamper.SendPowerOffCommand();
        }

        private void GetErrorInfo()
        {
            _autoClamper.SendGetErrorInfoCommand();
        }

        private void ClearErrors()
        {
            _autoClamper.SendClearErrorsCommand();
        }

        private void Home()
        {
            // Motion runs on a named background task with CancellationToken.None, so it cannot be
            // stopped through a token. AbortMotionCommand sends a separate abort command instead.
            TaskServices.RunTask("ViewModelAutoClamper.Home", () => _autoClamper.Home(CancellationToken.None));
        }

        private void Clamp()
        {
            TaskServices.RunTask("ViewModelAutoClamper.Clamp",
                () =>
                {
                    _autoClamper.Clamp(CancellationToken.None);
                });
        }

        private void Unclamp()
        {
            TaskServices.RunTask("ViewModelAutoClamper.Clamp",
                () =>
                {
                    _autoClamper.Unclamp(CancellationToken.None);
                });
        }

        private void AbortMotion()
        {
            _autoClamper.SendAbortMotionCommand();
        }

        /// <summary>
        /// The async void form lets the command return at once. An exception from the awaited call
        /// is raised on the captured context instead of being returned to the command.
        /// </summary>
        private async void Disconnect()
        {
            await _communicator.DisconnectAsync();
        }

        private async void ForceReconnect()
        {
            await _communicator.ForceReconnectAsync();
        }

        /// <summary>
        /// Converts the enum to text for display. It returns an already completed empty response,
        /// so the communicator's awaited callback finishes immediately.
        /// </summary>
        private Task<ConnectionStateResponse> OnConnectionStateChanged(ConnectionStateRequest request)
        {
            ConnectionState = request.ConnectionState.ToString();
            return Task.FromResult(new ConnectionStateResponse());
        }

        private Task<OnlineStateResponse> OnOnlineStateChanged(OnlineStateRequest request)
        {
            IsOnline = request.OnlineState;
            return Task.FromResult(new OnlineStateResponse());
        }

        private void OnIdentificationMessage(String deviceCompany, String deviceModel, String deviceSerialNumber, String deviceSoftwareVersion)
        {
            // All four values are set inside one queued action, so they change as a group. The
            // callback itself returns without waiting for that action.
            TaskServices.PerformQueueInvokeDispatcherAction(
                () =>
                {
                    DeviceCompany = deviceCompany;
                    DeviceModel = deviceModel;
                    DeviceSerialNumber = deviceSerialNumber;
                    DeviceSoftwareVersion = deviceSoftwareVersion;
                }, "OnIdentificationMessage", true);
        }

        private void OnPowerStateChanged(Boolean isPowered)
        {
            TaskServices.PerformQueueInvokeDispatcherAction(
                () =>
                {
                    IsPowered = isPowered;
                }, "OnPowerStateChanged", true);
        }

        private void OnLogEvent(Byte logLevel, String message)
        {
            // The byte is cast to PlcLogLevels. Critical and Error both go to the Error level. A
            // value that matches no case, for example one outside the enum, is dropped without
            // logging.
            switch ((PlcLogLevels)logLevel)
            {
                case PlcLogLevels.Critical:
                    _logger.Logger.Error(message);
                    break;
                case PlcLogLevels.Error:
                    _logger.Logger.Error(message);
                    break;
                case PlcLogLevels.Warning:
                    _logger.Logger.Warning(message);
                    break;
                case PlcLogLevels.Information:
                    _logger.Logger.Information(message);
                    break;
                case PlcLogLevels.Debug:
                    _logger.Logger.Debug(message);
                    break;
            }
        }

        private void OnErrorInfoEvent(Int32 errorStatus)
        {
            // Passes the raw status word on unchanged; ViewModel32Bit decides how it is split into
            // bits.
            ErrorState.SetState(errorStatus);
        }

        /// <summary>
        /// An unknown id or report type is only logged; processing continues with the cast value.
        /// For an undefined id, the enum's ToString yields the number (for example "999"), and that
        /// number then becomes the resource key.
        /// </summary>
        private void OnReportErrorEvent(Int16 errorId, Byte errorReportType, String parameters)
        {
            if(Enum.IsDefined(typeof(AutoClamperErrors), errorId) == false)
            {
                _logger.Logger.Error($"Received unknown error id from the auto clamper: {errorId}.");
            }

            if(Enum.IsDefined(typeof(PlcErrorReportType), errorReportType) == false)
            {
                _logger.Logger.Error($"Received unknown error report type from the auto clamper: {errorReportType}.");
            }

            AutoClamperErrors autoClamperErrorId = (AutoClamperErrors)errorId;
            PlcErrorReportType plcErrorReportType = (PlcErrorReportType)errorReportType;

            // The invariant-culture text is used for the log. The current UI culture text is shown
            // in the error list.
            String englishMessage = _errorMessageManager.GetString(autoClamperErrorId.ToString(), CultureInfo.InvariantCulture);
            String currentLocalizationMessage = _errorMessageManager.GetString(autoClamperErrorId.ToString(), CultureInfo.CurrentUICulture);

            // GetString returns null for a missing key. The null is turned into an empty string so
            // later formatting and the fallback below always get a string.
            if(String.IsNullOrEmpty(englishMessage))
            {
                englishMessage = "";
            }

            // A missing translation falls back to the invariant text, which may itself be empty.
            if(String.IsNullOrEmpty(currentLocalizationMessage))
            {
                currentLocalizationMessage = englishMessage;
            }

            // Placeholders are replaced only when parameters arrive. Without them, text such as
            // "{0}" stays in the message as written.
            if(String.IsNullOrEmpty(parameters) == false)
            {
                englishMessage = FormatMessage(englishMessage, parameters);
                currentLocalizationMessage = FormatMessage(currentLocalizationMessage, parameters);
            }

            // The severity for the list comes from the service's map, indexed by the cast error
            // id.
            PlcErrorTypes errorType = _autoClamper.ErrorTypesMap[autoClamperErrorId];
            ErrorList.UpdateErrorList(errorType, errorId, plcErrorReportType, currentLocalizationMessage);
            // Every report type except Deactivated is logged as an active error.
            LogError(autoClamperErrorId, englishMessage, plcErrorReportType != PlcErrorReportType.Deactivated);
        }

        /// <summary>
        /// For an active error the log line is "Auto clamper error (Name, #number): " plus the
        /// invariant message, written at the level of its severity. For example, an id named X with
        /// value 12 gives "(X, #12)". An inactive error writes a "deactivated." line at Information
        /// level and returns early.
        /// </summary>
        private void LogError(AutoClamperErrors errorId, String englishMessage, Boolean isActive)
        {
            String statusString;
            PlcErrorTypes errorType = _autoClamper.ErrorTypesMap[errorId];

            if(isActive == true)
            {
                statusString = $"Auto clamper error ({errorId}, #{(Int32)errorId}): ";
                statusString += englishMessage;
            }
            else
            {
                statusString = $"Auto clamper error ({errorId}, #{(Int32)errorId}) deactivated.";
            }

            if(isActive == false)
            {
                _logger.Logger.Information(statusString);
                return;
            }

            // An active error whose severity is not Critical, Error or Warning matches no case and
            // is not logged.
            switch (errorType)
            {
                case PlcErrorTypes.Critical:
                    _logger.Logger.Error(statusString);
                    break;
                case PlcErrorTypes.Error:
                    _logger.Logger.Error(statusString);
                    break;
                case PlcErrorTypes.Warning:
                    _logger.Logger.Warning(statusString);
                    break;
            }
        }

        /// <summary>
        /// Replaces "{i}" with the i-th comma-separated piece as literal text, not through
        /// String.Format, so other braces in the message are left untouched. For example, "Axis {0}
        /// at {1}" with "2,15.5" gives "Axis 2 at 15.5".
        /// </summary>
        private String FormatMessage(String message, String messageParameters)
        {
            // A comma inside a parameter value splits it into two parameters. Spaces after commas
            // stay part of the value.
            String[] parameters = messageParameters.Split(',');

            for(Int32 i = 0; i < parameters.Length; i++)
            {
                // Placeholders numbered beyond the parameter count stay in the text. Extra
                // parameters are ignored.
                message = message.Replace($"{{{i}}}", parameters[i]);
            }

            return message;
        }
    }

    /// <summary>
    /// Holds a named-bit view of the auto clamper's error status word, built once in the
    /// constructor and updated in place by SetState.
    /// </summary>
    public class ViewModelAutoClamperErrorState : BindableBase
    {
        public ViewModel32Bit ErrorStatus
        {
            get => GetProperty<ViewModel32Bit>(nameof(ErrorStatus));
            set => SetProperty(value, nameof(ErrorStatus));
        }

        /// <summary>
        /// Ten names in a fixed order. How each name maps to a bit is decided by ViewModel32Bit.
        /// </summary>
        private readonly System.Collections.Generic.List<String> _errorStatusBitNames = new System.Collections.Generic.List<String>()
        {
            "ExceededClampDistance",
            "HardwareError",
            "ExceededCurrentLimit",
            "ExceededSpeedLimit",
            "LMCAxisError",
            "UnexpectedLMCOpMode",
            "ContouringError",
            "UnderVoltage",
            "OverVoltage",
            "I2T",
        };

        public ViewModelAutoClamperErrorState()
        {
            ErrorStatus = new ViewModel32Bit("Error status", _errorStatusBitNames);
        }

        public void SetState(int errorStatus)
        {
            // Updates the existing ViewModel32Bit instead of replacing it, so bindings to
            // ErrorStatus keep the same object.
            ErrorStatus.SetState(errorStatus);
        }
    }
}
