namespace PRIDALIN.FabLink.VFLCommunication.TerminalServices
{
    using PRIDALIN.FabLink.VFLCommunication.Client;
    using PRIDALIN.FabLink.VFLCommunication.Messaging;

    /// <summary>
    /// The terminal message request data.
    /// </summary>
    public class TerminalMessageRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TerminalMessageRequest"/> class.
        /// </summary>
        public TerminalMessageRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TerminalMessageRequest"/> class.
        /// </summary>
        /// <param name="terminalId">The terminal id.</param>
        /// <param name="text">The message text.</param>
        public TerminalMessageRequest(short terminalId, string text)
        {
            // Neither value is checked; any short id and any text, including null, are stored as
            // given.
            TerminalId = terminalId;
            Text = text;
        }

        /// <summary>
        /// Gets or sets the terminal id.
        /// </summary>
        /// <value>The terminal id.</value>
        public short TerminalId { get; set; }

        /// <summary>
        /// Gets or sets the MSG.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }
    }
}
