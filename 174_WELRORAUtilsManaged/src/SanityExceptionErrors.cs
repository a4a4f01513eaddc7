namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// What a sanity check of the configuration or the hardware found wrong. The numbers are
    /// reported with the error; append new members at the end.
    /// </summary>
    [ErrorCategory(ErrorCategory.EquipmentSetup)]
    public enum SanityExceptionErrors
    {
        Unspecified = 0,
        AngularBearingCorruptSerialNumber,
        BadCorrelationFactor,
        BadSerialNrPattern,
        CollisionDetectForceGreaterMaxValue,
        CollisionDetectForceTooHigh,
        CollisionDetectForceTooLow,
        FORMAT_OF_SERIAL_ERROR,
        FirmwareVersionTooLow,
        JoystickNotCalibrated,
        NO_SERIAL_NUMBER,
        NotCalibratedRecently,
        PAxisSettingsNotOk,
        SensorSerialNotDefined,
        SigmaSerialNumberEmpty,
        SigmaSerialNumberNotInteger,
        TooHot,
        TooHotOnlyUserCanContinue,
        ToolChangeNotification,
        WrongConfigurationFile,
    }
}
