namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using PRIDALIN.FabLink.VFLCommunication.Messaging.ActionProcessing;

    /// <summary>
    /// The class used to send messages synchronously.
    /// </summary>
    /// <typeparam name="TRequest">
    /// The message type.
    /// </typeparam>
    /// <typeparam name="TReply">
    /// The reply message type.
    /// </typeparam>
    internal class MessageHandler<TRequest, TReply> : MessageHandler
    {
        /// <summary>
        /// The state value denaoting that the request is pending (a reply message has not arrived yet).
        /// </summary>
        private const int Pending = 1;

        /// <summary>
        /// The state value denaoting that the reply has arrived.
        /// </summary>
        private const int Received = 2;

        /// <summary>
        /// The state value denaoting that processing has timed out.
        /// </summary>
        private const int TimedOut = 3;

        /// <summary>
        /// The message to send.
        /// </summary>
        private readonly TRequest request;

        /// <summary>
        /// The encapsulated task to support synchronous communication.
        /// </summary>
        private readonly TaskCompletionSource<IMessageReceived<TRequest, TReply>> task;

        /// <summary>
        /// The message handling supporter.
        /// </summary>
        private readonly IProcessingSupporter provider;

        /// <summary>
        /// The data ID of the original request
        /// </summary>
        private readonly uint requestDataId;

        /// <summary>
        /// The timer calculating timing for the receive respond.
        /// </summary>
        private Timer timeoutTimer;

        /// <summary>
        /// The timeout state.
        /// </summary>
        private int timeoutState;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageHandler{TRequest, TReply}"/> class.
        /// </summary>
        /// <param name="task">
        /// The encapsulated task for support synchronous communication.
        /// </param>
        /// <param name="request">
        /// The message to sent.
        /// </param>
        /// <param name="dataId">
        /// The request data id.
        /// </param>
        /// <param name="provider">
        /// The processing supporting object.
        /// </param>
        public MessageHandler(
            TaskCompletionSource<IMessageReceived<TRequest, TReply>> task,
            TRequest request,
            uint dataId,
            IProcessingSupporter provider)
        {
            // Starts as Pending; a reply and the timer each swap the state to claim the result,
            // and only one of them wins.
            this.timeoutState = Pending;
            this.request = request;
            this.task = task;
            this.requestDataId = dataId;
            this.provider = provider;
        }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        public TimeSpan? Timeout { get; set; }

        /// <summary>
        /// The start timeout calculation.
        /// </summary>
        public void StartTimeoutCalculation()
        {
            // A null Timeout means waiting for a reply forever.
            if (this.Timeout == null)
            {
                // Don't calculate timeouts if no timeout is specified in time span
                return;
            }

            // Calculate time in which the message has to be returned
            this.timeoutTimer = new Timer(TimeoutReceived, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            // The timer is created disabled and then armed once, with an infinite period, so the
            // callback fires a single time.
            this.timeoutTimer.Change(this.Timeout.Value, TimeSpan.FromMilliseconds(System.Threading.Timeout.Infinite));
        }

        /// <summary>
        /// The on task canceled.
        /// </summary>
        public override void CancelReceivingMessage()
        {
            // Throws if the task has already completed, for instance after a reply or a timeout.
            this.timeoutTimer?.Dispose();
            this.task.SetCanceled();
        }

        /// <summary>
        /// The process received message.
        /// </summary>
        /// <param name="dataId">
        /// The data id.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <exception cref="TimeoutException">
        /// Thrown when timeout expired.
        /// </exception>
        /// <exception cref="NotImplementedException">
        /// Thrown when sent/received message is not implemented.
        /// </exception>
        /// <exception cref="InvalidCastException">
        /// Thrown when casting received message is invalid.
        /// </exception>
        protected override void ProcessReceivedMessage(uint dataId, object message)
        {
            // The atomic exchange decides the race with the timer; once the timer has claimed
            // TimedOut, a late reply is dropped.
            if (Interlocked.Exchange(ref this.timeoutState, Received) == TimedOut)
            {
                return;
            }

            if (this.task.Task.IsCanceled)
            {
                // No need of result processing
                return;
            }

            // Stops the timer; if the callback is already running it exits, because the state is
            // now Received.
            this.timeoutTimer?.Dispose();
            MessageReceivedArgs responseArguments;
            if (message == null)
            {
                var exceptionMessage = "Received message couldn't deserialized or no content was found.";
                responseArguments = new MessageReceivedArgs(dataId, this.request, new InvalidCastException(exceptionMessage));
            }
            else if (message is TReply replyMessage)
            {
                responseArguments = new MessageReceivedArgs(dataId, this.request, replyMessage);
            }
            else if (message is ErrorReply errorReply)
            {
                // An ErrorReply from the remote side becomes NotImplementedException for
                // SerializationNotImplemented and InvalidOperationException for any other code.
                responseArguments = errorReply.ErrorCode == ErrorCodes.NotImplemented
                    ? new MessageReceivedArgs(dataId, this.request, new NotImplementedException(errorReply.ErrorMessage))
                    : new MessageReceivedArgs(dataId, this.request, new InvalidOperationException(errorReply.ErrorMessage));
            }
            else
            {
                var invalidCastMessage = "ReceivedMessage was not of expected type: " + typeof(TReply).FullName + ".";
                responseArguments = new MessageReceivedArgs(dataId, this.request, new InvalidCastException(invalidCastMessage));
            }

            // Errors are delivered as the result rather than a faulted task, so callers must check
            // HasError.
            this.task.SetResult(responseArguments);
        }

        /// <summary>
        /// The timeout receive event regarding received message from the other partner.
        /// </summary>
        /// <param name="state">
        /// The state object. Timeout throws an exception <see cref="TimeoutException"/> in case it
        /// occurs earlier than message return.
        /// </param>
        private static void TimeoutReceived(object state)
        {
            if (!(state is MessageHandler<TRequest, TReply> messageContainer))
            {
                return;
            }

            // Sets TimedOut atomically; if the reply already set Received, the reply owns the
            // result.
            if (Interlocked.Exchange(ref messageContainer.timeoutState, TimedOut) == Received)
            {
                // the result was set by the main logic before
                return;
            }

            // Removes the pending entry so a reply that arrives later is not routed to this
            // completed handler.
            messageContainer.provider.RemovePendingRequest(messageContainer.requestDataId);
            var exceptionMessage = messageContainer.Timeout != null
                                       ? string.Format("Timeout of {0} ms elapsed", messageContainer.Timeout.Value.TotalMilliseconds)
                                       : string.Format("Timeout elapsed");
            messageContainer.task.TrySetResult(
                new MessageReceivedArgs(
                    messageContainer.requestDataId,
                    messageContainer.request,
                    new TimeoutException(exceptionMessage)));

            messageContainer.timeoutTimer.Dispose();
        }

        /// <summary>
        /// The async received message event arguments.
        /// </summary>
        private class MessageReceivedArgs : IMessageReceived<TRequest, TReply>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="MessageReceivedArgs"/> class.
            /// </summary>
            /// <param name="dataId">
            /// The data Id.
            /// </param>
            /// <param name="request">
            /// The request.
            /// </param>
            /// <param name="reply">
            /// The reply.
            /// </param>
            public MessageReceivedArgs(uint dataId, TRequest request, TReply reply)
            {
                this.Id = dataId;
                this.Request = request;
                this.Reply = reply;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MessageReceivedArgs"/> class.
            /// </summary>
            /// <param name="dataId">
            /// The data Id.
            /// </param>
            /// <param name="request">
            /// The request.
            /// </param>
            /// <param name="error">
            /// The error.
            /// </param>
            public MessageReceivedArgs(uint dataId, TRequest request, Exception error)
            {
                this.Id = dataId;
                this.Request = request;
                this.Error = error;
            }

            /// <summary>
            /// Gets the Id.
            /// </summary>
            public uint Id { get; private set; }

            /// <summary>
            /// Gets the error.
            /// </summary>
            public Exception Error { get; private set; }

            /// <summary>
            /// Gets a value indicating whether has error.
            /// </summary>
            public bool HasError => this.Error != null;

            /// <summary>
            /// Gets the request.
            /// </summary>
            public TRequest Request { get; private set; }

            /// <summary>
            /// Gets the reply.
            /// </summary>
            public TReply Reply { get; private set; }
        }
    }
}
