namespace WELRORA.CondorSigma
{
    /// <summary>
    /// One line (field) whose value is cut out of the barcode by its BarcodeStringParser; the
    /// barcode parser dialog creates, clears and saves the parser per line.
    /// </summary>
    public interface IBarcodeParserData
    {
        int LineNr { get; }
        string LineInfo { get; }
        BarcodeStringParser BarcodeParser { get; }
        void CreateBarcodeParser();
        void ClearBarcodeParser();
        void SaveBarcodeParser();
    }
}
