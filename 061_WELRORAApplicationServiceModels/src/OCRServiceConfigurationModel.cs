using Newtonsoft.Json.Linq;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    public class OCRServiceConfigurationModel : ApplicationServiceBaseModel
    {
        /// <summary>
        /// The id is the ServiceIds member name as text, so renaming that member changes the stored
        /// id.
        /// </summary>
        private string _serviceId = ServiceIds.OCR.ToString();
        private bool _isRunning;
        private bool _isEnabled;
        /// <summary>
        /// Defaults to true, as for the bar/data code service, so authorization is required unless it
        /// is turned off.
        /// </summary>
        private bool _requiresAuthorization = true;
        private bool _isInternalService;
        private bool _isVisible;
        /// <summary>
        /// No default settings object is given, so Settings stays null until it is assigned.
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
        /// Setting a new JObject raises a change notification; edits made inside the current
        /// JObject do not.
        /// </summary>
        public override JObject Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }
    }
}
