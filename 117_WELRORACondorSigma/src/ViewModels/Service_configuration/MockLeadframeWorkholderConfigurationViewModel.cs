/*
 * Wraps the mock lead-frame workholder settings so a configuration view can bind to them, with no
 * further logic.
 */
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class MockLeadframeWorkholderConfigurationViewModel : BindableBase
    {
        public MockLeadframeWorkholderSettings Settings { get; set; }

        public MockLeadframeWorkholderConfigurationViewModel(MockLeadframeWorkholderSettings settings)
        {
            Settings = settings;
        }
    }
}
