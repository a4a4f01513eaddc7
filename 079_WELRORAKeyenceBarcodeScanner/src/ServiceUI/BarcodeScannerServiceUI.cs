/*
 * Builds the scanner service through the bootstrap container and then forwards each operation to
 * it, awaiting without capturing the caller's context. InitializeBarcodeScanner must run first,
 * since every other member uses the service it resolves.
 */
using System.Threading.Tasks;
using WELRORA.Keyence.Barcode.Scanner.Bootstrap;
using WELRORA.Keyence.Barcode.Scanner.Models;
using WELRORA.Keyence.Barcode.Scanner.Service;


namespace WELRORA.Keyence.Barcode.Scanner.ServiceUI
{
    public class BarcodeScannerServiceUI : IBarcodeScannerServiceUI
    {
        public IBarcodeScannerService BarcodeScannerService { get; set; }

        /// <summary>
        /// Each call bootstraps and builds a new container and resolves the service again, then
        /// connects that service to the given model.
        /// </summary>
        public void InitializeBarcodeScanner(BarcodeScanner barcodeScanner)
        {
            var container = new BarcodeScannerSetupContainer().Bootstrap();
            container.Build();

            BarcodeScannerService = container.Resolve<IBarcodeScannerService>();

            BarcodeScannerService.InitializeBarcodeScanner(barcodeScanner);
        }

        /// <summary>
        /// Reconnects through the service resolved earlier, which replaces the shared event and
        /// opens new sockets for the given model.
        /// </summary>
        public void Connect(BarcodeScanner barcodeScanner)
        {
            BarcodeScannerService.InitializeBarcodeScanner(barcodeScanner);
        }

        public async Task Disconnect()
        {
            await BarcodeScannerService.DisconnectAsync().ConfigureAwait(false);
        }

        public async Task<string> ScanAndWait(double maxWaitTime)
        {
            return await BarcodeScannerService.ScanAndWait(maxWaitTime).ConfigureAwait(false);
        }

        public async Task Send(string cmd)
        {
            await BarcodeScannerService.Send(cmd).ConfigureAwait(false);
        }

        public async Task StartLaserPointerOn()
        {
            await BarcodeScannerService.StartLaserPointerOn().ConfigureAwait(false);
        }

        public async Task StartScanning()
        {
            await BarcodeScannerService.StartScanning().ConfigureAwait(false);
        }

        public async Task StopLaserPointerOff()
        {
            await BarcodeScannerService.StopLaserPointerOff().ConfigureAwait(false);
        }

        public async Task StopScanning()
        {
            await BarcodeScannerService.StopScanning().ConfigureAwait(false);
        }
    }
}
