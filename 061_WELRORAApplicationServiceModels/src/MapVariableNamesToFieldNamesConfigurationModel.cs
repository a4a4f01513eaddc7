/*
 * Configuration model for the variable-name-to-field-names mapping service. It serializes an empty
 * MapVariableNamesToFieldNamesSettings into its Settings JSON and, unlike the other models, starts
 * marked as running.
 */
using Newtonsoft.Json.Linq;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    public class MapVariableNamesToFieldNamesConfigurationModel : ApplicationServiceBaseModel
    {
        private string _serviceId = ServiceIds.MapVariableNamesToFieldNames.ToString();
        /// <summary>
        /// Defaults to true, so a new instance reports IsRunning as true while IsEnabled is still
        /// false.
        /// </summary>
        private bool _isRunning = true;
        private bool _isEnabled;
        /// <summary>
        /// The JSON starts with one property, the settings list, holding an empty array, because
        /// the settings constructor creates an empty collection.
        /// </summary>
        private JObject _settings = JObject.FromObject(new MapVariableNamesToFieldNamesSettings());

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
