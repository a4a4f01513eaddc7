/*
 * Holds the loadport PLC connection and timing defaults as bindable properties. The loadport
 * configuration model serializes a new instance into its Settings JSON, so these initializers
 * become the starting configuration. Each value is only stored here; no property checks or
 * converts its input.
 */
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    public class LoadportServiceSettings : BindableBase
    {
        private string _hostName = @"Loadport PLC";

        public string HostName
        {
            get => _hostName;
            set => SetProperty(ref _hostName, value);
        }

        private int _inBufferSize = 4096;
        public int InBufferSize
        {
            get => _inBufferSize;
            set => SetProperty(ref _inBufferSize, value);
        }

        /// <summary>
        /// This is a verbatim literal, so each doubled quote becomes a single quote character in
        /// the stored string. The text is sent or used exactly as written.
        /// </summary>
        private string _initializationString = @"20{""C"":""GetAllStatus""}";
        public string InitializationString
        {
            get => _initializationString;
            set => SetProperty(ref _initializationString, value);
        }

        private string _ipAddress = "10.10.150.4";
        public string IpAddress
        {
            get => _ipAddress;
            set => SetProperty(ref _ipAddress, value);
        }

        /// <summary>
        /// The two belt-off values are whole numbers: a delay of 1 and a timeout of 10. This class
        /// does not keep the delay below the timeout.
        /// </summary>
        private int _loadCycleBeltOffDelay = 1;
        public int LoadCycleBeltOffDelay
        {
            get => _loadCycleBeltOffDelay;
            set => SetProperty(ref _loadCycleBeltOffDelay, value);
        }

        private int _loadCycleBeltOffTimeout = 10;
        public int LoadCycleBeltOffTimeout
        {
            get => _loadCycleBeltOffTimeout;
            set => SetProperty(ref _loadCycleBeltOffTimeout, value);
        }

        /// <summary>
        /// The three MaxWaitTime values for loading, moving to load and unloading all default to 80
        /// and can be set independently.
        /// </summary>
        private int _maxWaitTimeLoading = 80;
        public int MaxWaitTimeLoading
        {
            get => _maxWaitTimeLoading;
            set => SetProperty(ref _maxWaitTimeLoading, value);
        }

        private int _maxWaitTimeMoveToLoad = 80;
        public int MaxWaitTimeMoveToLoad
        {
            get => _maxWaitTimeMoveToLoad;
            set => SetProperty(ref _maxWaitTimeMoveToLoad, value);
        }

        private int _maxWaitTimeUnloading = 80;
        public int MaxWaitTimeUnloading
        {
            get => _maxWaitTimeUnloading;
            set => SetProperty(ref _maxWaitTimeUnloading, value);
        }

        private int _portNumber = 12000;
        public int PortNumber
        {
            get => _portNumber;
            set => SetProperty(ref _portNumber, value);
        }

        /// <summary>
        /// This value is on a larger numeric scale than WatchDogPeriod: 15000 against 15. Keep each
        /// in the unit its consumer expects.
        /// </summary>
        private int _serverListenerTimer = 15000;
        public int ServerListenerTimer
        {
            get => _serverListenerTimer;
            set => SetProperty(ref _serverListenerTimer, value);
        }

        /// <summary>
        /// Stored as a literal string and returned unchanged. Its content is not interpreted here.
        /// </summary>
        private string _watchdogMessage = "!@!";
        public string WatchdogMessage
        {
            get => _watchdogMessage;
            set => SetProperty(ref _watchdogMessage, value);
        }

        private int _watchDogPeriod = 15;
        public int WatchDogPeriod
        {
            get => _watchDogPeriod;
            set => SetProperty(ref _watchDogPeriod, value);
        }
    }
}
