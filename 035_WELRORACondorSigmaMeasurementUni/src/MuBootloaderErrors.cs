using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// Error numbers of <see cref="MuBootloaderException"/> (the firmware file the measurement unit
    /// is programmed with).
    /// </summary>
    [ErrorCategory(ErrorCategory.CondorSigmaMeasurementUnits)]
    public enum MuBootloaderErrors
    {
        ExtensionError = 1,
        InvalidHexRecord = 2,
        AddressError = 3,
        UndefinedRecordType = 4,
    }

}
