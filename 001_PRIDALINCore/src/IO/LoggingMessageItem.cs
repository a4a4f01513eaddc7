using System;
using System.Diagnostics;

namespace PRIDALIN.Core.IO
{
    /// <summary>
    /// Defines a logging message item that is used by the logging functions.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class LoggingMessageItem
    {
        /// <summary>
        /// Timestamp in local time
        /// </summary>
        public DateTime Timestamp;

        /// <summary>
        /// Severity of the message
        /// </summary>
        public LoggingSeverity Severity;

        /// <summary>
        /// Module of the message
        /// </summary>
        public string Module;

        /// <summary>
        /// Identifier of the message
        /// </summary>
        public string Identifier;

        /// <summary>
        /// Logging message string; may contains '{X}' substitutes filled from Parameters,
        /// where X = index of Parameters entry.
        /// </summary>
        public string Message;

        /// <summary>
        /// Optional parameter list passed with message. <see cref="Message"/> may contain subsitute '{X}' inside the string.
        /// Index x is used to find the right parameter in this array and substitute the value into the message string.
        /// </summary>
        public object[] Parameters;

        /// <summary>
        /// Optional exception passed with message.
        /// </summary>
        public Exception Exception;

        /// <summary>
        /// Instantiates an empty LoggingMessageItem with timestamp on current time and severity = "Trace"
        /// </summary>
        public LoggingMessageItem()
        {
            // Local time; the file handler converts it to UTC only when the time format ends in Z.
            Timestamp = DateTime.Now;
            Severity = LoggingSeverity.SoftwareTracing;
        }

        /// <summary>
        /// The string to display in Debugger Watches
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal string DebuggerDisplay
        {
            get
            {
                if (Parameters == null || Parameters.Length == 0)
                {
                    return Message;
                }

                // Throws FormatException if the placeholders do not match the parameters; the
                // debugger then shows the error instead of the text.
                return string.Format(Message, Parameters);
            }
        }
    }
}
