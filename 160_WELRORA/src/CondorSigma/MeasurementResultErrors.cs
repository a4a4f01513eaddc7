/*
 * Error codes for measurement results in the measurements error category, starting from
 * Unspecified at 0.
 */
namespace WELRORA.CondorSigma
{
    using WELRORA.UtilsManaged;

    [ErrorCategory(ErrorCategory.Measurements)]
    internal enum MeasurementResultErrors
    {
        Unspecified = 0,
        InvalidMeasurementResult,
    }
}
