using System.Collections.Generic;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    /// <summary>
    /// Settings of the mock barcode scanner (ServiceIds.MockBarcodeScanner): the barcodes it can
    /// read and the one it reads. Property names become JSON keys.
    /// </summary>
    public class MockBarcodeScannerServiceSettings : BindableBase
    {
        private List<string> _barcodes = new List<string> { "MOCKBARCODE0001" };
        private string _selectedBarcode;

        public List<string> Barcodes
        {
            get => _barcodes;
            set => SetProperty(ref _barcodes, value);
        }

        public string SelectedBarcode
        {
            get => _selectedBarcode;
            set => SetProperty(ref _selectedBarcode, value);
        }
    }
}
