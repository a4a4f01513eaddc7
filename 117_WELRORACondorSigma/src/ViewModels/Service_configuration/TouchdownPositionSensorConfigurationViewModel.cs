/*
 * Holds a touchdown position sensor settings object for the view to bind to; it has no logic of
 * its own.
 */
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class TouchdownPositionSensorConfigurationViewModel: BindableBase
    {
        public TouchdownPositionSensorServiceSettings Settings { get; set; }

        public TouchdownPositionSensorConfigurationViewModel(TouchdownPositionSensorServiceSettings settings)
        {
            Settings = settings;
        }
    }
}
