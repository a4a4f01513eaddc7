/*
 * Connects a transport layer to typed messaging. Sends, replies, requests and error replies are
 * wrapped in action processors and queued on one processor, and every string the transport raises
 * is queued on a second processor as a ReceiveActionProcessor. The class also serves as the
 * IProcessingSupporter those processors use, sharing the serialization provider, the transport,
 * pending requests keyed by DataId and receive handlers keyed by content type. A request enters
 * the pending table before its send is queued, so the reply can be routed back, and a closed
 * connection cancels every pending request. Failed received messages go to the single error
 * callback or the log, and a failed Request is answered with an ErrorReply.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.VFLCommunication.Messaging.ActionProcessing;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
    internal class MessageProvider : IMessageProvider, IProcessingSupporter
    {
        private readonly ITransportLayer transportLayer;

        private readonly IXmlSerializationProvider serializerProvider;

        /// <summary>
        /// Every send, reply, request and error reply is enqueued here; received strings go to
        /// processorIncoming instead.
        /// </summary>
        private readonly IActionProcessor<IActionProcessor> processorOutgoing;

        private readonly IActionProcessor<IActionProcessor> processorIncoming;

        private readonly ILoggingMessages logger;

        private readonly string loggerIdentity;

        /// <summary>
        /// Holds at most one error callback; it is volatile because the fault continuation in
        /// OnMessageReceived may read it on another thread.
        /// </summary>
        private volatile WeakActionHandler<Exception> errorRegistration;

        /// <summary>
        /// Copied into each request's MessageHandler when the request is made, so a later change
        /// does not affect requests already pending.
        /// </summary>
        private TimeSpan? timeout;

        public MessageProvider(ITransportLayer transportLayerInterface, ILoggingMessages logger, string loggerIdentity)
            : this(
                transportLayerInterface,
                new AsyncActionProcessor<IActionProcessor>(x => x.Process()),
                new AsyncActionProcessor<IActionProcessor>(x => x.Process()))
        {
            // The chained constructor has already set test defaults for logger and loggerIdentity;
            // these assignments run after it and replace them.
            this.logger = logger;
            this.loggerIdentity = loggerIdentity;
        }

        internal MessageProvider(
            ITransportLayer transportLayerInterface,
            IActionProcessor<IActionProcessor> outgoing,
            IActionProcessor<IActionProcessor> incoming)
        {
            logger = new LoggingListMessages();
            loggerIdentity = "MessageProviderUnitTests";
            this.Timeout = null;
            ReceivingTypes = new ConcurrentDictionary<Type, MessageHandler>();
            PendingRequest = new ConcurrentDictionary<uint, MessageHandler>();
            serializerProvider = new XmlSerializationProvider();
            transportLayer = transportLayerInterface;
            // From here on, every string the transport receives is routed through
            // OnMessageReceived.
            transportLayer.MessageReceived += this.OnMessageReceived;
            transportLayer.ConnectionClosed += this.OnConnectionClosed;
            processorOutgoing = outgoing;
            processorIncoming = incoming;
        }

        public TimeSpan? Timeout
        {
            get
            {
                return timeout;
            }

            set
            {
                // With the lifted > operator, a null value compares as false, so null is accepted.
                // For example, 500 ms makes 1 s > 0.5 s true and throws, while exactly 1 s passes.
                if (TimeSpan.FromSeconds(1) > value)
                {
                    throw new System.ArgumentException(
                        $"{nameof(Timeout)} should not smaller than 1 second");
                }
                    
                timeout = value;
            }
        }

        public ConcurrentDictionary<uint, MessageHandler> PendingRequest { get; }

        public ConcurrentDictionary<Type, MessageHandler> ReceivingTypes { get; }
        
        IXmlSerializationProvider IProcessingSupporter.SerializationProvider => serializerProvider;

        ITransportLayer IProcessingSupporter.TransportLayer => transportLayer;

        public Task SendAsync<TMessage>(TMessage message) where TMessage : class, new()
        {
            if (message == null)
            {
                throw new System.ArgumentNullException(nameof(message));
            }

            TaskCompletionSource<bool> task = new TaskCompletionSource<bool>();
            // The returned task completes only when the queued SendTaskProcessor sets it, not when
            // enqueueing returns.
            processorOutgoing.Enqueue(new SendTaskProcessor<TMessage>(message, this, task));

            return task.Task;
        }

        public Task SendReplyAsync<TRequest, TReply>(IMessageReceived<TRequest> receivedRequest, TReply reply)
            where TRequest : class
            where TReply : class, new()
        {
            if (receivedRequest == null)
            {
                throw new System.ArgumentNullException(nameof(receivedRequest));
            }

            if (reply == null)
            {
                throw new System.ArgumentNullException(nameof(reply));
            }

            TaskCompletionSource<bool> task = new TaskCompletionSource<bool>();
            processorOutgoing.Enqueue(new SendReplyActionProcessor<TRequest, TReply>(receivedRequest, reply, this, task));

            return task.Task;
        }

        public Task<IMessageReceived<TRequest, TReply>> RequestAsync<TRequest, TReply>(TRequest request)
            where TRequest : class
            where TReply : class, new()
        {
            if (request == null)
            {
                throw new System.ArgumentNullException(nameof(request));
            }

            TaskCompletionSource<IMessageReceived<TRequest, TReply>> task =
                new TaskCompletionSource<IMessageReceived<TRequest, TReply>>();

            // Both the outgoing request and its expected reply carry this id, and
            // ReceiveActionProcessor finds the waiting handler by it.
            uint dataId = DataIdGenerator.GetNext("Request");

            MessageHandler<TRequest, TReply> callback = new MessageHandler<TRequest, TReply>(
                task,
                request,
                dataId,
                this)
            {
                Timeout = Timeout
            };

            // If the id is already pending, the request is rejected before anything is queued.
            if (!PendingRequest.TryAdd(dataId, callback))
            {
                throw new System.InvalidOperationException(
                    $"There is still a pending request with the DataId = {dataId}.");
            }

            // Adding to PendingRequest before enqueueing means a reply that arrives right after
            // the send already finds its handler.
            processorOutgoing.Enqueue(
                new RequestReplyActionProcessor<TRequest, TReply>(request, this, task, callback, dataId));

            return task.Task;
        }
        
        public async Task<IMessageReceived<TRequest, TReply>> RequestAsync<TRequest, TReply>(
            TRequest request,
            CancellationToken token)
            where TRequest : class
            where TReply : class, new()
        {
            if (request == null)
            {
                throw new System.ArgumentNullException(nameof(request));
            }

            uint dataId = DataIdGenerator.GetNext("Request");
            
            TaskCompletionSource<IMessageReceived<TRequest, TReply>> completionSource =
                new TaskCompletionSource<IMessageReceived<TRequest, TReply>>();

            // Cancellation both cancels the returned task and drops the pending entry, so a reply
            // that arrives later is only logged as a reply without a pending request.
            using (token.Register(() => completionSource.TrySetCanceled()))
            {
                using (token.Register(() => ((IProcessingSupporter)this).RemovePendingRequest(dataId)))
                {
                    MessageHandler<TRequest, TReply> replyCallback = new MessageHandler<TRequest, TReply>(
                        completionSource,
                        request,
                        dataId,
                        this)
                    {
                        Timeout = Timeout
                    };

                    if (!PendingRequest.TryAdd(dataId, replyCallback))
                    {
                        throw new System.InvalidOperationException(
                            $"There is still a pending request with the DataId = {dataId}.");
                    }

                    processorOutgoing.Enqueue(
                        new RequestReplyActionProcessor<TRequest, TReply>(
                            request,
                            this,
                            completionSource,
                            replyCallback,
                            dataId));
                    // The registrations are disposed once this await finishes, so a cancellation
                    // after completion has no effect.
                    return await completionSource.Task.ConfigureAwait(false);
                }
            }
        }

        public void Register<TMessage>(Action<IMessageReceived<TMessage>> callback) where TMessage : class, new()
        {
            if (callback == null)
            {
                throw new System.ArgumentNullException(nameof(callback));
            }
            
            // Only one handler is kept per content type; a second Register for the same TMessage
            // throws even with a different callback.
            if (!ReceivingTypes.TryAdd(typeof(TMessage), new MessageHandler<TMessage>(callback)))
            {
                throw new System.ArgumentException("Callback with the same receiving type still exists.");
            }
        }

        public void Unregister<TMessage>(Action<IMessageReceived<TMessage>> callback) where TMessage : class, new()
        {
            if (callback == null)
            {
                throw new System.ArgumentNullException(nameof(callback));
            }

            // Removal is by type alone: whatever handler is registered for TMessage is removed,
            // and the callback argument is only checked for null.
            if (!ReceivingTypes.TryRemove(typeof(TMessage), out _))
            {
                throw new System.ArgumentException("Callback is not registered.");
            }
        }

        public void AddMessageTypes(IEnumerable<Type> types)
        {
            if (types == null)
            {
                throw new System.ArgumentNullException(nameof(types));
            }
            
            // These types join the shared content-type set, so incoming messages can be
            // deserialized with them even without a handler; such messages are then accepted and
            // ignored.
            serializerProvider.AddContentTypes(types, false);
        }

        public void RegisterForError(Action<Exception> callback)
        {
            if (callback == null)
            {
                throw new System.ArgumentNullException(nameof(callback));
            }

            // Replaces any earlier callback, so only the latest registration receives errors.
            errorRegistration = new WeakActionHandler<Exception>(callback);
        }

        public void UnregisterForError(Action<Exception> callback)
        {
            if (callback == null)
            {
                throw new System.ArgumentNullException(nameof(callback));
            }

            // The stored callback is cleared only when a handler that wraps this callback equals
            // it; otherwise the call changes nothing.
            if (new WeakActionHandler<Exception>(callback).Equals(errorRegistration))
            {
                errorRegistration = null;
            }
        }

        void IProcessingSupporter.RemovePendingRequest(uint dataId)
        {
            // Called by the cancellation registration in RequestAsync; if the id is already gone,
            // TryRemove simply returns false.
            PendingRequest.TryRemove(dataId, out _);
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // ReceiveActionProcessor completes this task, and the continuation below is attached
            // to it.
            TaskCompletionSource<bool> task = new TaskCompletionSource<bool>();
            ReceiveActionProcessor receivedActionProcessor =
                new ReceiveActionProcessor(e.Message, this, task, logger, loggerIdentity);
            processorIncoming.Enqueue(receivedActionProcessor);

            // Runs only when processing faulted; successful messages need no follow-up.
            task.Task.ContinueWith(
                t =>
                    {
                        // GetBaseException strips the AggregateException that wraps the fault of
                        // the task.
                        Exception exception = t.Exception.GetBaseException();
                        // Read once into a local because RegisterForError or UnregisterForError
                        // can replace or clear the field concurrently.
                        WeakActionHandler<Exception> handler = errorRegistration;
                        if (handler == null)
                        {
                            this.LogError("Processing a message caused an exception but no error handler was registered: {0}", exception);
                        }
                        else
                        {
                            try
                            {
                                handler.Invoke(exception);
                            }
                            catch (Exception newException)
                            {
                                this.LogError(
                                    "Processing a message caused an exception and the registered error handler threw another exception: {0}",
                                    newException);
                            }
                        }

                        // ReceivedMessage is set only when a registered receive handler threw;
                        // deserialization and routing failures stop here without a reply.
                        if (receivedActionProcessor.ReceivedMessage == null)
                        {
                            return;
                        }

                        this.SendStandardErrorReply(receivedActionProcessor.ReceivedMessage, exception);
                    },
                TaskContinuationOptions.OnlyOnFaulted);
        }

        private void OnConnectionClosed(object sender, EventArgs e)
        {
            // The pending requests are copied and then cleared, so each one is cancelled once and
            // later replies no longer find these handlers.
            var pendingRequests = PendingRequest.ToDictionary(x => x.Key, y => y.Value);
            PendingRequest.Clear();

            foreach (KeyValuePair<uint, MessageHandler> request in pendingRequests)
            {
                logger?.WriteMessage(
                    loggerIdentity,
                    LoggingSeverity.Debug,
                    "The pending request with the identifier {0} will be cancelled because the connection was closed",
                    request.Key);
                request.Value.CancelReceivingMessage();
            }
        }

        private void LogError(string message, params object[] parameter)
        {
            logger?.WriteMessage(loggerIdentity, LoggingSeverity.Error, message, parameter);
        }

        private void SendStandardErrorReply(Message receivedMessage, Exception exception)
        {
            // Events, replies and other types get no error reply; only a failed Request is
            // answered.
            if (receivedMessage.Type != "Request")
            {
                return;
            }

            // The innermost exception supplies the error text, and ErrorCode is 1 for a
            // NotImplementedException and 0 for anything else.
            Exception inner = exception.GetInnermostException();

            ErrorReply reply = new ErrorReply()
            {
                ErrorMessage = inner.Message,
                ErrorCode = inner is NotImplementedException ? (uint)1 : (uint)0
            };

            TaskCompletionSource<bool> task = new TaskCompletionSource<bool>();
            processorOutgoing.Enqueue(
                new SendErrorReplyActionProcessor(receivedMessage, reply, this, task));

            // A failure to send the error reply is only logged and is not passed to the error
            // callback.
            task.Task.ContinueWith(
                t => this.LogError("Sending the error reply has been failed. {0}", t.Exception.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
