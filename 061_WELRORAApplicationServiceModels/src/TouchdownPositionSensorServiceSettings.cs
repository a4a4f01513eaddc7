using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    /// <summary>
    /// Connection of the Keyence GT2 touchdown position sensor (ServiceIds.TouchdownPositionSensor),
    /// copied into the sensor model when the maintenance panel starts. Property names become JSON
    /// keys. The address is empty until configured.
    /// </summary>
    public class TouchdownPositionSensorServiceSettings : BindableBase
    {
        private string _moduleName = "GT2";
        private string _ipAddressAsString = string.Empty;
        private int _commandPort = 64000;
        private int _inBufferSize = 4096;
        private int _connectTimeoutInSeconds = 30;
        private int _maxResponseTimeLimitInSeconds = 5;

        public string ModuleName
        {
            get => _moduleName;
            set => SetProperty(ref _moduleName, value);
        }

        public string IPAddressAsString
        {
            get => _ipAddressAsString;
            set => SetProperty(ref _ipAddressAsString, value);
        }

        public int CommandPort
        {
            get => _commandPort;
            set => SetProperty(ref _commandPort, value);
        }

        public int InBufferSize
        {
            get => _inBufferSize;
            set => SetProperty(ref _inBufferSize, value);
        }

        public int ConnectTimeoutInSeconds
        {
            get => _connectTimeoutInSeconds;
            set => SetProperty(ref _connectTimeoutInSeconds, value);
        }

        public int MaxResponseTimeLimitInSeconds
        {
            get => _maxResponseTimeLimitInSeconds;
            set => SetProperty(ref _maxResponseTimeLimitInSeconds, value);
        }
    }
}
