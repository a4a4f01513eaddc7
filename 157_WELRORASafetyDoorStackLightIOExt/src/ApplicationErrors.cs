using WELRORA.UtilsManaged;

namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    /// <summary>
    /// Error codes of the optional extensions (safety door, stack light, I/O extension, leadframe
    /// handling module), sent as integers with ErrorCategory.OptionalExtensions; add new members
    /// at the end.
    /// </summary>
    [ErrorCategory(ErrorCategory.OptionalExtensions)]
    public enum ApplicationErrors
    {
        Unspecified = 0,
        SigmaCommunicationError,
        SigmaTekCommunicationError,
        MustBeHomed,
        MaskUpAndMaskDownSensorsBothTrue,
        TimeoutGrippersOpen,
        TimeoutMaskDown,
        TimeoutMaskUp,
        TimeoutWhileWaitingForServoStateFlag,
    }
}
