using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WELRORA.NuGet.InfrastructureModels
{
    /// <summary>
    /// Configuration entry of one application service, as kept in the application's service
    /// configuration file. Each service's model overrides the members it sets defaults for.
    /// </summary>
    public class ApplicationServiceBaseModel : BindableBase
    {
        private string _serviceId;
        private bool _isRunning;
        private bool _isEnabled;
        private bool _requiresAuthorization;
        private bool _isInternalService;
        private bool _isVisible;
        private JObject _settings;

        /// <summary>
        /// Unique service id: the name of a <see cref="ServiceIds"/> member.
        /// </summary>
        public virtual string ServiceId
        {
            get => _serviceId;
            set => SetProperty(ref _serviceId, value);
        }

        public virtual bool IsRunning
        {
            get => _isRunning;
            set => SetProperty(ref _isRunning, value);
        }

        public virtual bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        /// <summary>
        /// False unless a service's model turns it on.
        /// </summary>
        public virtual bool RequiresAuthorization
        {
            get => _requiresAuthorization;
            set => SetProperty(ref _requiresAuthorization, value);
        }

        public virtual bool IsInternalService
        {
            get => _isInternalService;
            set => SetProperty(ref _isInternalService, value);
        }

        public virtual bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        /// <summary>
        /// The service's own settings as JSON.
        /// </summary>
        public virtual JObject Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }

        /// <summary>
        /// The running service, once it is resolved; not saved with the configuration.
        /// </summary>
        [JsonIgnore]
        public IApplicationServiceUi ServiceUiRef { get; set; }
    }
}
