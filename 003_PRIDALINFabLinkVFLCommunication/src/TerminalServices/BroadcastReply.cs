namespace PRIDALIN.FabLink.VFLCommunication.TerminalServices
{
    using PRIDALIN.FabLink.VFLCommunication.Client;
    using PRIDALIN.FabLink.VFLCommunication.Messaging;

    /// <summary>
    /// The broadcast message reply.
    /// </summary>
    public class BroadcastReply
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastReply"/> class.
        /// </summary>
        public BroadcastReply()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastReply"/> class.
        /// </summary>
        /// <param name="acknowledgeCode">The acknowledge code.</param>
        public BroadcastReply(TerminalMessageAcknowledgeCode acknowledgeCode)
        {
            // The parameterless constructor leaves the code at the enum's default value.
            AcknowledgeCode = acknowledgeCode;
        }

        /// <summary>
        /// Gets or sets the ACKB.
        /// </summary>
        public TerminalMessageAcknowledgeCode AcknowledgeCode { get; set; }
    }
}
