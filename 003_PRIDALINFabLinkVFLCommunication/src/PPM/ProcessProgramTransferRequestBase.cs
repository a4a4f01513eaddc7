namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
    /// <summary>
    /// Represents the base class for the transfer of one process program (S7F3).
    /// </summary>
    public abstract class ProcessProgramTransferRequestBase
    {
        /// <summary>
        /// Gets or sets the format of the process program.
        /// </summary>
        public TransferFormat Format { get; set; }

        /// <summary>
        /// Gets or sets the name for the process program.
        /// </summary>
        public string ProcessProgramName { get; set; }
    }
}
