namespace PRIDALIN.Core.IO
{
    using System;

    /// <summary>
    /// Defines a formatter for logging messages.
    /// </summary>
    /// <remarks>
    /// This class offers additional methods for logging messages;
    /// other methods shall be added if needed.
    /// </remarks>
    public class LoggingFormatter
    {
        /// <summary>
        /// Formats an exception as string.
        /// </summary>
        /// <param name="exception">exception to format</param>
        /// <returns>exception as string</returns>
        public static string FormatException(Exception exception)
        {
            if (exception == null)
            {
                return string.Empty;
            }

            // Gives the type's short name, its message and its stack trace, then each inner
            // exception recursively with the prefix "Inner ".
            var message = string.Format("{0} with Message: {1}", exception.GetType().Name, exception.Message);
            if (!string.IsNullOrEmpty(exception.StackTrace))
            {
                message += Environment.NewLine + exception.StackTrace;
            }

            var innerMessage = FormatException(exception.InnerException);
            if (string.IsNullOrEmpty(innerMessage))
            {
                return message;
            }

            message += Environment.NewLine + "Inner " + innerMessage;
            return message;
        }
    }
}
