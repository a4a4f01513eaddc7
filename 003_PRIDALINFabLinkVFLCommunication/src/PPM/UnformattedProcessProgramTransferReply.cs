namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
    /// <summary>
    /// Represents the reply of a transfer of one unformatted process program (S7F3) and the acknowledgement (S7F4).
    /// </summary>
    public class UnformattedProcessProgramTransferReply : ProcessProgramTransferReply
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnformattedProcessProgramTransferReply"/> class.
        /// </summary>
        public UnformattedProcessProgramTransferReply()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnformattedProcessProgramTransferReply"/> class.
        /// </summary>
        /// <param name="acknowledgeCode">The <see cref="AcknowledgeCode"/> for the request.</param>
        public UnformattedProcessProgramTransferReply(ProcessProgramTransferAcknowledgeCode acknowledgeCode) : base(acknowledgeCode)
        {
        }
    }
}
