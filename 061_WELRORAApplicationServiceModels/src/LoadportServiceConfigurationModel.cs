using Newtonsoft.Json.Linq;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    /// <summary>
    /// Configuration model for [LoadportService]
    /// </summary>
    public class LoadportServiceConfigurationModel : ApplicationServiceBaseModel
    {
        /// <summary>
        /// The id is taken from the ServiceIds member name.
        /// </summary>
        private string _serviceId = ServiceIds.LoadPort.ToString();

        /// <summary>
        /// Unique service id
        /// </summary>
        public override string ServiceId
        {
            get => _serviceId;
            set => SetProperty(ref _serviceId, value);
        }

        private bool _isRunning;

        /// <summary>
        /// Is service running
        /// </summary>
        public override bool IsRunning
        {
            get => _isRunning;
            set => SetProperty(ref _isRunning, value);
        }

        private bool _isEnabled;

        /// <summary>
        /// Is service enabled
        /// </summary>
        public override bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        /// <summary>
        /// Defaults to true, so authorization is required unless it is turned off.
        /// </summary>
        private bool _requiresAuthorization = true;

        /// <summary>
        /// Does service require authorization
        /// </summary>
        public override bool RequiresAuthorization
        {
            get => _requiresAuthorization;
            set => SetProperty(ref _requiresAuthorization, value);
        }

        /// <summary>
        /// Settings start from the default LoadportServiceSettings.
        /// </summary>
        private JObject _settings = JObject.FromObject(new LoadportServiceSettings());
        /// <summary>
        /// Configuration settings as a json text
        /// </summary>
        public override JObject Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }
    }
}
