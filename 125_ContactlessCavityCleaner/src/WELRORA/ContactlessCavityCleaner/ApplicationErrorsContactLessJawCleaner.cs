using WELRORA.UtilsManaged;

namespace WELRORA.ContactlessCavityCleaner
{
    /// <summary>
    /// Error codes of the contactless jaw cleaner
    /// </summary>
    [ErrorCategoryAttribute(ErrorCategory.ContactlessJawCleaner)] //< Categorizes this enum to ErrorCategory.ContactlessJawCleaner
    public enum ApplicationErrorsContactLessJawCleaner
    {
        /// <summary>
        /// These values are sent as integer error codes together with
        /// ErrorCategory.ContactlessJawCleaner, so existing numbers must not be renumbered.
        /// </summary>
        Unspecified = 0,
        ConfigurationErrorDigitalIO = 1,
    }
}
