/*
 * Contract for logging outputs, which receive queued message items in batches; string
 * configuration is deprecated.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using PRIDALIN.Core;

namespace PRIDALIN.Core.IO
{
    public interface ILoggingHandler
    {
        [Obsolete("This interface is obsolete because of inconsistent configuration. Please use ILoggingSink instead. Just redirect to SetConfigurationin the implementation of this method.")]
        bool Configure(string configuration);

        /// <summary>
        /// Items arrive as a queue, so they can be dequeued in arrival order.
        /// </summary>
        void FlushMessages(Queue<LoggingMessageItem> items, bool forceFlush);
    }



}
