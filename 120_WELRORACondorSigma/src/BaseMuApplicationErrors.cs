using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Error numbers of <see cref="BaseMuException"/> (category MeasurementUnit).
    /// </summary>
    [ErrorCategory(ErrorCategory.MeasurementUnit)]
    public enum BaseMuApplicationErrors
    {
        /// <summary>
        /// These values are the reported error numbers; keep the existing numbers unchanged when
        /// entries are added.
        /// </summary>
        Reset = 1,
        NoSensorAssemblyActive = 2,
        NoPAxis = 3,
        HomingFailed = 4,
        FirstSensorReadTooSoon = 5,
        InvalidSizeOfPattern = 6,
        MUIntToolPossibleDamage = 7,
        MotionControllerDoesNotSupportRotationalAxis = 8,
        EepromMaintenanceFailed = 9,
        PushEepromDataFailed = 10,
        ReadWriteEerpomFailed = 11,
        RebuildCacheFailed = 12,
    }
}
