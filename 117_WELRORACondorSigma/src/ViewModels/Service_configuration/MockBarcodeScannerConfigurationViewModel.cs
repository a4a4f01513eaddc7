/*
 * Wraps the mock barcode scanner settings and makes sure a barcode is selected.
 */
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class MockBarcodeScannerConfigurationViewModel : BindableBase
    {
        public MockBarcodeScannerServiceSettings Settings { get; set; }

        public MockBarcodeScannerConfigurationViewModel(MockBarcodeScannerServiceSettings settings)
        {
            Settings = settings;
            // A null or empty selection falls back to the first entry of Barcodes. Barcodes must
            // then hold at least one entry, or the index access throws.
            if (string.IsNullOrEmpty(Settings.SelectedBarcode))
            {
                Settings.SelectedBarcode = Settings.Barcodes[0];
            }
        }
    }
}
