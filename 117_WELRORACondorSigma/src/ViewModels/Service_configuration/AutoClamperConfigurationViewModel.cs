/*
 * Passes the auto-clamper settings object given at construction to a view for binding.
 */
using WELRORA.ApplicationService.Models;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class AutoClamperConfigurationViewModel
    {
        public AutoClamperSettings Settings { get; set; }

        public AutoClamperConfigurationViewModel(AutoClamperSettings settings)
        {
            Settings = settings;
        }
    }
}
