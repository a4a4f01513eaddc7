namespace PRIDALIN.Core.IO
{
    /// <summary>
    /// Severity to be handled by handlers. These values are available as module severities and
    /// runtime configuration, that controls the maximum severity for each module. Only messages with
    /// equal or less severity are handled.
    /// </summary>
    public enum LoggingSeverity
    {
        /// <summary>
        ///  No messages are handled.
        /// </summary>
        Nothing = 0,

        /// <summary>
        /// Only very limited user errors are handled.
        /// </summary>
        UserError = 1,

        /// <summary>
        /// User warning are handled including user errors.
        /// </summary>
        UserWarning = 2,

        /// <summary>
        /// User messages and user warnings and also user errors are handled by the external implementation.
        /// </summary>
        UserMessage = 3,

        /// <summary>
        /// Every user message and every software error are handled by the handler.
        /// </summary>
        SoftwareError = 4,

        /// <summary>
        /// Every user message, software warning and software error are handle by the handler.
        /// </summary>
        SoftwareWarning = 5,

        /// <summary>
        /// Every message up to the the debugging including the timing are handled. There is no
        /// distinction being made between user and developer messages: Both are considered as 
        /// relevant in the handling.
        /// </summary>
        SoftwareMessage = 6,

        /// <summary>
        /// Every message including debuggin and tracing messages are handled.
        /// </summary>
        SoftwareTracing = 7,

        /// <summary>
        /// Every message including timing messages are handled.
        /// </summary>
        SoftwareTiming = 8,

        /// <summary>
        /// Every message is handled.
        /// </summary>
        All = SoftwareTiming,

        // Short names that the FabLink libraries and their callers use for the levels above.
        Critical = UserError,
        Error = SoftwareError,
        Exception = SoftwareError,
        Warning = SoftwareWarning,
        Info = SoftwareMessage,
        Debug = SoftwareTracing,
        Trace = SoftwareTracing,
        Verbose = SoftwareTiming
    }

}
