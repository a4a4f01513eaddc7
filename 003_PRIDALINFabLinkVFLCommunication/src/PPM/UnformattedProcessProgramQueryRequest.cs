namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
    /// <summary>
    /// Represents a request for an unformatted process program (S7F5).
    /// </summary>
    public class UnformattedProcessProgramQueryRequest : ProcessProgramQueryRequestBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnformattedProcessProgramQueryRequest"/> class.
        /// </summary>
        public UnformattedProcessProgramQueryRequest()
        {
            // Format is set in the base constructor path so every instance, including the
            // name-only one, reports Unformatted.
            Format = TransferFormat.Unformatted;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnformattedProcessProgramQueryRequest"/> class.
        /// </summary>
        /// <param name="processProgramName">The <see cref="ProcessProgramName"/> to set.</param>
        public UnformattedProcessProgramQueryRequest(string processProgramName) : this()
        {
            // The name is stored unchecked; null is allowed here and logged as the placeholder
            // when sent.
            ProcessProgramName = processProgramName;
        }
    }
}
