/*
 * Error codes for the wafer cleaner and the wafer pusher, one enum per device. Each enum is tagged
 * with its own ErrorCategory, so a numeric code is read within that category.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.WaferCleanerAndPusher
{
    [ErrorCategoryAttribute(ErrorCategory.WaferCleaner)]
    public enum ApplicationErrorsWaferCleaner
    {
        Unspecified = 0,
        Bypasses,
        TimeoutWaitingForWaferCleanerUp,
        TimeoutWaitingForWaferCleanerDown,
        UpAndDownSensorsWaferTableCleanerAreBothSet,
    }

    [ErrorCategoryAttribute(ErrorCategory.WaferPusher)]
    public enum ApplicationErrorsWaferPusher
    {
        Unspecified = 0,
        Bypasses,
        /// <summary>
        /// The explicit 30 restarts the numbering, so the following members are 31, 32, 33, 34 and
        /// 35, with WaferSizeNotSpecified at 35, while Bypasses stays 1.
        /// </summary>
        TimeoutWaitingForWaferPusherUp = 30,
        TimeoutWaitingForWaferPusherDown,
        UpAndDownSensorsPusherAreBothSet,
        IONotConfiguredCorrectly,
        AttemptToControl08InchPusherOnSinglePusherSystem,
        WaferSizeNotSpecified,
    }

}
