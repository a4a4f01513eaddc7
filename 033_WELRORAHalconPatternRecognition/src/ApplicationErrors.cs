using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.PatternRecognition
{
    /// <summary>The error codes of the Halcon 12 image processing (written: the code names them).</summary>
    [ErrorCategory(ErrorCategory.ImageProcessing)]
    public enum ApplicationErrors
    {
        NotSpecified = 0,
        ExternalModuleError = 1,
        CantLoadLibrary = 2,
        Halcon_LicenseError = 3,
        Halcon_LicenseIssue = 4,
        Halcon_LicenseExpired = 5,
        Halcon_ExecuteModelError = 6,
    }
}
