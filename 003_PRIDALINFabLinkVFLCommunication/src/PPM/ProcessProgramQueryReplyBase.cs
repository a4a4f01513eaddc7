namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
    /// <summary>
    /// Represents the base class for process program query replies (S7F6).
    /// </summary>
    public abstract class ProcessProgramQueryReplyBase
    {
        /// <summary>
        /// Gets or sets the name of the process program.
        /// </summary>
        public string ProcessProgramName { get; set; }

        /// <summary>
        /// Gets or sets the format of the process program.
        /// </summary>
        public TransferFormat Format { get; set; }
    }
}
