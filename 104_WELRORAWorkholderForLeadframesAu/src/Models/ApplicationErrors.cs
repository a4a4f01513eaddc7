namespace WELRORA.WorkholderForLeadframesAutoAdjustable.Models
{
    using WELRORA.UtilsManaged;

    /// <summary>
    /// Error codes of the automatically adjustable strip workholder, sent as integers with
    /// ErrorCategory.Workholder; add new members at the end.
    /// </summary>
    [ErrorCategory(ErrorCategory.Workholder)]
    public enum ApplicationErrors
    {
        Unspecified = 0,
        ConfigurationErrorDigitalIO,
        SensorDetectionTimeout,
        InvalidStripSize,
        InvalidFoilMovement,
        MovingNotAllowed,
        InterlockXCylinderBothOutputsHigh,
        InterlockPositionCylinderBothOutputsHigh,
        InterlockXCylinderInPositionCylinderClose,
        InterlockXCylinderInPositionCylinderOpenSensorFalse,
        InterlockPositionCylinderCloseXCylinderOutSensorFalse,
        InterlockFoilHomeCylinderOutFoilVacuumOn,
        InterlockXCylinderOutGripperClosedVacuumStripOn,
        InterlockXCylinderInGripperClosedVacuumStripOn,
        STRIP_PRESENT_DURING_WORKHOLDER_INITIALIZATION,
    }
}
