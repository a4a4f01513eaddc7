/*
 * Wraps the mock digital I/O settings so a configuration view can bind to them, with no further
 * logic.
 */
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class MockDigitalIoConfigurationViewModel : BindableBase
    {
        public MockDigitalIoServiceSettings Settings { get; set; }

        public MockDigitalIoConfigurationViewModel(MockDigitalIoServiceSettings settings)
        {
            Settings = settings;
        }
    }
}
