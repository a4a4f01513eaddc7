using System;

namespace Alraro.Logger
{
    /// <summary>
    /// Severitys of messages written out by loggers
    /// </summary>
    public enum Severity
    {
        /// <summary>
        /// Order matters. Thresholds are compared by underlying value, from None (0) to Error (5),
        /// and a message passes when its level is at least the threshold, so None lets everything
        /// through.
        /// </summary>
        None,
        /// <summary>
        /// Low-level messages mostly as a coding aid.  But this may hold for all other WriteDebug() and lower level messages
        /// </summary>
        LowLvl,
        /// <summary>
        /// such as Notification of specific logical decisions
        /// </summary>
        Debug,
        /// <summary>
        /// Informational messages regarding non-database transaction
        /// </summary>
        Info,
        /// <summary>
        /// Low-severity database messages and common Exception messages
        /// </summary>
        Warning,
        /// <summary>
        /// Database messages, network messages, file messages and software failures
        /// </summary>
        Error
    }
}
