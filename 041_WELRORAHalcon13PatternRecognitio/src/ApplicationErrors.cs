using WELRORA.UtilsManaged;

namespace WELRORA.Halcon13.PatternRecognition
{
    /// <summary>The error codes of the Halcon 13 image processing (written: the code names them).</summary>
    [ErrorCategory(ErrorCategory.ImageProcessing)]
    public enum ApplicationErrors
    {
        NotSpecified = 0,
        InvalidArgumentException = 1,
    }
}
