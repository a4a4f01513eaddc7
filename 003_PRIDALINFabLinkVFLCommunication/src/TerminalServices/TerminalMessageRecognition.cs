namespace PRIDALIN.FabLink.VFLCommunication.TerminalServices
{
    using PRIDALIN.FabLink.VFLCommunication.Client;
    using PRIDALIN.FabLink.VFLCommunication.Messaging;

    /// <summary>
    /// The terminal message recognition.
    /// </summary>
    public class TerminalMessageRecognition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TerminalMessageRecognition"/> class.
        /// </summary>
        public TerminalMessageRecognition()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TerminalMessageRecognition"/> class.
        /// </summary>
        /// <param name="terminalId">The terminal id.</param>
        public TerminalMessageRecognition(short terminalId)
        {
            // Any short value is accepted; no range is checked.
            TerminalId = terminalId;
        }

        /// <summary>
        /// Gets or sets the terminal id.
        /// </summary>
        /// <value>The terminal id.</value>
        public short TerminalId { get; set; }
    }
}
