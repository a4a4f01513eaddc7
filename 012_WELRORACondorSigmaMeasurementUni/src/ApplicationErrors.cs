/*
 * Defines the application error codes for the measurement unit code, each with an explicit integer
 * value, and tags the whole enum with the ErrorCategory attribute set to Application.
 */
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    [ErrorCategory(ErrorCategory.Application)]
    public enum ApplicationErrors
    {
        NotSpecified = 0,
        /// <summary>
        /// Values are fixed explicitly, so reordering members does not change stored or logged
        /// codes; no member uses the value 2.
        /// </summary>
        TweezerNotConnected = 1,
       
        MustBeHomedException = 3,

        HomingFailed = 4,

        HeadRotationProblem = 5,
        HeadNotReferenced = 6,
        TouchdownCircuitRelatedError = 7,
        MuFirmwareException = 8,

        ForceLimitClippedException = 9,
        UserAbort = 10,
        ProductionTestException = 11,
        MUShearheightClampCurrentProtection = 12,
        MUShearheightClampIndexFailure = 13,
        ToolTouchingTestPiece = 14,
        MoveBetween2SensorsFailed = 15,
        HigherVersionRequired = 16,

        ShearHeightClampCurrentTooLow = 17,
        PathToLastestVersionOfFirmwareIsEmpty = 18,
        CanOnlySuggestBearingWhenSerialNumberIsValid = 19,
        NoSensorOnThisPosition = 20,
        CacheMustBeRebuild = 21,
        EepromWriteError = 22,
        AutomatedUpdateNotPossible = 23,
        NoTouchdownSensor = 24,

        ClampCurrentCalibrationError = 25,

        CalibrationTouchdownSensorAdCountFullLoadShouldBeLessThanAdCountZeroLoad = 26,

        CannotRotateWithZeroSpeed = 27,
        ConfigurationErrorWrongTouchdownProvider = 28,
        NoExternalTouchdownProvider = 29,
        NoExternalClampingProvider = 30,

        /// <summary>
        /// This member sits far above the small sequential codes, so it never collides with them.
        /// </summary>
        MuErrorEnumPrefix = 0x40000000
    }
}
