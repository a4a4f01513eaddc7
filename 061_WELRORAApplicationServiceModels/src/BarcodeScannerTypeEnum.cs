namespace WELRORA.ApplicationService.Models
{
    /// <summary>
    /// Which scanner a barcode scanner service serves. The settings classes name the members
    /// ...BarcodeScanner, the application resolver (117) the short names; both name the same value.
    /// </summary>
    public enum BarcodeScannerTypeEnum
    {
        Loadport,
        LeadFrameLoader,
        LoadportBarcodeScanner = Loadport,
        LeadframeLoaderBarcodeScanner = LeadFrameLoader,
    }
}
