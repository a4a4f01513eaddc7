/*
 * Configuration model for the loadport barcode scanner, plus the scanner settings types shared by
 * both barcode scanner models. The base settings class holds plain auto properties. Each subclass
 * constructor fills in its own scanner type, address and module name. The configuration models
 * serialize a new subclass instance into their Settings JSON, so those constructor values become
 * the defaults.
 */
using Newtonsoft.Json.Linq;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    public class BarcodeScannerLoadportServiceConfigurationModel : ApplicationServiceBaseModel
    {
        private string _serviceId = ServiceIds.BarcodeScannerLoadport.ToString();
        private bool _isRunning;
        private bool _isEnabled;
        /// <summary>
        /// A new loadport scanner settings object is converted to JSON here. Its constructor values
        /// become the starting content of Settings.
        /// </summary>
        private JObject _settings = JObject.FromObject(new BarcodeScannerLoadportServiceSettings());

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

    /// <summary>
    /// Plain auto properties with no change notification, unlike the BindableBase settings classes.
    /// Values here are read by JSON serialization, not bound directly.
    /// </summary>
    public class BarcodeScannerServiceSettings
    {
        public int CommandPort { get; set; }
        public int DataPort { get; set; }
        public string IPAddressAsString { get; set; }
        public string ModuleName { get; set; }
        /// <summary>
        /// Neither subclass constructor sets this, so it defaults to false in both scanners.
        /// </summary>
        public bool UseDataPort { get; set; }

        public BarcodeScannerTypeEnum BarcodeScannerType { get; set; }
    }

    /// <summary>
    /// Same command and data ports as the loadport scanner, 9004 and 9003. The two subclasses
    /// differ only in scanner type, address and module name.
    /// </summary>
    public class BarcodeScannerLeadFrameLoaderServiceSettings : BarcodeScannerServiceSettings
    {
        public BarcodeScannerLeadFrameLoaderServiceSettings()
        {
            BarcodeScannerType = BarcodeScannerTypeEnum.LeadframeLoaderBarcodeScanner;
            CommandPort = 9004;
            DataPort = 9003;
            IPAddressAsString = "10.10.150.22";
            ModuleName = "Leadframe loader barcode scanner module";
        }
    }

    /// <summary>
    /// Mirrors the lead frame loader settings except for scanner type, address and module name.
    /// </summary>
    public class BarcodeScannerLoadportServiceSettings : BarcodeScannerServiceSettings
    {
        public BarcodeScannerLoadportServiceSettings()
        {
            BarcodeScannerType = BarcodeScannerTypeEnum.LoadportBarcodeScanner;
            CommandPort = 9004;
            DataPort = 9003;
            IPAddressAsString = "10.10.150.21";
            ModuleName = "Loadport barcode scanner module";
        }
    }
}
