/*
 * Reports whether a barcode scanner is available and holds the automation barcode parser string.
 */
namespace WELRORA.SharedClasses
{
    public interface ISPCBarcodeProviderSettings
    {
        bool BarcodeScannerAvailable { get; }
        string AutomationBarcodeParser { get; set; }
    }
}
