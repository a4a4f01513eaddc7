/*
 * Wraps the load-port service settings so a configuration view can bind to them, with no further
 * logic.
 */
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class LoadportConfigurationViewModel : BindableBase
    {
        public LoadportServiceSettings Settings { get; set; }

        public LoadportConfigurationViewModel(LoadportServiceSettings settings)
        {
            Settings = settings;
        }
    }
}
