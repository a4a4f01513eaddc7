using WELRORA.UtilsManaged;

namespace WELRORA.Measurements
{
    /// <summary>
    /// Ties these codes to KMM, the same category MeasurementForceException passes. The int values
    /// become error codes, so existing numbers must not change.
    /// </summary>
    [ErrorCategory(ErrorCategory.KMM)]
    /// Application error, defined by the Error category
    /// KMM
    enum ApplicationErrors
    {
        /// <summary>
        /// No description given
        /// </summary>
        Unspecified = 0,
        /// <summary>
        /// Thrown if the all measurements are invalid due to e.g. frequency error, dove time error or no measurements 
        /// made due to too slow step length or too low threshold force.
        /// </summary>
        InvalidMeasurementResult = 1,
    }
}
