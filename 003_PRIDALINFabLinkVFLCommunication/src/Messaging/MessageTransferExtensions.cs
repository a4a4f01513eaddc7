namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
    using PRIDALIN.FabLink.VFLCommunication;

    using PRIDALIN.FabLink.VFLCommunication.Messaging.ActionProcessing;

    /// <summary>
    /// The class presenting the extensions for the message transfers.
    /// </summary>
    public static class MessageTransferExtensions
    {
        /// <summary>
        /// The throw if has error.
        /// </summary>
        /// <param name="this">
        /// A <see cref="IMessageTransfer"/> object.
        /// </param>
        /// <exception cref="MessageProcessingException">
        /// Thrown on error occurred during message processing.
        /// </exception>
        public static void ThrowIfHasError(this IMessageTransfer @this)
        {
            // Turns an error carried inside a transfer result into an exception for callers that
            // expect throw-on-failure.
            if (@this.HasError)
            {
                throw new MessageProcessingException(@this.Error);
            }
        }
    }
}
