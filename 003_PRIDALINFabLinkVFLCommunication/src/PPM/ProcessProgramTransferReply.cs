namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
    /// <summary>
    /// Represents the reply of a transfer of one process program (S7F3) and the acknowledgement (S7F4).
    /// </summary>
    public abstract class ProcessProgramTransferReply
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessProgramTransferReply"/> class.
        /// </summary>
        protected ProcessProgramTransferReply()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ProcessProgramTransferReply"/> class.
        /// </summary>
        /// <param name="acknowledgeCode">The <see cref="ProcessProgramTransferAcknowledgeCode"/> to indicate whether the request was successful.</param>
        protected ProcessProgramTransferReply(ProcessProgramTransferAcknowledgeCode acknowledgeCode)
        {
            // The acknowledge code is the only state; the parameterless constructor leaves it at
            // the enum default.
            AcknowledgeCode = acknowledgeCode;
        }

        /// <summary>
        /// Gets or sets the <see cref="ProcessProgramTransferAcknowledgeCode"/>.
        /// </summary>
        public ProcessProgramTransferAcknowledgeCode AcknowledgeCode { get; set; }
    }
}
