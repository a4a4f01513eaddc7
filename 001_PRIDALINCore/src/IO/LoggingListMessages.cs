namespace PRIDALIN.Core.IO
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Defines a logging message handler that stores the messages in memory.
    /// </summary>
    /// <remarks>
    /// This logging message and can be used e.g. for offline tests without changes
    /// regarding how the logger is used.
    /// </remarks>
    public class LoggingListMessages : ILoggingMessages, ILoggingSeverityProvider
    {
        /// <summary>
        /// Gets the list of current messages
        /// </summary>
        public IEnumerable<LoggingMessageItem> CurrentMessages
        {
            get
            {
                // Returns the live concurrent queue; enumerating it works on a snapshot, so it
                // stays safe while messages are being written.
                return messages;
            }
        }

        /// <summary>
        /// Gets the list of severities that are handled distinctly from the
        /// default severity.
        /// Returns an empty list if no distinct severity has been defined.
        /// </summary>
        public List<KeyValuePair<string, LoggingSeverity>> Severities { get; } = new List<KeyValuePair<string, LoggingSeverity>>();

        /// <summary>
        /// Gets the current stored messages.
        /// <para>
        /// Warning: The content of the list may change over time. <c>Not</c> thread-persistent!
        /// </para>
        /// </summary>
        [Obsolete(@"The internal list should not be accessed directly. Please use Enumeration 'CurrentMessages' instead.")]
        public List<LoggingMessageItem> CurrentItems
        {
            get
            {
                // Returns a copy, so changes to the list do not reach the stored messages.
                return messages.ToList();
            }
        }

        /// <summary>
        /// Writes the specified message for logging.
        /// </summary>
        /// <param name="module">The affected software module.
        /// If empty, the entire software is affected.
        /// </param>
        /// <param name="message">Message string.
        /// <para>
        /// May have 0..N placeholder strings embedded in the form {x} for index x>=0
        /// and x &lt; parameters.Count
        /// </para>
        /// </param>
        /// <param name="parameters">Optional parameters to embedd in message string.
        /// <para>
        /// For each placeholder of the form {x} the value is embedded in
        /// message into the position of the placeholder.
        /// </para>
        /// </param>
        public void WriteStatus(string module, string message, params object[] parameters)
        {
            this.messages.Enqueue(new LoggingMessageItem()
            {
                Module = module,
                Severity = LoggingSeverity.Nothing,
                Message = message,
                Parameters = parameters,
                Timestamp = DateTime.Now,
            });
        }

        /// <summary>
        /// Writes the specified message for logging.
        /// </summary>
        /// <param name="module">The affected software module.
        /// If empty, the entire software is affected.
        /// </param>
        /// <param name="severity">The severity, must be specified for every logging message.
        /// Logging items will only be logged by a logging handler if they are at least as severe
        /// as the configured minimum severity for a corresponding handler.
        /// </param>
        /// <param name="message">Message string.
        /// <para>
        /// May have 0..N placeholder strings in the form {x} for index x>=0
        /// and x &lt; parameters.Count
        /// </para>
        /// </param>
        /// <param name="parameters">Optional parameters to embedd in message string.
        /// <para>
        /// For each placeholder of the form {x} the value is embedded in
        /// message into the position of the placeholder.
        /// </para>
        /// </param>
        public void WriteMessage(string module, LoggingSeverity severity, string message, params object[] parameters)
        {
            this.messages.Enqueue(new LoggingMessageItem()
            {
                Module = module,
                Severity = severity,
                Message = message,
                Parameters = parameters,
                Timestamp = DateTime.Now,
            });
        }

        /// <summary>
        /// Writes the specified message for logging.
        /// </summary>
        /// <param name="module">The affected software module.
        /// If empty, the entire software is affected.
        /// </param>
        /// <param name="severity">The severity, must be specified for every logging message.
        /// Logging items will only be logged by a logging handler if they are at least as severe
        /// as the configured minimum severity for a corresponding handler.
        /// </param>
        /// <param name="exception">The logging message causing exception.</param>
        /// <param name="message">Message string.
        /// <para>
        /// May have 0..N placeholder strings in the form {x} for index x>=0
        /// and x &lt; parameters.Count
        /// </para>
        /// </param>
        /// <param name="parameters">Optional parameters to embedd in message string.
        /// <para>
        /// For each placeholder of the form {x} the value is embedded in
        /// message into the position of the placeholder.
        /// </para>
        /// </param>
        public void WriteMessage(string module, LoggingSeverity severity, Exception exception, string message, params object[] parameters)
        {
            this.messages.Enqueue(new LoggingMessageItem()
            {
                Module = module,
                Severity = severity,
                Message = message,
                Parameters = parameters,
                Exception = exception,
                Timestamp = DateTime.Now,
            });
        }

        /// <summary>
        /// Writes the specified message for logging.
        /// </summary>
        /// <param name="item">The logging message item.</param>
        public void WriteMessageItem(LoggingMessageItem item)
        {
            this.messages.Enqueue(item);
        }

        /// <summary>
        /// Does nothing; the messages stay in memory.
        /// </summary>
        /// <param name="maxCount">No effect</param>
        public void Flush(int maxCount = -1)
        {
        }

        /// <summary>
        /// Gets the severity for the given module.
        /// </summary>
        /// <param name="module">The affected module. Has no effect.</param>
        /// <returns>
        /// Always <see cref="LoggingSeverity.SoftwareTiming"/>.
        /// </returns>
        public LoggingSeverity GetSeverity(string module)
        {
            // Returns a fixed level for every module, so the caller's severity filter never
            // depends on the module.
            return LoggingSeverity.SoftwareTiming;
        }

        /// <summary>
        /// Clear all messages and state.
        /// </summary>
        public void ClearMessages()
        {
            // Count and TryDequeue are separate calls, so messages written by other threads during
            // the loop may also be removed.
            while (messages.Count > 0)
            {
                messages.TryDequeue(out _);
            }
        }

        /// <summary>
        /// For internal use only: the main message container
        /// </summary>
        private readonly ConcurrentQueue<LoggingMessageItem> messages = new ConcurrentQueue<LoggingMessageItem>();
    }
}
