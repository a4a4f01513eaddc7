namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
    /// <summary>
    /// The base class for handlers processing received messages.
    /// </summary>
    internal abstract class MessageHandler
    {
        /// <summary>
        /// The cancel receiving message.
        /// </summary>
        public virtual void CancelReceivingMessage()
        {
        }

        /// <summary>
        /// The process received message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void ProcessReceivedMessage(Message message)
        {
            // Unwraps the envelope so subclasses see only the data ID and the deserialized
            // content, which may be null.
            this.ProcessReceivedMessage(message.DataId, message.Content);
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
        protected abstract void ProcessReceivedMessage(uint dataId, object message);
    }
}
