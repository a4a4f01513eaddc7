/*
 * Simulates a scanner that reads one fixed barcode, chosen from its settings when it is
 * initialized.
 */
using System.ComponentModel.Composition;
using System.Linq;
using WELRORA.ApplicationService.Models;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.BarcodeScanner.ServiceUI
{
    /// <summary>
    /// Connected once initialized. Scanning reads the configured barcode at once: StartScanning
    /// hands it to the host, ScanAndWait returns it.
    /// </summary>
    [PartNotDiscoverable]
    public class MockBarcodeScannerServiceUi : IMockBarcodeScannerServiceUi
    {
        private string _barcode;

        public bool Connected { get; private set; }

        public string ScannedBarcode { get; private set; }

        public void Initialize(MockBarcodeScannerServiceSettings settings)
        {
            // Example: an empty SelectedBarcode with Barcodes A, B gives A. With null settings or
            // an empty list the barcode is null, yet Connected still becomes true.
            _barcode = string.IsNullOrEmpty(settings?.SelectedBarcode)
                ? settings?.Barcodes?.FirstOrDefault()
                : settings.SelectedBarcode;
            Connected = true;
        }

        public void StartScanning(IBarcodeHost barcodeHost)
        {
            ScannedBarcode = _barcode;
            // With a null host, the barcode is only stored in ScannedBarcode.
            barcodeHost?.Scanned(ScannedBarcode);
        }

        public void StopScanning()
        {
        }

        /// <summary>
        /// maxWaitTime is not used; the barcode is returned at once.
        /// </summary>
        public string ScanAndWait(double maxWaitTime)
        {
            ScannedBarcode = _barcode;
            return ScannedBarcode;
        }
    }
}
