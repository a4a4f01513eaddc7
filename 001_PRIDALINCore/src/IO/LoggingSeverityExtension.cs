/*
 * Converts between LoggingSeverity values and three-character codes. User severities use ERR, WRN
 * and MSG, and software severities use codes starting with S. When parsing, either the code or the
 * enum member name is accepted.
 */
namespace PRIDALIN.Core.IO {
    using System;

    internal static class LoggingSeverityExtension {
        /// <summary>
        /// This is a plain static method, not an extension method, so it is called as
        /// LoggingSeverityExtension.ToString(severity). Values outside the listed members yield
        /// "???".
        /// </summary>
        internal static string ToString(LoggingSeverity severity) {
            switch (severity) {
                case LoggingSeverity.UserError:
                    return "ERR";
                case LoggingSeverity.UserWarning:
                    return "WRN";
                case LoggingSeverity.UserMessage:
                    return "MSG";
                case LoggingSeverity.SoftwareError:
                    return "SER";
                case LoggingSeverity.SoftwareWarning:
                    return "SWN";
                case LoggingSeverity.SoftwareMessage:
                    return "SMG";
                case LoggingSeverity.SoftwareTracing:
                    return "STC";
                case LoggingSeverity.SoftwareTiming:
                    return "STM";
                case LoggingSeverity.Nothing:
                    return "---";
                default:
                    return "???";
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive. Any other text, including null and the "???" that
        /// ToString produces for unlisted values, throws ArgumentException, so only the listed
        /// members round-trip.
        /// </summary>
        internal static LoggingSeverity FromString(string severity) {
            switch (severity) {
                case "ERR":
                case "UserError":
                    return LoggingSeverity.UserError;
                case "WRN":
                case "UserWarning":
                    return LoggingSeverity.UserWarning;
                case "MSG":
                case "UserMessage":
                    return LoggingSeverity.UserMessage;
                case "SER":
                case "SoftwareError":
                    return LoggingSeverity.SoftwareError;
                case "SWN":
                case "SoftwareWarning":
                    return LoggingSeverity.SoftwareWarning;
                case "SMG":
                case "SoftwareMessage":
                    return LoggingSeverity.SoftwareMessage;
                case "STC":
                case "SoftwareTracing":
                    return LoggingSeverity.SoftwareTracing;
                case "STM":
                case "SoftwareTiming":
                    return LoggingSeverity.SoftwareTiming;
                case "---":
                case "Nothing":
                    return LoggingSeverity.Nothing;
                default:
                    throw new ArgumentException("unknown Severity " + severity, "severity");
            }
        }
    }
}
