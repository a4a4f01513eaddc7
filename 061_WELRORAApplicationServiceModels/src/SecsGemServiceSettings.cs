using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    /// <summary>
    /// Settings of the SECS/GEM service: where the FabLink server listens (IpAddress,
    /// HostPortNumber), the port reported to the host in the control information, and the folder of
    /// the GEM300 persistence. Property names become JSON keys.
    /// </summary>
    public class SecsGemServiceSettings : BindableBase
    {
        private bool _dropPersistence;
        public bool DropPersistence
        {
            get => _dropPersistence;
            set => SetProperty(ref _dropPersistence, value);
        }

        private bool _exportImagePath;
        public bool ExportImagePath
        {
            get => _exportImagePath;
            set => SetProperty(ref _exportImagePath, value);
        }

        private string _hostName = "FabLink";
        public string HostName
        {
            get => _hostName;
            set => SetProperty(ref _hostName, value);
        }

        private string _ipAddress = "127.0.0.1";
        public string IpAddress
        {
            get => _ipAddress;
            set => SetProperty(ref _ipAddress, value);
        }

        private int _hostPortNumber = 5010;
        public int HostPortNumber
        {
            get => _hostPortNumber;
            set => SetProperty(ref _hostPortNumber, value);
        }

        private int _portNumber = 5000;
        public int PortNumber
        {
            get => _portNumber;
            set => SetProperty(ref _portNumber, value);
        }

        private string _persistentStorageFolderPath = "SecsGemPersistence";
        public string PersistentStorageFolderPath
        {
            get => _persistentStorageFolderPath;
            set => SetProperty(ref _persistentStorageFolderPath, value);
        }
    }
}
