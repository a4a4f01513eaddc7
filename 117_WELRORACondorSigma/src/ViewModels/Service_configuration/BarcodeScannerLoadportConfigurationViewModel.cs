/*
 * Wraps the load-port barcode scanner settings so a configuration view can bind to them. It adds
 * no logic beyond storing the object.
 */
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class BarcodeScannerLoadportConfigurationViewModel : BindableBase
    {
        public BarcodeScannerLoadportServiceSettings Settings { get; set; }

        public BarcodeScannerLoadportConfigurationViewModel(BarcodeScannerLoadportServiceSettings settings)
        {
            Settings = settings;
        }
    }
}
