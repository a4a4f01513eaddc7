using WELRORA.UtilsManaged;

namespace WELRORA.TALLEVIK.PostMeasurement
{
    /// <summary>
    /// Error codes of the TALLEVIK post-measurement module (category Tallevik).
    /// </summary>
    [ErrorCategory(ErrorCategory.Tallevik)]
    public enum ApplicationErrors
    {
        Unspecified = 0,
        CannotOpenFile = 1
    }
}
