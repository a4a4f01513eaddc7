/*
 * Wraps the mock SMEMA inline-machine settings so a configuration view can bind to them, with no
 * further logic.
 */
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class MockSmemaConfigurationViewModel : BindableBase
    {
        public MockSmemaInlineMachineSettings Settings { get; set; }

        public MockSmemaConfigurationViewModel(MockSmemaInlineMachineSettings settings)
        {
            Settings = settings;
        }
    }
}
