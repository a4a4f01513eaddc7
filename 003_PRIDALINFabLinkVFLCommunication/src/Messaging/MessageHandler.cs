namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
    using System;

    /// <summary>
    /// The class dispatching received messages of a given type to a weakly referenced handler.
    /// </summary>
    /// <typeparam name="TMessage">
    /// type of message
    /// </typeparam>
    internal class MessageHandler<TMessage> : MessageHandler
    {
        /// <summary>
        /// The weak reference to the handler of received messages.
        /// </summary>
        private readonly WeakActionHandler<IMessageReceived<TMessage>> weakHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageHandler{TMessage}"/> class.
        /// </summary>
        /// <param name="target">
        /// The target message dispatcher.
        /// </param>
        public MessageHandler(Action<IMessageReceived<TMessage>> target)
        {
            // Held weakly so a registered handler does not keep its owner alive; once the owner is
            // collected, messages are dropped silently.
            this.weakHandler = new WeakActionHandler<IMessageReceived<TMessage>>(target);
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
        protected override void ProcessReceivedMessage(uint dataId, object message)
        {
            MessageReceivedArgs responseArguments;
            // A null content means deserialization failed or the message was empty, and it is
            // reported as an error instead of being passed on.
            if (message == null)
            {
                var exceptionMessage = string.Format("Received message couln't deserialized or not content was found.");
                responseArguments = new MessageReceivedArgs(dataId, new InvalidCastException(exceptionMessage));
            }
            else if (message is TMessage)
            {
                // The type check lets a message of another type arrive here without throwing; it
                // becomes an InvalidCastException in the arguments.
                responseArguments = new MessageReceivedArgs(dataId, (TMessage)message);
            }
            else
            {
                var invalidCastMessage = string.Format(
                    "ReceivedMessage was not of expected type: {0}.",
                    typeof(TMessage).FullName);
                responseArguments = new MessageReceivedArgs(dataId, new InvalidCastException(invalidCastMessage));
            }

            // If the target has been collected, Invoke returns false and the message is discarded.
            this.weakHandler.Invoke(responseArguments);
        }

        /// <summary>
        /// The async received message event arguments.
        /// </summary>
        private class MessageReceivedArgs : EventArgs, IMessageReceived<TMessage>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="MessageReceivedArgs"/> class.
            /// </summary>
            /// <param name="dataId">
            /// The data Id.
            /// </param>
            /// <param name="message">
            /// The message.
            /// </param>
            public MessageReceivedArgs(uint dataId, TMessage message)
            {
                this.Id = dataId;
                this.Message = message;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MessageReceivedArgs"/> class.
            /// </summary>
            /// <param name="dataId">
            /// The data Id.
            /// </param>
            /// <param name="error">
            /// The error.
            /// </param>
            public MessageReceivedArgs(uint dataId, Exception error)
            {
                this.Id = dataId;
                this.Error = error;
            }

            /// <summary>
            /// Gets the message id.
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
            /// Gets the message.
            /// </summary>
            public TMessage Message { get; private set; }
        }
    }
}
