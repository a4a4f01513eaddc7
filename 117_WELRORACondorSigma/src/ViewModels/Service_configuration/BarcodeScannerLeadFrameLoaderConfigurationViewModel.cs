/*
 * Wraps the lead-frame-loader barcode scanner settings so a configuration view can bind to them.
 * It adds no logic beyond storing the object.
 */
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class BarcodeScannerLeadFrameLoaderConfigurationViewModel : BindableBase
    {
        public BarcodeScannerLeadFrameLoaderServiceSettings Settings { get; set; }

        public BarcodeScannerLeadFrameLoaderConfigurationViewModel(BarcodeScannerLeadFrameLoaderServiceSettings settings)
        {
            Settings = settings;
        }
    }
}
