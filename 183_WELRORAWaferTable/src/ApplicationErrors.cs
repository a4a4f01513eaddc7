using WELRORA.UtilsManaged;

namespace WELRORA.WaferTable
{
    /// <summary>
    /// Error codes of the wafer tables, sent as integers with ErrorCategory.EquipmentSetup; add new
    /// members at the end so existing codes keep their values.
    /// </summary>
    [ErrorCategory(ErrorCategory.EquipmentSetup)]
    public enum ApplicationErrors
    {
        Unspecified = 0,
        ConfigurationErrorDigitalIO,
        TimeoutWaitingForVacuum1,
        TimeoutWhileMovingPinsUp,
        TimeoutWhileMovingPinsDown,
        WaferPinsNotDown,
        WorkholderVacuumStillOn,
    }
}
