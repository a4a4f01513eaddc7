/*
 * Declares the scanner operations: setup from a BarcodeScanner model, disconnecting, sending
 * commands, a scan with a wait limit, and switching laser pointer and scanning on and off.
 */
using System.Threading.Tasks;
using WELRORA.Keyence.Barcode.Scanner.Models;

namespace WELRORA.Keyence.Barcode.Scanner.Service
{
    public interface IBarcodeScannerService
    {
        void InitializeBarcodeScanner(BarcodeScanner barcodeScanner);

        Task DisconnectAsync();

        Task<string> ScanAndWait(double maxWaitTime);

        Task Send(string cmd);

        Task StartLaserPointerOn();

        Task StartScanning();

        Task StopLaserPointerOff();

        Task StopScanning();
    }
}
