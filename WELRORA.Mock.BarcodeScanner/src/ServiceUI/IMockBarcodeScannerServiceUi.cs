using WELRORA.ApplicationService.Models;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.BarcodeScanner.ServiceUI
{
    /// <summary>
    /// A simulated barcode scanner that the main window gives the tester in place of a real one.
    /// </summary>
    public interface IMockBarcodeScannerServiceUi : IBarcodeScanner
    {
        /// <summary>
        /// Takes the barcode to read: the selected one, else the first of the list.
        /// </summary>
        void Initialize(MockBarcodeScannerServiceSettings settings);
    }
}
