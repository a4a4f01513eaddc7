namespace PRIDALIN.FabLink.VFLCommunication.TerminalServices
{
    using PRIDALIN.FabLink.VFLCommunication.Client;
    using PRIDALIN.FabLink.VFLCommunication.Messaging;

    /// <summary>
    /// The terminal message reply.
    /// </summary>
    public class TerminalMessageReply
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TerminalMessageReply"/> class.
        /// </summary>
        public TerminalMessageReply()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TerminalMessageReply"/> class.
        /// </summary>
        /// <param name="acknowledgeCode">The acknowledge code.</param>
        public TerminalMessageReply(TerminalMessageAcknowledgeCode acknowledgeCode)
        {
            // The parameterless constructor leaves the code at the enum's default value.
            AcknowledgeCode = acknowledgeCode;
        }

        /// <summary>
        /// Gets or sets the ACKB.
        /// </summary>
        /// <value>The acknowledge code.</value>
        public TerminalMessageAcknowledgeCode AcknowledgeCode { get; set; }
    }
}
