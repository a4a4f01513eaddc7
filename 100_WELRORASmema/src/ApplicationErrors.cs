/*
 * Error codes for SMEMA failures, marked with the SMEMA error category.
 */
namespace WELRORA.Smema
{
    using UtilsManaged;

    [ErrorCategoryAttribute(ErrorCategory.SMEMA)]
    internal enum ApplicationErrors
    {
        Unspecified,
        ConfigurationErrorDigitalIO
    }
}
