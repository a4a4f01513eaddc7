using WELRORA.UtilsManaged;

namespace WELRORA.LeadframeDatastructures
{
    /// <summary>
    /// Error codes of the leadframe, magazine and handling parameters, sent as integers with
    /// ErrorCategory.LeadframeHandlingModule; add new members at the end.
    /// </summary>
    [ErrorCategory(ErrorCategory.LeadframeHandlingModule)]
    public enum ApplicationErrorsLeadframeDataStructureRelated
    {
        Unspecified = 0,
        ElementIndexOutOfRange,
        CannotReadLeadframeParameters,
        CannotReadMagazineParameters,
        CannotReadParametersForHandlingLeadframes,
    }
}
