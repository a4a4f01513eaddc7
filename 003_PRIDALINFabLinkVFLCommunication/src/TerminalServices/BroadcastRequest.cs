namespace PRIDALIN.FabLink.VFLCommunication.TerminalServices
{
    using PRIDALIN.FabLink.VFLCommunication.Client;
    using PRIDALIN.FabLink.VFLCommunication.Messaging;

    /// <summary>
    /// The <see cref="BroadcastRequest"/> class for broadcast message data.
    /// </summary>
    public class BroadcastRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastRequest"/> class.
        /// </summary>
        public BroadcastRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastRequest"/> class.
        /// </summary>
        /// <param name="text">The message text.</param>
        public BroadcastRequest(string text)
        {
            // The text is stored as given; null and empty text are not rejected.
            Text = text;
        }

        /// <summary>
        /// Gets or sets the MSG.
        /// </summary>
        public string Text { get; set; }
    }
}
