/*
 * Declares the UI-side scanner facade, which exposes an IBarcodeScannerService as a settable
 * property and adds Connect to the same scan, laser and send operations; its disconnect is named
 * Disconnect rather than DisconnectAsync.
 */
using System.Threading.Tasks;
using WELRORA.Keyence.Barcode.Scanner.Models;
using WELRORA.Keyence.Barcode.Scanner.Service;

namespace WELRORA.Keyence.Barcode.Scanner.ServiceUI
{
    public interface IBarcodeScannerServiceUI
    {
        IBarcodeScannerService BarcodeScannerService { get; set; }

        void InitializeBarcodeScanner(BarcodeScanner barcodeScanner);

        void Connect(BarcodeScanner barcodeScanner);

        Task Disconnect();

        Task<string> ScanAndWait(double maxWaitTime);

        Task Send(string cmd);

        Task StartLaserPointerOn();

        Task StartScanning();

        Task StopLaserPointerOff();

        Task StopScanning();
    }
}
