/*
 * Configuration model for the lead frame loader barcode scanner. Its Settings JSON is seeded from
 * BarcodeScannerLeadFrameLoaderServiceSettings, so a new instance already carries the scanner
 * type, ports, address and module name that constructor assigns.
 */
using Newtonsoft.Json.Linq;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    public class BarcodeScannerLeadFrameLoaderServiceConfigurationModel : ApplicationServiceBaseModel
    {
        private string _serviceId = ServiceIds.BarcodeScannerLeadFrameLoader.ToString();
        private bool _isRunning;
        private bool _isEnabled;
        /// <summary>
        /// JObject.FromObject serializes the public properties of a new settings instance.
        /// UseDataPort appears as false, because that constructor leaves it unset.
        /// </summary>
        private JObject _settings = JObject.FromObject(new BarcodeScannerLeadFrameLoaderServiceSettings());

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
        /// Configuration settings as a json text
        /// </summary>
        public override JObject Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }
    }
}
