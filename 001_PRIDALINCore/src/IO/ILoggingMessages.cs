using System;

namespace PRIDALIN.Core.IO
{
    /// <summary>
    /// The write methods filter each message against the module's severity from GetSeverity before
    /// handing it on.
    /// </summary>
    public interface ILoggingMessages : ILoggingSeverityProvider
    {
        /// <summary>
        /// Status messages are written to the Debug output. If a debugger is attached after
        /// configuration, the status message can appear. The are relevant just to our team and library.
        /// </summary>
        void WriteStatus(string module, string message , params object [] parameters);
        
        /// <summary>
        /// Write a message based on module, severity and format. Pass parts of the message
        /// as a sequential number of parameters.
        /// </summary>
        void WriteMessage(string module, LoggingSeverity severity, string message, params object[] parameters);

        /// <summary>
        /// Write an exception.
        /// </summary>
        void WriteMessage(string module, LoggingSeverity severity, Exception exception, string message, params object [] parameters);

        /// <summary>
        /// Write any logging item as created by overloaded WriteMessage/WriteException methods or using a certian LoggingMessageItem implementation.
        /// </summary>
        void WriteMessageItem(LoggingMessageItem item);

        /// <summary>
        /// Flush all messages now, either to a thread or to a final output sink/stream.
        /// The number of messages to flush can be configured.
        /// </summary>
        void Flush(int maxCount = -1);

        /// <summary>
        /// Get the severity for a module. This is only a number. This number is used
        /// in the WriteMessage method to determine to filter out certain messages.
        /// </summary>
        LoggingSeverity GetSeverity(string module);


    }
}
