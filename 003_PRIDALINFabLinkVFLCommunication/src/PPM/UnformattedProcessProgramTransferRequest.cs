namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
    /// <summary>
    /// Represents a transfer of one unformatted process program (S7F3).
    /// </summary>
    public class UnformattedProcessProgramTransferRequest : ProcessProgramTransferRequestBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnformattedProcessProgramTransferRequest"/> class.
        /// </summary>
        public UnformattedProcessProgramTransferRequest()
        {
            // Format is always Unformatted, because the overload chains here through this().
            Format = TransferFormat.Unformatted;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnformattedProcessProgramTransferRequest"/> class.
        /// </summary>
        /// <param name="processProgramName">The <see cref="ProcessProgramName"/> to set.</param>
        /// <param name="content">The <see cref="Content"/> to set.</param>
        public UnformattedProcessProgramTransferRequest(string processProgramName, byte[] content) : this()
        {
            // The content array is stored by reference without a copy, so later changes by the
            // caller are visible in the request. BodyFormat keeps its default value unless it is
            // set afterwards.
            Content = content;
            ProcessProgramName = processProgramName;
        }

        /// <summary>
        /// Gets or sets the content of the process program.
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// Gets or sets the body format of the unformatted process program.
        /// </summary>
        public ProcessProgramBodyFormat BodyFormat { get; set; }
    }
}
