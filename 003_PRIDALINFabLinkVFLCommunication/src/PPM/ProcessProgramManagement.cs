using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.VFLCommunication.Messaging;

namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
    /// <summary>
    /// Client- and server-side handling of the 'Process Program Management' SECS messages used in FabLink.
    /// </summary>
    public class ProcessProgramManagement : IProcessProgramManagement, IDisposable
    {
        /// <summary>
        /// Placeholder used in log text when a request or its program name is null, so logging
        /// never throws on missing input.
        /// </summary>
        private const string Null = "<null>";
        /// <summary>
        /// Source name passed with every log entry written by this class, keeping its entries apart
        /// from other components sharing the logger.
        /// </summary>
        private const string LoggerIdentity = "VFLCommClient.PPM";

        private readonly IMessageProvider messageProvider;
        private readonly ILoggingMessages logger;

        private bool isDisposed;

        /// <summary>
        /// One handler slot per request type. A null slot means nothing was registered, and Dispose
        /// uses that to decide which provider registrations to undo.
        /// </summary>
        private Func<ProcessProgramLoadInquireRequest, Task<ProcessProgramLoadInquireReply>> processProgramLoadInquireHandler;
        private Func<UnformattedProcessProgramTransferRequest, Task<UnformattedProcessProgramTransferReply>>
            unformattedProcessProgramTransferHandler;
        private Func<ProcessProgramDirectoryRequest, Task<ProcessProgramDirectoryReply>> processProgramDirectoryHandler;
        private Func<UnformattedProcessProgramQueryRequest, Task<UnformattedProcessProgramQueryReply>>
            unformattedProcessProgramQueryHandler;
        private Func<ProcessProgramDeleteRequest, Task<ProcessProgramDeleteReply>> processProgramDeleteHandler;
        private Func<ProcessProgramAvailabilityRequest, Task<ProcessProgramAvailabilityReply>> processProgramAvailabilityRequestHandler;

        /// <summary>
        /// Initializes an instance of the <see cref="ProcessProgramManagement"/> class.
        /// </summary>
        /// <param name="messageProvider">The <see cref="IMessageProvider"/> to use for sending and receiving messages.</param>
        public ProcessProgramManagement(IMessageProvider messageProvider, ILoggingMessages logger)
        {
            // Both dependencies are required because every send, registration and log call goes
            // through them without further null checks.
            if (messageProvider == null)
            {
                throw new ArgumentNullException(nameof(messageProvider));
            }
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            this.messageProvider = messageProvider;
            this.logger = logger;
        }

        /// <summary>
        /// Sends the S6F11 'Process Program Deleted' Event, which is sent by the Process Controller when a process program has been deleted.
        /// </summary>
        /// <param name="name">The name of the process program that was deleted.</param>
        public void NotifyProcessProgramDeletion(string name)
        {
            ThrowIfDisposed();

            // Whitespace-only names are rejected as well as null and empty ones, before anything
            // is sent.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException($"{nameof(name)} must not be null or empty", nameof(name));
            }

            // Fire-and-forget: the method returns before the send finishes, so a failed send never
            // reaches the caller and is only logged by the continuation.
            messageProvider.SendAsync(new ProcessProgramDeletedNotification(name))
                .ContinueWith(task =>
                {
                    switch (task.Status)
                    {
                        case TaskStatus.RanToCompletion:
                            LogInfo($"Sent {nameof(ProcessProgramDeletedNotification)} for PPID '{name}'");
                            break;
                        case TaskStatus.Faulted:
                            LogError($"Unable to send {nameof(ProcessProgramDeletedNotification)} " +
                                     $"for PPID '{name}': {task.Exception}");
                            break;
                        // Canceled sends fall through here and are not logged.
                        default:
                            break;
                    }
                });
        }

        /// <summary>
        /// Sends the S6F11 'Process Program Deleted' Event, which is sent by the Process Controller when a process program has been deleted.
        /// </summary>
        /// <param name="name">The name of the process program that was deleted.</param>
        /// <param name="initiator">The identifier of the initiator that deleted the process program.</param>
        public void NotifyProcessProgramDeletion(string name, string initiator)
        {
            ThrowIfDisposed();

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException($"{nameof(name)} must not be null or empty", nameof(name));
            }

            // The initiator is not validated; a null initiator is passed to the notification
            // unchanged and appears empty in the log text.
            messageProvider.SendAsync(new ProcessProgramDeletedNotification(name, initiator))
                .ContinueWith(task =>
                {
                    switch (task.Status)
                    {
                        case TaskStatus.RanToCompletion:
                            LogInfo($"Sent {nameof(ProcessProgramDeletedNotification)} for PPID '{name}' " +
                                    $"initiated by '{initiator}'");
                            break;
                        case TaskStatus.Faulted:
                            LogError($"Unable to send {nameof(ProcessProgramDeletedNotification)} " +
                                     $"for PPID '{name}' initiated by '{initiator}': {task.Exception}");
                            break;
                        default:
                            break;
                    }
                });
        }

        /// <summary>
        /// Sends the S6F7 'Process Program Created' Event, which is sent by the Process Controller when a process program has been created.
        /// </summary>
        /// <param name="name">The name of the process program that was created.</param>
        public void NotifyProcessProgramCreation(string name)
        {
            ThrowIfDisposed();

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException($"{nameof(name)} must not be null or empty", nameof(name));
            }

            // Fire-and-forget like the deletion notice; send failures only show up in the error
            // log.
            messageProvider.SendAsync(new ProcessProgramCreatedNotification(name))
                .ContinueWith(task =>
                {
                    switch (task.Status)
                    {
                        case TaskStatus.RanToCompletion:
                            LogInfo($"Sent {nameof(ProcessProgramCreatedNotification)} for PPID '{name}'");
                            break;
                        case TaskStatus.Faulted:
                            LogError($"Unable to send {nameof(ProcessProgramCreatedNotification)} " +
                                     $"for PPID '{name}': {task.Exception}");
                            break;
                        default:
                            break;
                    }
                });
        }

        /// <summary>
        /// Sends the S6F7 'Process Program Created' Event, which is sent by the Process Controller when a process program has been created.
        /// </summary>
        /// <param name="name">The name of the process program that was created.</param>
        /// <param name="initiator">The identifier of the initiator that created the process program.</param>
        public void NotifyProcessProgramCreation(string name, string initiator)
        {
            ThrowIfDisposed();

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException($"{nameof(name)} must not be null or empty", nameof(name));
            }

            // The initiator is not validated and is passed through as given.
            messageProvider.SendAsync(new ProcessProgramCreatedNotification(name, initiator))
                .ContinueWith(task =>
                {
                    switch (task.Status)
                    {
                        case TaskStatus.RanToCompletion:
                            LogInfo($"Sent {nameof(ProcessProgramCreatedNotification)} for PPID '{name}' " +
                                    $"initiated by '{initiator}'");
                            break;
                        case TaskStatus.Faulted:
                            LogError($"Unable to send {nameof(ProcessProgramCreatedNotification)} " +
                                     $"for PPID '{name}' initiated by '{initiator}': {task.Exception}");
                            break;
                        default:
                            break;
                    }
                });
        }

        /// <summary>
        /// Sends the S6F9 'Process Program Modified' Event, which is sent by the Process Controller when a process program has been modified and the previous revision is deleted.
        /// </summary>
        /// <param name="name">The name of the process program that was modified.</param>
        public void NotifyProcessProgramModification(string name)
        {
            ThrowIfDisposed();

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException($"{nameof(name)} must not be null or empty", nameof(name));
            }

            // Fire-and-forget; only completion and fault are logged, cancellation is silent.
            messageProvider.SendAsync(new ProcessProgramModifiedNotification(name))
                .ContinueWith(task =>
                {
                    switch (task.Status)
                    {
                        case TaskStatus.RanToCompletion:
                            LogInfo($"Sent {nameof(ProcessProgramModifiedNotification)} for PPID '{name}'");
                            break;
                        case TaskStatus.Faulted:
                            LogError($"Unable to send {nameof(ProcessProgramModifiedNotification)} " +
                                     $"for PPID '{name}': {task.Exception}");
                            break;
                        default:
                            break;
                    }
                });
        }

        /// <summary>
        /// Sends the S6F9 'Process Program Modified' Event, which is sent by the Process Controller when a process program has been modified and the previous revision is deleted.
        /// </summary>
        /// <param name="name">The name of the process program that was modified.</param>
        /// <param name="initiator">The identifier of the initiator that modified the process program.</param>
        public void NotifyProcessProgramModification(string name, string initiator)
        {
            ThrowIfDisposed();

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException($"{nameof(name)} must not be null or empty", nameof(name));
            }

            // The initiator is not validated and is passed through as given.
            messageProvider.SendAsync(new ProcessProgramModifiedNotification(name, initiator))
                .ContinueWith(task =>
                {
                    switch (task.Status)
                    {
                        case TaskStatus.RanToCompletion:
                            LogInfo($"Sent {nameof(ProcessProgramModifiedNotification)} for PPID '{name}' " +
                                    $"initiated by '{initiator}'");
                            break;
                        case TaskStatus.Faulted:
                            LogError($"Unable to send {nameof(ProcessProgramModifiedNotification)} " +
                                     $"for PPID '{name}' initiated by '{initiator}': {task.Exception}");
                            break;
                        default:
                            break;
                    }
                });
        }

        /// <summary>
        /// Registers a handler for requests of process program directories.
        /// </summary>
        /// <param name="handler">The callback to register.</param>
        /// <returns>The instance called.</returns>
        public IProcessProgramManagement Register(Func<ProcessProgramDirectoryRequest, Task<ProcessProgramDirectoryReply>> handler)
        {
            ThrowIfDisposed();

            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            // The provider receives the private callback, not the handler itself. The callback
            // reads the field at call time, so later registrations of the same request type
            // replace the active handler.
            messageProvider.Register<ProcessProgramDirectoryRequest>(OnProcessProgramDirectoryRequestReceived);
            // The slot must be non-null after registration so that Dispose unregisters the
            // callback.
            processProgramDirectoryHandler = handler;

            LogInfo($"Registered handler for {nameof(ProcessProgramDirectoryRequest)} " +
                    $"(S7F19 Current EPPD Request)");

            return this;
        }

        /// <summary>
        /// Registers a handler for requests of process programs to delete.
        /// </summary>
        /// <param name="handler">The callback to register.</param>
        /// <returns>The instance called.</returns>
        public IProcessProgramManagement Register(Func<ProcessProgramDeleteRequest, Task<ProcessProgramDeleteReply>> handler)
        {
            ThrowIfDisposed();

            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            // Same pattern as the directory registration: the callback is bound to the provider,
            // and the handler slot drives unregistration in Dispose.
            messageProvider.Register<ProcessProgramDeleteRequest>(OnProcessProgramDeleteRequestReceived);
            processProgramDeleteHandler = handler;

            LogInfo($"Registered handler for {nameof(ProcessProgramDeleteRequest)} " +
                    $"(S7F17 Delete Process Program Send)");

            return this;
        }

        /// <summary>
        /// Registers a handler for inquiries of available process program uploads.
        /// </summary>
        /// <param name="handler">The callback to register.</param>
        /// <returns>The instance called.</returns>
        /// <remarks>
        /// This is legacy support, to be replaced by the <see cref="ProcessProgramAvailabilityRequest"/>.
        /// </remarks>
        public IProcessProgramManagement Register(Func<ProcessProgramLoadInquireRequest, Task<ProcessProgramLoadInquireReply>> handler)
        {
            ThrowIfDisposed();

            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            // The callback is registered on the provider, and the non-null slot marks it for
            // unregistration in Dispose.
            messageProvider.Register<ProcessProgramLoadInquireRequest>(OnProcessProgramLoadInquireRequestReceived);
            processProgramLoadInquireHandler = handler;

            LogInfo($"Registered handler for {nameof(ProcessProgramLoadInquireRequest)} " +
                    $"(S7F1 Process Program Load Inquire)");

            return this;
        }

        /// <summary>
        /// Registers a handler for requests of process programs to upload.
        /// </summary>
        /// <param name="handler">The callback to register.</param>
        /// <returns>The instance called.</returns>
        public IProcessProgramManagement Register(Func<UnformattedProcessProgramTransferRequest, Task<UnformattedProcessProgramTransferReply>> handler)
        {
            ThrowIfDisposed();

            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            // Same pattern; the field is read on each incoming request, so re-registering swaps
            // the handler.
            messageProvider.Register<UnformattedProcessProgramTransferRequest>(OnUnformattedProcessProgramTransferRequestReceived);
            unformattedProcessProgramTransferHandler = handler;

            LogInfo($"Registered handler for {nameof(UnformattedProcessProgramTransferRequest)} " +
                    $"(S7F3 Process Program Send)");

            return this;
        }

        /// <summary>
        /// Registers a handler for requests of process programs to download.
        /// </summary>
        /// <param name="handler">The callback to register.</param>
        /// <returns>The instance called.</returns>
        public IProcessProgramManagement Register(Func<UnformattedProcessProgramQueryRequest, Task<UnformattedProcessProgramQueryReply>> handler)
        {
            ThrowIfDisposed();

            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            // Same pattern; the non-null slot marks the callback for unregistration in Dispose.
            messageProvider.Register<UnformattedProcessProgramQueryRequest>(OnUnformattedProcessProgramQueryRequestReceived);
            unformattedProcessProgramQueryHandler = handler;

            LogInfo($"Registered handler for {nameof(UnformattedProcessProgramQueryRequest)} " +
                    $"(S7F5 Process Program Request)");

            return this;
        }

        /// <summary>
        /// Sends an <see cref="UnformattedProcessProgramQueryRequest"/> and waits for an <see cref="UnformattedProcessProgramQueryReply"/>.
        /// </summary>
        /// <param name="request">The <see cref="UnformattedProcessProgramQueryRequest"/> to send.</param>
        /// <returns>The <see cref="UnformattedProcessProgramQueryReply"/> that was received.</returns>
        /// <exception cref="MessageTransferErrorException"/>
        /// <exception cref="OperationCanceledException" />
        /// <exception cref="AggregateException" />
        public async Task<UnformattedProcessProgramQueryReply> DownloadProcessProgram(
            UnformattedProcessProgramQueryRequest request)
        {
            ThrowIfDisposed();

            // The request itself is not null-checked; a null request is logged as the placeholder
            // and handed to the provider as is.
            LogInfo($"Sending {nameof(UnformattedProcessProgramQueryRequest)} " +
                    $"(S7F5 Process Program Request)" +
                    $"for PPID '{(request?.ProcessProgramName ?? Null)}'");
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context, so callers blocking on the task do not deadlock.
            var result = await messageProvider.RequestAsync<UnformattedProcessProgramQueryRequest, UnformattedProcessProgramQueryReply>(request).ConfigureAwait(false);
            // Transfer errors become exceptions here, so the method either returns a reply or
            // throws.
            result.ThrowIfHasError();

            return result.Reply;
        }

        /// <summary>
        /// Sends an <see cref="UnformattedProcessProgramTransferRequest"/> and waits for an <see cref="UnformattedProcessProgramTransferReply"/>.
        /// </summary>
        /// <param name="request">The <see cref="UnformattedProcessProgramTransferRequest"/> to send.</param>
        /// <returns>The <see cref="UnformattedProcessProgramTransferReply"/> that was received.</returns>
        /// <exception cref="MessageTransferErrorException"/>
        /// <exception cref="OperationCanceledException" />
        /// <exception cref="AggregateException" />
        public async Task<ProcessProgramTransferReply> UploadProcessProgram(
            UnformattedProcessProgramTransferRequest request)
        {
            ThrowIfDisposed();

            // Returns the base reply type; the concrete reply received is the unformatted variant.
            LogInfo($"Sending {nameof(UnformattedProcessProgramTransferRequest)} " +
                    $"(S7F3 Process Program Send) " +
                    $"for PPID '{(request?.ProcessProgramName ?? Null)}'");
            var result = await messageProvider.RequestAsync<UnformattedProcessProgramTransferRequest, UnformattedProcessProgramTransferReply>(request).ConfigureAwait(false);
            // Throws instead of returning a reply when the provider reports an error.
            result.ThrowIfHasError();

            return result.Reply;
        }

        /// <summary>
        /// Sends a <see cref="ProcessProgramLoadInquireRequest"/> and waits for a <see cref="ProcessProgramLoadInquireReply"/>.
        /// </summary>
        /// <param name="request">The <see cref="ProcessProgramLoadInquireRequest"/> to send.</param>
        /// <returns>The <see cref="ProcessProgramLoadInquireReply"/> that was received.</returns>
        /// <exception cref="MessageTransferErrorException" />
        /// <exception cref="OperationCanceledException" />
        /// <exception cref="AggregateException" />
        public async Task<ProcessProgramLoadInquireReply> InquireProcessProgramUpload(
            ProcessProgramLoadInquireRequest request)
        {
            ThrowIfDisposed();

            LogInfo($"Sending {nameof(ProcessProgramLoadInquireRequest)} " +
                    $"(S7F1 Process Program Load Inquire)" +
                    $"for PPID '{(request?.ProcessProgramName ?? Null)}'");
            var result = await messageProvider.RequestAsync<ProcessProgramLoadInquireRequest, ProcessProgramLoadInquireReply>(request).ConfigureAwait(false);
            // Throws instead of returning a reply when the provider reports an error.
            result.ThrowIfHasError();

            return result.Reply;
        }

        /// <summary>
        /// Sends a <see cref="ProcessProgramAvailabilityRequest"/> and waits for a <see cref="ProcessProgramAvailabilityReply"/>.
        /// </summary>
        /// <param name="request">The <see cref="ProcessProgramAvailabilityRequest"/> to send.</param>
        /// <returns>The <see cref="ProcessProgramAvailabilityReply"/> that was received.</returns>
        /// <exception cref="MessageTransferErrorException" />
        /// <exception cref="OperationCanceledException" />
        /// <exception cref="AggregateException" />
        public async Task<ProcessProgramAvailabilityReply> RequestProcessProgramAvailability(ProcessProgramAvailabilityRequest request)
        {
            ThrowIfDisposed();

            LogInfo($"Sending {nameof(ProcessProgramAvailabilityRequest)} " +
                    $"(S7F33 Process Program Available Request)" +
                    $"for PPID '{(request?.ProcessProgramName ?? Null)}'");
            var result = await messageProvider.RequestAsync<ProcessProgramAvailabilityRequest, ProcessProgramAvailabilityReply>(request).ConfigureAwait(false);
            // Throws instead of returning a reply when the provider reports an error.
            result.ThrowIfHasError();

            return result.Reply;
        }

        /// <summary>
        /// Registers a handler for process program availability requests.
        /// </summary>
        /// <param name="handler">The callback to register.</param>
        /// <returns>The instance called.</returns>
        public IProcessProgramManagement Register(Func<ProcessProgramAvailabilityRequest, Task<ProcessProgramAvailabilityReply>> handler)
        {
            ThrowIfDisposed();

            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            // The callback is registered on the provider, and the non-null slot marks it for
            // unregistration in Dispose.
            messageProvider.Register<ProcessProgramAvailabilityRequest>(OnProcessProgramAvailabilityRequestReceived);
            processProgramAvailabilityRequestHandler = handler;

            LogInfo($"Registered handler for {nameof(ProcessProgramAvailabilityRequest)} " +
                    $"(S7F33 Process Program Available Request)");

            return this;
        }

        #region IDisposable implementation

        /// <summary>
        /// Disposes the current instance.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls are no-ops, so handlers are unregistered at most once.
            if (isDisposed)
            {
                return;
            }

            // The flag is set before cleanup so that callbacks already in flight see it in
            // InvokeHandlerAndReply and stop early.
            isDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the current instance.
        /// </summary>
        /// <param name="disposing">Whether the instance is disposed from inside <see cref="Dispose()"/> (<c>true</c>) or a finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Without disposing, only the managed provider would be touched, so nothing is done on
            // the finalizer path.
            if (!disposing)
            {
                return;
            }

            // Only callbacks whose handler was registered are removed from the provider. Nulling
            // the slot keeps this step from running twice.
            if (processProgramLoadInquireHandler != null)
            {
                messageProvider.Unregister<ProcessProgramLoadInquireRequest>(OnProcessProgramLoadInquireRequestReceived);
                processProgramLoadInquireHandler = null;
            }

            if (unformattedProcessProgramTransferHandler != null)
            {
                messageProvider.Unregister<UnformattedProcessProgramTransferRequest>(OnUnformattedProcessProgramTransferRequestReceived);
                unformattedProcessProgramTransferHandler = null;
            }

            if (processProgramDirectoryHandler != null)
            {
                messageProvider.Unregister<ProcessProgramDirectoryRequest>(OnProcessProgramDirectoryRequestReceived);
                processProgramDirectoryHandler = null;
            }

            if (unformattedProcessProgramQueryHandler != null)
            {
                messageProvider.Unregister<UnformattedProcessProgramQueryRequest>(OnUnformattedProcessProgramQueryRequestReceived);
                unformattedProcessProgramQueryHandler = null;
            }

            if (processProgramDeleteHandler != null)
            {
                messageProvider.Unregister<ProcessProgramDeleteRequest>(OnProcessProgramDeleteRequestReceived);
                processProgramDeleteHandler = null;
            }

            if (processProgramAvailabilityRequestHandler != null)
            {
                messageProvider.Unregister<ProcessProgramAvailabilityRequest>(OnProcessProgramAvailabilityRequestReceived);
                processProgramAvailabilityRequestHandler = null;
            }
        }

        #endregion IDisposable implementation

        #region Handling of incoming requests

        private void OnProcessProgramDeleteRequestReceived(IMessageReceived<ProcessProgramDeleteRequest> receivedRequest)
        {
            LogInfo($"Received {nameof(ProcessProgramDeleteRequest)} " +
                    $"(S7F17 Delete Process Program Send) " +
                    $"for PPIDs {string.Join(",", receivedRequest?.Message?.ProcessProgramNames ?? new string[0])}");
            InvokeHandlerAndReply(processProgramDeleteHandler, receivedRequest);
        }

        private void OnUnformattedProcessProgramQueryRequestReceived(IMessageReceived<UnformattedProcessProgramQueryRequest> receivedRequest)
        {
            LogInfo($"Received {nameof(UnformattedProcessProgramQueryRequest)} " +
                    $"(S7F5 Process Program Request) " +
                    $"for PPID '{(receivedRequest?.Message?.ProcessProgramName ?? Null)}'");
            InvokeHandlerAndReply(unformattedProcessProgramQueryHandler, receivedRequest);
        }

        private void OnProcessProgramDirectoryRequestReceived(IMessageReceived<ProcessProgramDirectoryRequest> receivedRequest)
        {
            LogInfo($"Received {nameof(ProcessProgramDirectoryRequest)} " +
                    $"(S7F19 Current EPPD Request)");
            InvokeHandlerAndReply(processProgramDirectoryHandler, receivedRequest);
        }

        private void OnProcessProgramLoadInquireRequestReceived(IMessageReceived<ProcessProgramLoadInquireRequest> receivedRequest)
        {
            LogInfo($"Received {nameof(ProcessProgramLoadInquireRequest)} " +
                    $"(S7F1 Process Program Load Inquire) " +
                    $"for PPID '{(receivedRequest?.Message?.ProcessProgramName ?? Null)}'");
            InvokeHandlerAndReply(processProgramLoadInquireHandler, receivedRequest);
        }

        private void OnUnformattedProcessProgramTransferRequestReceived(IMessageReceived<UnformattedProcessProgramTransferRequest> receivedRequest)
        {
            LogInfo($"Received {nameof(UnformattedProcessProgramTransferRequest)} " +
                    $"(S7F3 Process Program Send) " +
                    $"for PPID '{(receivedRequest?.Message?.ProcessProgramName ?? Null)}'");
            InvokeHandlerAndReply(unformattedProcessProgramTransferHandler, receivedRequest);
        }

        private void OnProcessProgramAvailabilityRequestReceived(IMessageReceived<ProcessProgramAvailabilityRequest> receivedRequest)
        {
            LogInfo($"Received {nameof(ProcessProgramAvailabilityRequest)} " +
                    $"(S7F33 Process Program Available Request) " +
                    $"for PPID '{(receivedRequest?.Message?.ProcessProgramName ?? Null)}'");
            InvokeHandlerAndReply(processProgramAvailabilityRequestHandler, receivedRequest);
        }

        private void InvokeHandlerAndReply<TRequest, TReply>(
            Func<TRequest, Task<TReply>> handler,
            IMessageReceived<TRequest> receivedRequest)
            where TRequest : class
            where TReply : class, new()
        {
            // Requests arriving after Dispose are dropped without a reply.
            if (isDisposed)
            {
                return;
            }

            // Errored requests are logged and not passed to the handler, so no reply is sent for
            // them.
            if (receivedRequest.HasError)
            {
                LogError($"The received request of type {typeof(TRequest).Name} had an error and could not be processed.");
                return;
            }

            // The handler's task is not awaited by the caller. If the handler faults or is
            // canceled, the error is logged and an error reply is sent instead, as for a handler
            // that throws at once.
            handler
                .Invoke(receivedRequest.Message)
                .ContinueWith(resultTask =>
                {
                    if (resultTask.Status != TaskStatus.RanToCompletion)
                    {
                        LogError($"The handler for request of type {typeof(TRequest).Name} did not complete " +
                                 $"({resultTask.Status}): {resultTask.Exception}");
                        var error = new ErrorReply { ErrorMessage = resultTask.Exception?.GetBaseException().Message ?? resultTask.Status.ToString() };
                        messageProvider.SendReplyAsync(receivedRequest, error).Wait();
                        return;
                    }

                    messageProvider.SendReplyAsync(receivedRequest, resultTask.Result).Wait();
                });
        }

        #endregion Handling of incoming requests

        #region Utilities

        /// <summary>
        /// Throws an ObjectDisposedException"/> if <see cref="Dispose()"/> was called on this instance.
        /// </summary>
        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(nameof(ProcessProgramManagement));
            }
        }

        private void LogInfo(string message)
        {
            logger.WriteMessage(LoggerIdentity, LoggingSeverity.Info, message);
        }

        private void LogError(string message)
        {
            logger.WriteMessage(LoggerIdentity, LoggingSeverity.Error, message);
        }

        #endregion Utilities
    }
}
