using WELRORA.UtilsManaged;

namespace WELRORA.SPCModel
{
    /// <summary>
    /// Error codes of SpcModelException; values are stored as int error codes, so never renumber them.
    /// </summary>
    [ErrorCategory(ErrorCategory.SPCModel)]
    public enum SpcModelErrors : int
    {
        Unspecified = 0,
        FillingOutFormHasBeenCancelledByUser = 1,
        NoClipboardExportsDefined = 2,
    }
}
