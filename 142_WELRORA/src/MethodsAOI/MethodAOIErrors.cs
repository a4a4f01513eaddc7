using WELRORA.UtilsManaged;

namespace WELRORA.MethodsAOI
{
    /// <summary>
    /// Error codes of the AOI method (category MethodsAOI); stored as int error codes, so values
    /// are never renumbered.
    /// </summary>
    [ErrorCategory(ErrorCategory.MethodsAOI)]
    public enum MethodAOIErrors : int
    {
        Unspecified = 0,
        NoComputerVisionToolsInstalled = 1,
        MethodMisConfigured = 2,
        MeasurementToolKitException = 3
    }
}
