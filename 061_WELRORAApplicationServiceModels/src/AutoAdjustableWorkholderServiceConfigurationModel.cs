using Newtonsoft.Json.Linq;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    /// <summary>
    /// Configuration model for [AutoAdjustableWorkholderService]
    /// </summary>
    public class AutoAdjustableWorkholderServiceConfigurationModel : ApplicationServiceBaseModel
    {
        /// <summary>
        /// The id is the name of the ServiceIds member, so renaming that member changes the id
        /// under which this service is stored and looked up.
        /// </summary>
        private string _serviceId = ServiceIds.AutoAdjustableWorkholder.ToString();
        private bool _isRunning;
        private bool _isEnabled;
        private bool _requiresAuthorization;
        private bool _isInternalService;
        private bool _isVisible;
        /// <summary>
        /// Settings start as the JSON form of a default AutoAdjustableWorkholderSettings, so a new
        /// configuration already carries every default value below.
        /// </summary>
        private JObject _settings = JObject.FromObject(new AutoAdjustableWorkholderSettings());

        /// <summary>
        /// Unique service id
        /// </summary>
        public override string ServiceId
        {
            get => _serviceId;
            set => SetProperty(ref _serviceId, value);
        }

        /// <summary>
        /// Is service running
        /// </summary>
        public override bool IsRunning
        {
            get => _isRunning;
            set => SetProperty(ref _isRunning, value);
        }

        /// <summary>
        /// Is service enabled
        /// </summary>
        public override bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        /// <summary>
        /// Does service require authorization
        /// </summary>
        public override bool RequiresAuthorization
        {
            get => _requiresAuthorization;
            set => SetProperty(ref _requiresAuthorization, value);
        }

        /// <summary>
        /// Is internal service only and should not be included in external service list
        /// </summary>
        public override bool IsInternalService
        {
            get => _isInternalService;
            set => SetProperty(ref _isInternalService, value);
        }

        /// <summary>
        /// Is service available on UI 
        /// </summary>
        public override bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        /// <summary>
        /// Replacing the whole JObject raises a change notification; editing a value inside the
        /// existing JObject does not go through this setter.
        /// </summary>
        public override JObject Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }
    }
}
