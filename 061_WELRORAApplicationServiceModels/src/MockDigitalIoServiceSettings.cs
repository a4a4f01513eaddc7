using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    /// <summary>
    /// Settings of the mock digital I/O service (ServiceIds.MockDigitalIo). With SMEMA simulation
    /// its inputs 0/1 follow the mock downline/upline machines and outputs 0 to 2 drive them.
    /// Property names become JSON keys.
    /// </summary>
    public class MockDigitalIoServiceSettings : BindableBase
    {
        private bool _shouldSimulateSmema;
        private MockUplineMachineSettings _uplineMachineSettings = new MockUplineMachineSettings();

        public bool ShouldSimulateSmema
        {
            get => _shouldSimulateSmema;
            set => SetProperty(ref _shouldSimulateSmema, value);
        }

        public MockUplineMachineSettings UplineMachineSettings
        {
            get => _uplineMachineSettings;
            set => SetProperty(ref _uplineMachineSettings, value);
        }
    }
}
