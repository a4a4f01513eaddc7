using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using PRIDALIN.Core.Threading;

namespace PRIDALIN.Core.IO
{
    /// <summary>
    /// Class for managing the logging engines and all logging related functionalities
    /// </summary>
    public class LoggingCoordinator : IDisposable, ILoggingCoordinator, ILoggingMessages, ILoggingSeverityProvider, ILoggingConfiguration
    {
        /// <summary>
        /// Handler may be null. The queue is the lock for buffering, and the HandlerData instance
        /// is the lock for calls into the handler.
        /// </summary>
        private class HandlerData
        {
            public ILoggingHandler Handler;
            public Queue<LoggingMessageItem> MessageQueue;
        }

        // compares the handler identifiers
        private class SeveritiesComparer : IComparer<KeyValuePair<string, LoggingSeverity>>
        {
            /// <summary>
            /// Compares two items
            /// </summary>
            /// <param name="x">The first item</param>
            /// <param name="y">The second item</param>
            /// <returns>
            /// Integer less than 0 if the first item is less than the second item
            /// Integer larger than 0 if the first item is larger than the second item
            /// 0 if the two items are the same
            /// </returns>
            public int Compare(KeyValuePair<string, LoggingSeverity> x, KeyValuePair<string, LoggingSeverity> y)
            {
                return String.CompareOrdinal(x.Key, y.Key);
            }
        }

        private const string DefaultConfiguration = "FILE";

        private static volatile LoggingCoordinator instance;

        public LoggingCoordinator()
            : this(true)
        {
        }

        private readonly Dictionary<string, Type> handlerTypes = new Dictionary<string, Type>();
        private readonly HandlerData defaultHandler = new HandlerData();
        private readonly Dictionary<string, HandlerData> moduleHandlers = new Dictionary<string, HandlerData>();

        private readonly ModuleSeverities moduleSeverities = new ModuleSeverities();

        /// <summary>
        /// Guards moduleHandlers, handlerTypes, KnownModules and BufferThread.
        /// </summary>
        private ReaderWriterSpinLock resourceLock;
        private string processIdDec;
        private string processIdHex;
        private string processName;
        private TimeSpan bufferThreadTimeout = new TimeSpan(0, 0, 10);
        /// <summary>
        /// -1 means the periodic flush takes every buffered item.
        /// </summary>
        private int bufferThreadMaxCount = -1;

        internal ManualResetEvent BufferThreadTerminate { get; } = new ManualResetEvent(false);

        internal LoggingCoordinator(bool initializeDefaultHandler)
        {
            handlerTypes[DefaultConfiguration] = typeof(LoggingFileHandler);

            // With false, the default HandlerData has a queue but no handler. Messages for it are
            // only buffered, and Flush returns at once.
            if (initializeDefaultHandler)
            {
                defaultHandler.Handler = InstantiateHandler(DefaultConfiguration);
            }

            defaultHandler.MessageQueue = new Queue<LoggingMessageItem>();

            KnownModules = new List<string>();

            DeliverMessageDirectly = true;
            MessageBufferSize = 100000;

            // Disposal on process exit stops the flush thread and writes out whatever is still
            // buffered.
            AppDomain.CurrentDomain.ProcessExit += CurrentDomainProcessExit;
        }

        /// <summary>
        /// Gets the instance of the logging coordinator
        /// </summary>
        public static LoggingCoordinator Instance
        {
            // Creates a coordinator with the default FILE handler on first access when none has
            // been set.
            get
            {
                if (instance != null)
                {
                    return instance;
                }

                instance = new LoggingCoordinator();

                return instance;
            }
            set
            {
                instance = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether messages are delivered to file directly
        /// </summary>
        public bool DeliverMessageDirectly { get; set; }


        /// <summary>
        /// Gets or sets the buffer size of the global message buffer
        /// </summary>
        [DefaultValue(100000)]
        public long MessageBufferSize { get; set; }

        /// <summary>
        /// Gets or sets the identifier template
        /// </summary>
        public string IdentifierTemplate { get; set; }

        /// <summary>
        /// Gets the currently set severity
        /// </summary>
        public List<KeyValuePair<string, LoggingSeverity>> Severities
        {
            get
            {
                // The default severity is listed under the empty key. Ordinal sorting puts it
                // first.
                var severities = new List<KeyValuePair<string, LoggingSeverity>> { new KeyValuePair<string, LoggingSeverity>(string.Empty, moduleSeverities.DefaultSeverity) };
                foreach (var pair in moduleSeverities.Severities)
                {
                    severities.Add(pair);
                }

                severities.Sort(new SeveritiesComparer());

                return severities;
            }
        }

        /// <summary>
        /// Gets all currently known module identifiers
        /// </summary>
        public List<string> KnownModules { get; }

        internal Thread BufferThread { get; private set; }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Logs a status message
        /// </summary>
        /// <param name="module">The module issuing the message</param>
        /// <param name="message">The message to log</param>
        /// <param name="parameters">Optional parameters for the message</param>
        public void WriteStatus(string module, string message, params object[] parameters)
        {
            UpdateKnownModules(module);
            // Status messages use LoggingSeverity.Nothing and skip the severity filter, so they
            // are always queued.
            QueueMessage(module, LoggingSeverity.Nothing, null, message, parameters);
        }


        /// <summary>
        /// Logs a message
        /// </summary>
        /// <param name="module">The module issuing the message</param>
        /// <param name="severity">The severity of the message</param>
        /// <param name="message">The message to log</param>
        /// <param name="parameters">Optional parameters for the message</param>
        public void WriteMessage(string module, LoggingSeverity severity, string message, params object[] parameters)
        {
            UpdateKnownModules(module);
            if (!ModuleHasActivatedSeverity(module, severity))
            {
                return;
            }

            QueueMessage(module, severity, null, message, parameters);
        }


        /// <summary>
        /// Log an exception
        /// </summary>
        /// <param name="module">The module issuing the exception</param>
        /// <param name="severity">The severity of the message</param>
        /// <param name="exception">The exception to log</param>
        /// <param name="message">The message to log</param>
        /// <param name="parameters">Optional parameters for the message</param>
        public void WriteMessage(string module, LoggingSeverity severity, Exception exception, string message, params object[] parameters)
        {
            UpdateKnownModules(module);
            if (!ModuleHasActivatedSeverity(module, severity))
            {
                return;
            }

            QueueMessage(module, severity, exception, message, parameters);
        }

        /// <summary>
        /// Logs a message item
        /// </summary>
        /// <param name="item">The item to log</param>
        public void WriteMessageItem(LoggingMessageItem item)
        {
            UpdateKnownModules(item.Module);
            if (!ModuleHasActivatedSeverity(item.Module, item.Severity))
            {
                return;
            }

            QueueMessage(item);
        }

        /// <summary>
        /// Flushes the message queues
        /// </summary>
        /// <param name="maxCount">The maximum number of messages to process</param>
        public void Flush(int maxCount = -1)
        {
            // Without a default handler this returns before the module queues are visited, so
            // module handlers are not flushed here either.
            if (defaultHandler.Handler == null)
            {
                return;
            }

            Queue<LoggingMessageItem> currentQueue;
            // Only the split runs under the queue lock. Writers can keep queueing while the
            // handler writes, and their items end up behind the merged-back remainder.
            lock (defaultHandler.MessageQueue)
            {
                currentQueue = SplitQueue(defaultHandler.MessageQueue, maxCount);
            }

            lock (defaultHandler)
            {
                // Passing true asks the handler to process the batch. Whatever it leaves in
                // currentQueue is merged back below, so nothing it skipped is lost.
                defaultHandler.Handler.FlushMessages(currentQueue, true);
            }

            if (currentQueue.Count > 0)
            {
                lock (defaultHandler.MessageQueue)
                {
                    MergeQueue(defaultHandler.MessageQueue, currentQueue);
                }
            }

            try
            {
                resourceLock.EnterReadLock();
                foreach (var pair in moduleHandlers)
                {
                    Queue<LoggingMessageItem> queue = pair.Value.MessageQueue;
                    lock (queue)
                    {
                        currentQueue = SplitQueue(queue, maxCount);
                    }

                    if (pair.Value.Handler != null)
                    {
                        lock (pair.Value)
                        {
                            pair.Value.Handler.FlushMessages(currentQueue, true);
                        }
                    }
                    if (currentQueue.Count > 0)
                    {
                        lock (queue)
                        {
                            MergeQueue(queue, currentQueue);
                        }
                    }
                }
            }
            finally
            {
                resourceLock.ExitReadLockValidate();
            }
        }

        /// <summary>
        /// Sets the severity of a module
        /// </summary>
        /// <param name="module">The module to update</param>
        /// <param name="severity">The severity to set</param>
        public void SetSeverity(string module, LoggingSeverity severity)
        {
            moduleSeverities.SetSeverity(module, severity);
        }


        /// <summary>
        /// Sets the severity of a module
        /// </summary>
        /// <param name="module">The module to update</param>
        /// <param name="severity">The severity to set</param>
        public void SetSeverity(string module, string severity)
        {
            moduleSeverities.SetSeverity(module, severity);
        }

        /// <summary>
        /// Resets the severity of a module to the default
        /// </summary>
        /// <param name="module">The module to update</param>
        public void ResetSeverity(string module)
        {
            moduleSeverities.ResetSeverity(module);
        }

        /// <summary>
        /// Gets the severity set for a module
        /// </summary>
        /// <param name="module">The module to check</param>
        /// <returns>The severity</returns>
        public LoggingSeverity GetSeverity(string module)
        {
            UpdateKnownModules(module);
            return moduleSeverities.GetSeverity(module);
        }

        /// <summary>
        /// Sets the handler to use for a module
        /// </summary>
        /// <param name="module">The module to change the configuration for</param>
        /// <param name="configuration">The configuration to set</param>
        /// <returns>True, if the new configuration can be used</returns>
        public bool SetConfiguration(string module, string configuration)
        {
            // Unknown handler identifiers throw from InstantiateHandler. False means only that the
            // handler rejected its configuration.
            ILoggingHandler handlerInstance = InstantiateHandler(configuration.Trim());
            if (handlerInstance == null)
            {
                return false;
            }

            SetHandler(module, handlerInstance);
            return true;
        }


        /// <summary>
        /// Gets the currently used configuration
        /// </summary>
        /// <param name="module">The module to get the configuration for</param>
        /// <returns>The configuration</returns>
        public string GetConfiguration(string module)
        {
            ILoggingHandler handler = GetHandlerData(module).Handler;
            ILoggingSink ls = handler as ILoggingSink;
            if (ls == null)
            {
                // Only handlers that implement ILoggingSink can report their configuration.
                throw new NotSupportedException($"The handler for '{module}' of type '{handler.GetType().FullName}' does not provide current configuration.");
            }

            return ls.GetConfiguration();
        }

        /// <summary>
        /// Sets the handler for a module
        /// </summary>
        /// <param name="module">The module to get the handler for</param>
        /// <param name="handler">The handler</param>
        public void SetHandler(string module, ILoggingHandler handler)
        {
            try
            {
                resourceLock.EnterWriteLock();
                // A null or empty module replaces the default handler. The old one is disposed
                // without a flush, and its buffered queue stays in place for the new handler.
                if (string.IsNullOrEmpty(module))
                {
                    lock (defaultHandler)
                    {
                        if (defaultHandler.Handler != null)
                        {
                            (defaultHandler.Handler as IDisposable)?.Dispose();
                        }

                        defaultHandler.Handler = handler;
                    }
                    return;
                }

                HandlerData handlerData;
                if (moduleHandlers.TryGetValue(module, out handlerData))
                {
                    if (handlerData.Handler != null)
                    {
                        lock (handlerData.MessageQueue)
                        lock (handlerData)
                        {
                            // Buffered messages go to the outgoing handler before it is disposed.
                            // The queue object is reused by the new handler.
                            handlerData.Handler.FlushMessages(handlerData.MessageQueue, true);
                        }
                        (handlerData.Handler as IDisposable)?.Dispose();
                    }
                }
                else
                {
                    handlerData = new HandlerData {MessageQueue = new Queue<LoggingMessageItem>()};
                }

                handlerData.Handler = handler;
                moduleHandlers[module] = handlerData;
            }
            finally
            {
                resourceLock.ExitWriteLockValidate();
            }
        }

        /// <summary>
        /// Registers a new handler type
        /// </summary>
        /// <param name="identifier">The identifier for the handle to register</param>
        /// <param name="handlerType">The type for the handler to register</param>
        public void RegisterHandler(string identifier, Type handlerType)
        {
            string typeName = typeof(ILoggingHandler).FullName;
            if (string.IsNullOrEmpty(typeName))
            {
                throw new InvalidOperationException("unable to determine name of ILoggingHandler");
            }

            // The interface is looked up by full name; a type with the same identifier replaces
            // the earlier registration.
            if (handlerType.GetInterface(typeName, false) == null)
            {
                throw new ArgumentException("handlerType must derive from ILoggingHandler", nameof(handlerType));
            }

            try
            {
                resourceLock.EnterWriteLock();
                handlerTypes[identifier] = handlerType;
            }
            finally
            {
                resourceLock.ExitWriteLockValidate();
            }
        }

        /// <summary>
        /// Starts the buffer flush thread
        /// </summary>
        public void StartBufferFlushThread(TimeSpan timeout, int maxCount)
        {
            // These fields are stored even when the thread already runs. A running thread reads
            // them on each cycle, so the new values take effect on its next wait.
            bufferThreadTimeout = timeout;
            bufferThreadMaxCount = maxCount;

            try
            {
                resourceLock.EnterWriteLock();
                if (BufferThread != null)
                {
                    return;
                }

                BufferThread = new Thread(BufferFlushThreadFunction)
                {
                    Name = "LoggingCoordinator.BufferFlushThread",
                    IsBackground = true
                };
                BufferThread.Start();
            }
            finally
            {
                resourceLock.ExitWriteLockValidate();
            }
        }


        /// <summary>
        /// Starts the buffer flush thread
        /// </summary>
        public void StartBufferFlushThread(int maxCount)
        {
            StartBufferFlushThread(new TimeSpan(0, 0, 10), maxCount);
        }


        /// <summary>
        /// Starts the buffer flush thread
        /// </summary>
        public void StartBufferFlushThread(TimeSpan timeout)
        {
            StartBufferFlushThread(timeout, -1);
        }

        /// <summary>
        /// Starts the buffer flush thread
        /// </summary>
        public void StartBufferFlushThread()
        {
            StartBufferFlushThread(new TimeSpan(0, 0, 10), -1);
        }

        /// <summary>
        /// Stops the buffer flush thread
        /// </summary>
        public void StopBufferFlushThread()
        {
            try
            {
                resourceLock.EnterWriteLock();
                if (BufferThread == null)
                {
                    return;
                }

                BufferThreadTerminate.Set();
                // The write lock is released before Join because the flush thread's Flush takes
                // the read lock on the same spin lock; holding the write lock through Join would
                // leave the thread unable to finish its current pass.
                resourceLock.ExitWriteLockValidate();
                BufferThread.Join();
                BufferThread = null;
            }
            finally
            {
                resourceLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Release unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The thread is stopped first so the final full Flush does not run alongside a
                // periodic one.
                StopBufferFlushThread();

                Flush();
            }
        }

        /// <summary>
        /// Moves up to maxCount items off the front of the queue; -1 means no limit and 0 moves
        /// nothing. Example: 5 items with maxCount 3 move 3 and leave 2. The caller must hold the
        /// queue's lock.
        /// </summary>
        private static Queue<LoggingMessageItem> SplitQueue(Queue<LoggingMessageItem> queue, int maxCount)
        {
            Queue<LoggingMessageItem> currentQueue = new Queue<LoggingMessageItem>();
            for (int i = 0; maxCount == -1 || i < maxCount; ++i)
            {
                if (queue.Count == 0)
                {
                    break;
                }

                currentQueue.Enqueue(queue.Dequeue());
            }
            return currentQueue;
        }

        /// <summary>
        /// Puts items the handler left unprocessed back at the head of the queue, ahead of anything
        /// queued while the lock was released, so the original order holds. Example: pending [a, b]
        /// and queue [c] give [a, b, c]. Empty pending input leaves the queue untouched.
        /// </summary>
        private static void MergeQueue(Queue<LoggingMessageItem> queue, Queue<LoggingMessageItem> pendingItems)
        {
            if (pendingItems.Count <= 0)
            {
                return;
            }

            // we move all datamembers from our current queue to a array, since we want
            // to fetch from the first one first. Dumping the null queue dequeues the
            // last inserted item again.
            LoggingMessageItem[] queuedItems = queue.ToArray();
            queue.Clear();

            foreach (LoggingMessageItem item in pendingItems)
            {
                queue.Enqueue(item);
            }

            foreach (LoggingMessageItem item in queuedItems)
            {
                queue.Enqueue(item);
            }
        }

        private void CurrentDomainProcessExit(object sender, EventArgs args)
        {
            Dispose();
        }

        private void BufferFlushThreadFunction()
        {
            while (true)
            {
                // A signal ends the loop; Reset clears the event so a later StartBufferFlushThread
                // gets a thread that waits again. A timeout means a flush of at most
                // bufferThreadMaxCount items, where -1 means all.
                if (BufferThreadTerminate.WaitOne(bufferThreadTimeout))
                {
                    BufferThreadTerminate.Reset();
                    break;
                }

                Flush(bufferThreadMaxCount);
            }
        }

        private bool ModuleHasActivatedSeverity(string module, LoggingSeverity severity)
        {
            // GetSeverity also records the module in KnownModules.
            LoggingSeverity configuredSeverity = GetSeverity(module);
            // A message passes when its severity value is not greater than the module's configured
            // value.
            return severity <= configuredSeverity;
        }

        private void QueueMessage(string module, LoggingSeverity severity, Exception exception, string message, object[] parameters)
        {
            LoggingMessageItem item = new LoggingMessageItem
            {
                Module = module,
                Severity = severity,
                Exception = exception,
                Message = message,
                Parameters = parameters,
            };

            QueueMessage(item);
        }

        private void QueueMessage(LoggingMessageItem item)
        {
            // Messages without a module are filed under "---". UpdateKnownModules ignores that
            // name.
            if (string.IsNullOrEmpty(item.Module))
            {
                item.Module = "---";
            }

            HandlerData handlerData = GetHandlerData(item.Module);

            // The template is applied only when the item has no identifier yet. Items handed in
            // through WriteMessageItem keep their own.
            if (!string.IsNullOrEmpty(IdentifierTemplate) && string.IsNullOrEmpty(item.Identifier))
            {
                // Process name and ids are read once and cached. An empty processName marks them
                // as not yet read.
                if (string.IsNullOrEmpty(processName))
                {
                    Process thisProcess = Process.GetCurrentProcess();
                    processName = thisProcess.ProcessName;
                    processIdDec = thisProcess.Id.ToString(CultureInfo.InvariantCulture);
                    processIdHex = "0x" + thisProcess.Id.ToString("x");
                }

                // $PI becomes the decimal process id and $PX becomes the hex one. Example: pid
                // 1234 gives "1234" and "0x4d2".
                item.Identifier = IdentifierTemplate.Replace("$PI", processIdDec)
                    .Replace("$PX", processIdHex)
                    .Replace("$PN", processName);

                // Both thread tokens start with "$T", so this check avoids the thread lookup when
                // the template has neither. Thread 7 gives "M7" for $TI and "M0x7" for $TX.
                if (item.Identifier.Contains("$T"))
                {
                    int managedThreadId = Thread.CurrentThread.ManagedThreadId;
                    item.Identifier = item.Identifier.Replace("$TI", "M" + managedThreadId.ToString(CultureInfo.InvariantCulture))
                                                     .Replace("$TX", "M0x" + managedThreadId.ToString("x"));
                }
            }

            lock (handlerData.MessageQueue)
            {
                // The cap applies to each handler queue separately. When a queue reaches it
                // (100000 by default), every buffered item is dropped, and so is the incoming one.
                // The queue is left holding a single notice that has no module.
                if (handlerData.MessageQueue.Count >= MessageBufferSize)
                {
                    handlerData.MessageQueue.Clear();

                    LoggingMessageItem message = new LoggingMessageItem
                    {
                                                     Severity = LoggingSeverity.Nothing,
                                                     Message = "max queue count ({0}) reached - reset",
                                                     Parameters = new object[] { MessageBufferSize }
                                                 };

                    handlerData.MessageQueue.Enqueue(message);
                }
                else
                {
                    handlerData.MessageQueue.Enqueue(item);
                }

                if (DeliverMessageDirectly)
                {
                    if (handlerData.Handler != null)
                    {
                        lock (handlerData)
                        {
                            // This runs with both the queue lock and the HandlerData lock held. It
                            // is the same order SetHandler uses, so a handler is only ever called
                            // by one thread at a time.
                            handlerData.Handler.FlushMessages(handlerData.MessageQueue, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a module to the handler of its longest dotted prefix that has one, falling back
        /// to the default HandlerData. It never returns null.
        /// </summary>
        private HandlerData GetHandlerData(string module)
        {
            HandlerData handlerData;

            // lookup a handler for this module if we have one
            while (true)
            {
                bool result;
                try
                {
                    resourceLock.EnterReadLock();
                    result = moduleHandlers.TryGetValue(module, out handlerData);
                }
                finally
                {
                    resourceLock.ExitReadLockValidate();
                }

                if (result)
                {
                    break;
                }

                // remove the last module component of lop and look for another
                // match of "AppD.Logging.RoyaleBallroom" we would first look for
                // AppD.Logging then for AppD, then finally default to default.
                int sepIndex = module.LastIndexOf('.');
                if (sepIndex < 0)
                {
                    // ok we don't have further seps left that we can use.
                    break;
                }

                module = module.Substring(0, sepIndex);
            }

            // TryGetValue sets the out value to null on a miss, so null here means no prefix
            // matched.
            if (handlerData == null)
            {
                // use the default instance.
                handlerData = defaultHandler;
            }

            return handlerData;
        }

        private void UpdateKnownModules(string module)
        {
            if (string.IsNullOrEmpty(module) || module == "---")
            {
                return;
            }

            try
            {
                resourceLock.EnterReadLock();
                if (KnownModules.Contains(module))
                {
                    return;
                }
            }
            finally
            {
                resourceLock.ExitReadLockValidate();
            }

            resourceLock.EnterWriteLock();
            try
            {
                KnownModules.Add(module);
            }
            finally
            {
                resourceLock.ExitWriteLockValidate();
            }
        }

        /// <summary>
        /// Splits "ID:rest" at the first colon; for example, "FILE:x" gives identifier "FILE" and
        /// config "x". With no colon, or a colon at index 0, the whole string is the identifier and
        /// config is empty. An unknown identifier throws. A handler that rejects its config yields
        /// null.
        /// </summary>
        private ILoggingHandler InstantiateHandler(string configuration)
        {
            string identifier = configuration;
            int firstDoubleColonIndex = configuration.IndexOf(":", StringComparison.Ordinal);
            if (firstDoubleColonIndex > 0)
            {
                identifier = configuration.Substring(0, firstDoubleColonIndex);
            }

            Type type;
            try
            {
                resourceLock.EnterReadLock();
                if (!handlerTypes.TryGetValue(identifier, out type))
                {
                    throw new InvalidOperationException("unknown handler type " + identifier);
                }
            }
            finally
            {
                resourceLock.ExitReadLockValidate();
            }

            ILoggingHandler handlerInstance = Activator.CreateInstance(type) as ILoggingHandler;
            if (handlerInstance == null)
            {
                throw new InvalidOperationException($"handler {identifier} could not be activated");
            }

            string config = string.Empty;
            if (firstDoubleColonIndex > 0)
            {
                config = configuration.Substring(firstDoubleColonIndex + 1);
            }

            // ILoggingSink.SetConfiguration takes precedence; Configure is used only for handlers
            // that are not sinks.
            var ls = handlerInstance as ILoggingSink;
            if (ls != null)
            {
                return ls.SetConfiguration(config) ? handlerInstance : null;
            }

            return handlerInstance.Configure(config) ? handlerInstance : null;
        }
    }
}
