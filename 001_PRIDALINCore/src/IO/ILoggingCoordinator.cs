using System;
using System.Collections.Generic;

namespace PRIDALIN.Core.IO
{
    /// <summary>
    /// Single entry point for writing, filtering and configuring, joining the message, severity and
    /// configuration contracts. GetSeverity is declared in two of the joined interfaces with the
    /// same signature, so one implementation satisfies both.
    /// </summary>
    public interface ILoggingCoordinator : ILoggingMessages , ILoggingSeverityProvider, ILoggingConfiguration
    {
        /// <summary>
        /// When true, messages are directly send to the message handler for the given module.
        /// The performance is worse when messages are directly send, then they flushed in 
        /// a buffer and sent from a flush thread if active.
        /// </summary>
        bool DeliverMessageDirectly
        {
            // Switching to true skips the coordinator buffer, so the flush thread has nothing to
            // deliver for new messages.
            get;
            set;
        }

        /// <summary>
        /// Impacts memory consumption. Zero or less number of messages is unlimited;
        /// greater than 0 sets the number of message items in the coordinator buffer.
        /// </summary>
        long MessageBufferSize
        {
            // Zero or negative means no limit, so memory grows with the message rate when the
            // flush thread falls behind.
            get;
            set;
        }

        /// <summary>
        /// Number of characters assigned to format identifier according to guide lines in Message class.
        /// </summary>
        string IdentifierTemplate 
        {
            get;
            set;
        }

        /// <summary>
        /// When signal is raised read number of messages from coordinator. Then send to output.
        /// </summary>
        /// <param name="timeout"></param>
        void StartBufferFlushThread(TimeSpan timeout, int maxCount);
        /// <summary>
        /// When signal is raised read number of messages from coordinator. Then send to output.
        /// </summary>
        void StartBufferFlushThread(int maxCount);
        /// <summary>
        /// When signal is raised read number of messages from coordinator. Then send to output.
        /// </summary>
        /// <param name="timeout"></param>
        void StartBufferFlushThread(TimeSpan timeout);
        /// <summary>
        /// When signal is raised read number of messages from coordinator. Then send to output.
        /// </summary>
        void StartBufferFlushThread();
        /// <summary>
        /// Stops the buffer flush thread.
        /// </summary>
        void StopBufferFlushThread();

        /// <summary>
        /// Returns a List, so callers can change the collection they receive; treat it as a
        /// snapshot of the modules known so far.
        /// </summary>
        List<string> KnownModules
        {
            get;
        }
    }
}
