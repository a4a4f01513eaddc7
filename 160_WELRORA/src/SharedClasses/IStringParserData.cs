using System.ComponentModel;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// One line (field) of a form or of the automation whose value is taken from a scanned or
    /// OCR-read text by its Parser; the parser dialog creates, clears and saves the parser.
    /// </summary>
    public interface IStringParserData : INotifyPropertyChanged
    {
        int LineNr { get; }
        string LineInfo { get; }
        OCRStringParser Parser { get; }
        void CreateBarcodeParser();
        void CreateOCRParser();
        void ClearStringParser();
        void SaveParser();
    }
}
