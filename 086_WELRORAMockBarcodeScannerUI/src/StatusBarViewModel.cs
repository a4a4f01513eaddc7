using WELRORA.Mock.BarcodeScanner.ServiceUI;

namespace WELRORA.Mock.BarcodeScanner.UI
{
    /// <summary>
    /// What the status bar of the simulated barcode scanner shows: whether it is connected and the last barcode read.
    /// </summary>
    public class StatusBarViewModel
    {
        private readonly IMockBarcodeScannerServiceUi _scanner;

        public StatusBarViewModel(IMockBarcodeScannerServiceUi scanner)
        {
            _scanner = scanner;
        }

        public bool Connected => _scanner.Connected;

        public string ScannedBarcode => _scanner.ScannedBarcode;
    }
}
