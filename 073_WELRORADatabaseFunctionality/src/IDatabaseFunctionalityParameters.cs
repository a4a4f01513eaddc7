using WELRORA.CondorSigma;

namespace WELRORA.DatabaseFunctionality
{
    /// <summary>
    /// The settings the repository reads from the program (the main program's machine parameters):
    /// the current user and filters, the barcode parser, the directories of resources, results,
    /// result code images, fiducials and automatic backups.
    /// </summary>
    public interface IDatabaseFunctionalityParameters
    {
        User CurrentUser { get; }
        bool FilterOnUserGroup { get; }
        bool FormSelectsMethod { get; }
        bool CompressMeasurementFiles { get; }
        string AutomationBarcodeParser { get; }
        string ResourceDir { get; }
        string ResultsDir { get; }
        string ResultcodeImagesDir { get; }
        string FiducialDir { get; }
        string AutomaticBackupsDir { get; }
    }
}
