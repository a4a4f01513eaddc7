namespace PRIDALIN.FabLink.VFLCommunication.PPM.COM
{
    /// <summary>
    /// Handles the SEMI Host Process Program Available Request
    /// </summary>
    /// <param name="processProgramName">Contains the process program name </param>
    public delegate void ProcessProgramAvailabilityRequestHandler(string processProgramName);

    /// <summary>
    /// Handles the SEMI Host Process Program Available Data
    /// </summary>
    /// <param name="processProgramName">Contains the process program name </param>
    /// <param name="unformattedLength">Contains the process program length when unformatted</param>
    /// <param name="formattedLength">Contains the process programm length when formatted according to use case E38.7/7.8.3</param>
    public delegate void ProcessProgramAvailabilityDataHandler(string processProgramName, ulong unformattedLength, ulong formattedLength);

    /// <summary>
    /// Handles the EHS ProcessProgramDirectory Request
    /// </summary>
    public delegate void ProcessProgramDirectoryRequestHandler();

    /// <summary>
    /// One call may carry several names for deletion.
    /// </summary>
    public delegate void DeleteProcessProgramHandler(string[] processProgramNames);

    public delegate void ErrorHandler(string message);

    /// <summary>
    /// processProgramLength is an int, so it covers lengths up to about 2 GB only.
    /// </summary>
    public delegate void ProcessProgramDownloadInquireHandler(string processProgramName, int processProgramLength);

    public delegate void ProcessProgramUploadAcknowledgeHandler(ProcessProgramTransferAcknowledgeCode acknowledgeCode);

    public delegate void ProcessProgramUploadInquireAcknowledgeHandler(ProcessProgramLoadInquireAcknowledgeCode acknowledgeCode);

    public delegate void ProcessProgramUploadRequestHandler(string processProgramName);

    /// <summary>
    /// The WithBodyFormat variants add whether the body is ASCII or binary.
    /// </summary>
    public delegate void RequestedUnformattedPpWithBodyFormatDownloadHandler(string processProgramName, byte[] processProgramContent, ProcessProgramBodyFormat bodyFormat);

    public delegate void RequestedUnformattedProcessProgramDownloadHandler(string processProgramName, byte[] processProgramContent);

    public delegate void UnformattedPpWithBodyFormatDownloadHandler(string processProgramName, byte[] processProgramContent, ProcessProgramBodyFormat bodyFormat);

    public delegate void UnformattedProcessProgramDownloadHandler(string processProgramName, byte[] processProgramContent);
}
