namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
    /// <summary>
    /// Represents a reply to a request of an unformatted process program (S7F5 -> S7F6).
    /// </summary>
    public class UnformattedProcessProgramQueryReply : ProcessProgramQueryReplyBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnformattedProcessProgramQueryReply"/> class.
        /// </summary>
        public UnformattedProcessProgramQueryReply()
        {
            // Subclasses fix Format so callers cannot build an unformatted reply with a different
            // format.
            Format = TransferFormat.Unformatted;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnformattedProcessProgramQueryReply"/> class.
        /// </summary>
        /// <param name="processProgramName">The <see cref="ProcessProgramName"/> to set.</param>
        /// <param name="content">The <see cref="Content"/> to set.</param>
        public UnformattedProcessProgramQueryReply(string processProgramName, byte[] content) : this()
        {
            // Content may be null or empty; it is stored as given with no copy or check.
            // BodyFormat is left at its default.
            ProcessProgramName = processProgramName;
            Content = content;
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
