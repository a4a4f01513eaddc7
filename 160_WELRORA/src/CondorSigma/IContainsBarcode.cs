using System.ComponentModel;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Holds the last scanned barcode; changes of Barcode raise PropertyChanged so attached
    /// BarcodeStringParsers update their parsed text.
    /// </summary>
    public interface IContainsBarcode : INotifyPropertyChanged
    {
        string Barcode { get; set; }
    }
}
