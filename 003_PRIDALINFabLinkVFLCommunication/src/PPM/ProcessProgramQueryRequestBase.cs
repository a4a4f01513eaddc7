namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
    /// <summary>
    /// Represents the base class for process program requests (S7F5).
    /// </summary>
    public abstract class ProcessProgramQueryRequestBase
    {
        /// <summary>
        /// Gets or sets the name for the process program to query.
        /// </summary>
        /// <remarks>
        /// It's important to note that he PPID is used to identify the process program that has to be sent.
        /// It does not contain directory information.
        /// </remarks>
        public string ProcessProgramName { get; set; }

        /// <summary>
        /// Gets or sets the format of the process program that should be queried.
        /// </summary>
        public TransferFormat Format { get; set; }
    }
}
