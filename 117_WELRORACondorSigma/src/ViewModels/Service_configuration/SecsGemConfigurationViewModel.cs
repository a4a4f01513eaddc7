/*
 * Wraps the SECS/GEM service settings so a configuration view can bind to them, with no further
 * logic.
 */
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class SecsGemConfigurationViewModel : BindableBase
    {
        public SecsGemServiceSettings Settings { get; set; }

        public SecsGemConfigurationViewModel(SecsGemServiceSettings settings)
        {
            Settings = settings;
        }
    }
}
