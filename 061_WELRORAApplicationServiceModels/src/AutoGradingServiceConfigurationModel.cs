/*
 * Configuration model for the auto grading service, with bindable overrides of the base service
 * properties. Unlike models that seed Settings from a settings class, this one starts with no
 * settings object. Authorization is on by default.
 */
using Newtonsoft.Json.Linq;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    /// <summary>
    /// Configuration model for [AutoGradingService]
    /// </summary>
    public class AutoGradingServiceConfigurationModel : ApplicationServiceBaseModel
    {
        private string _serviceId = ServiceIds.AutoGrading.ToString();
        private bool _isRunning;
        private bool _isEnabled;
        /// <summary>
        /// Defaults to true, so a new instance of this model requires authorization unless it is
        /// turned off.
        /// </summary>
        private bool _requiresAuthorization = true;
        /// <summary>
        /// With no initializer this stays null until something assigns it. Code that reads Settings
        /// from a fresh instance gets null, not an empty JObject.
        /// </summary>
        private JObject _settings;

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
        /// Every setter here, including this one, goes through SetProperty from BindableBase.
        /// </summary>
        public override JObject Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }
    }
}
