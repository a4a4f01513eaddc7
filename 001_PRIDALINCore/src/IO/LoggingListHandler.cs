/*
 * Collects logging messages in memory: FlushMessages moves queued messages into a list exposed by
 * CurrentItems, while the configuration methods accept any string and keep nothing.
 */
using System.Collections.Generic;

namespace PRIDALIN.Core.IO
{
    public class LoggingListHandler : ILoggingSink, ILoggingHandler
    {
        public const string HandlerTypeName = "LIST";
        private readonly List<LoggingMessageItem> items = new List<LoggingMessageItem>();

        /// <summary>
        /// Returns the live list rather than a copy, so callers see later flushes and can change
        /// its contents.
        /// </summary>
        public List<LoggingMessageItem> CurrentItems
        {
            get { return items; }
        }
        
        #region ILoggingHandler Members

        public bool Configure(string configuration)
        {
            return SetConfiguration(configuration);
        }

        public bool SetConfiguration(string configuration)
        {
            // Reports success for any input, null included, because the string is never read.
            return true;
        }

        public string GetConfiguration()
        {
            return string.Empty;
        }

        public void FlushMessages(Queue<LoggingMessageItem> newItems, bool forceFlush)
        {
            // Empties the caller's queue in dequeue order and ignores forceFlush, so every flush
            // moves all pending messages.
            while (newItems.Count > 0)
            {
                items.Add(newItems.Dequeue());
            }
        }

        #endregion
    }
}
