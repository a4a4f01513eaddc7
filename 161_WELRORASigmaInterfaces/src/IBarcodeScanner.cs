namespace WELRORA.SigmaInterfaces
{
    using System.ComponentModel.Composition;

    using System.Windows;

    /// <summary>
    /// This interface defines a callback for the 'scanned' event.
    /// </summary>
    public interface IBarcodeHost
    {
        /// <summary>
        /// The event that is triggered when the barcode reader has scanned a barcode.
        /// </summary>
        /// <param name="barcode">
        /// The barcode string that has been scanned
        /// </param>
        void Scanned(string barcode);
    }

    /// <summary>
    /// This interface defines functionality for barcode scanners.
    /// </summary>
    [InheritedExport(typeof(IBarcodeScanner))]
    public interface IBarcodeScanner
    {
        /// <summary>
        /// Gets a value indicating whether the barcode scanner is connected to the host computer.
        /// </summary>
        bool Connected { get; }
        /// <summary>
        /// Gets a value indicating where the scanner is scanning.
        /// </summary>
        string ScannedBarcode { get; }
        /// <summary>
        /// Puts the barcode into 'barcode' mode. It starts scanning.
        /// The provided barcode inhost can handle the barcode after it has been scanned.
        /// </summary>
        /// <param name="barcodeHost">The barcode inhost that scans the barcode</param>
        void StartScanning(IBarcodeHost barcodeHost);
        /// <summary>
        /// Puts the barcode into 'Idle' mode.
        /// </summary>
        void StopScanning();
        /// <summary>
        /// Returns the barcode directly instead of calling back an IBarcodeHost. This interface
        /// does not fix the unit of maxWaitTime.
        /// </summary>
        string ScanAndWait(double maxWaitTime);
    }

    /// <summary>
    /// Defines the barcodescanner that can be loaded later on.
    /// </summary>
    public interface IBarcodeScannerMef : IPeripheral,
                                          ISupportsSanityCheck, ISupportsReportConfiguration, ISupportsGetOverView, ILaunchableAssemblyBase,
                                          IBarcodeScanner
    {
        /// <summary>
        /// IBarcodeScannerMef extends IBarcodeScanner. The InheritedExport on IBarcodeScanner
        /// therefore also exports these implementations under IBarcodeScanner.
        /// </summary>
        UIElement GetUIElementManualControl();
    }
}
