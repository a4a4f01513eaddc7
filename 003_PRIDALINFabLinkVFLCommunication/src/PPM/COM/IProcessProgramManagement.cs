/*
 * Exposes process program management to COM as three interfaces: a dispatch interface of commands,
 * a dual event interface of notifications, and a factory that builds the command interface over an
 * IVFLCommunicationClient. For DispIds 1 to 8 each command shares its id with the event describing
 * the opposite direction, so UploadUnformattedProcessProgram and
 * UnformattedProcessProgramDownloaded both use 3. Replies outside that range sit one id above
 * their request event, as with delete (17 and 18) and directory (19 and 20).
 */
using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication.PPM.COM
{
    /// <summary>
    /// COM interface for the process program management.
    /// </summary>
    [ComVisible(true)]
    [Guid("2DDD9147-FAD0-483B-873C-270002B28F77")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IProcessProgramManagement
    {
        /// <summary>
        /// Announces an upload by name and length; the matching answer event is
        /// ProcessProgramUploadInquireAcknowledged, DispId 2.
        /// </summary>
        [DispId(1)]
        void InquireProcessProgramUpload(string processProgramName, int processProgramLength);

        /// <summary>
        /// Answers a ProcessProgramDownloadInquired event, which carries the same DispId 1 as
        /// InquireProcessProgramUpload.
        /// </summary>
        [DispId(2)]
        void AcknowledgeProcessProgramDownloadInquire(ProcessProgramLoadInquireAcknowledgeCode acknowledgeCode);

        [DispId(3)]
        void UploadUnformattedProcessProgram(string processProgramName, byte[] processProgramContent);

        /// <summary>
        /// Answers the download events with DispId 3 or 7 using a transfer acknowledge code.
        /// </summary>
        [DispId(4)]
        void AcknowledgeProcessProgramDownload(ProcessProgramTransferAcknowledgeCode acknowledgeCode);

        /// <summary>
        /// Asks for a program by name; the content comes back through
        /// RequestedUnformattedProcessProgramDownloaded, DispId 6.
        /// </summary>
        [DispId(5)]
        void RequestUnformattedProcessProgramDownload(string processProgramName);

        /// <summary>
        /// Answers ProcessProgramUploadRequested with the requested name and content.
        /// </summary>
        [DispId(6)]
        void UploadRequestedUnformattedProcessProgram(string processProgramName, byte[] processProgramContent);

        /// <summary>
        /// Like UploadUnformattedProcessProgram but also states whether the body is ASCII or
        /// binary.
        /// </summary>
        [DispId(7)]
        void UploadUnformattedPpWithBodyFormat(string processProgramName, byte[] processProgramContent, ProcessProgramBodyFormat bodyFormat);

        [DispId(8)]
        void UploadRequestedUnformattedPpWithBodyFormat(string processProgramName, byte[] processProgramContent, ProcessProgramBodyFormat bodyFormat);

        /// <summary>
        /// Answers DeleteProcessProgramRequested, which uses DispId 17.
        /// </summary>
        [DispId(18)]
        void AcknowledgeDeleteProcessProgram(ProcessProgramDeleteAcknowledgeCode acknowledgeCode);

        /// <summary>
        /// Answers ProcessProgramDirectoryRequested, DispId 19, with all program names as a string
        /// array.
        /// </summary>
        [DispId(20)]
        void SendProcessProgramDirectory(string[] processProgramNames);

        /// <summary>
        /// The notify commands from 30 to 32 have no answer event; the ones from 35 to 37 add an
        /// initiator string.
        /// </summary>
        [DispId(30)]
        void NotifyProcessProgramCreation(string processProgramName);

        [DispId(31)]
        void NotifyProcessProgramModification(string processProgramName);

        [DispId(32)]
        void NotifyProcessProgramDeletion(string processProgramName);

        /// <summary>
        /// The answer arrives as ProcessProgramAvailabilityData, DispId 22, with unformatted and
        /// formatted lengths.
        /// </summary>
        [DispId(33)]
        void RequestProcessProgramAvailable(string processProgramName);

        /// <summary>
        /// Answers ProcessProgramAvailableRequested, DispId 21, with both body lengths in bytes as
        /// unsigned 64-bit values.
        /// </summary>
        [DispId(34)]
        void SendProcessProgramAvailabilityData(string processProgramName, ulong unformattedLength, ulong formattedLength);

        [DispId(35)]
        void NotifyProcessProgramCreationWithInitiator(string processProgramName, string initiator);

        [DispId(36)]
        void NotifyProcessProgramModificationWithInitiator(string processProgramName, string initiator);

        [DispId(37)]
        void NotifyProcessProgramDeletionWithInitiator(string processProgramName, string initiator);
    }

    /// <summary>
    /// COM event interface for the process program management.
    /// </summary>
    [ComVisible(true)]
    [Guid("05CE3C27-80E8-49A4-AA2B-614C1E1D2775")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IProcessProgramManagementEvents
    {
        [DispId(1)]
        void ProcessProgramDownloadInquired(string processProgramName, int processProgramLength);

        [DispId(2)]
        void ProcessProgramUploadInquireAcknowledged(ProcessProgramLoadInquireAcknowledgeCode acknowledgeCode);

        [DispId(3)]
        void UnformattedProcessProgramDownloaded(string processProgramName, byte[] processProgramContent);

        [DispId(4)]
        void ProcessProgramUploadAcknowledged(ProcessProgramTransferAcknowledgeCode acknowledgeCode);

        [DispId(5)]
        void ProcessProgramUploadRequested(string processProgramName);

        [DispId(6)]
        void RequestedUnformattedProcessProgramDownloaded(string processProgramName, byte[] processProgramContent);

        [DispId(7)]
        void UnformattedPpWithBodyFormatDownloaded(string processProgramName, byte[] processProgramContent, ProcessProgramBodyFormat bodyFormat);

        [DispId(8)]
        void RequestedUnformattedPpWithBodyFormatDownloaded(string processProgramName, byte[] processProgramContent, ProcessProgramBodyFormat bodyFormat);

        /// <summary>
        /// Carries every name the delete request lists, so one reply at DispId 18 covers the whole
        /// array.
        /// </summary>
        [DispId(17)]
        void DeleteProcessProgramRequested(string[] processProgramNames);

        [DispId(19)]
        void ProcessProgramDirectoryRequested();

        [DispId(21)]
        void ProcessProgramAvailableRequested(string processProgramName);

        [DispId(22)]
        void ProcessProgramAvailabilityData(string processProgramName, ulong unformattedLength, ulong formattedLength);

        /// <summary>
        /// Placed at 1000, apart from the message ids, and reports failures as plain text.
        /// </summary>
        [DispId(1000)]
        void ErrorOccurred(string message);
    }

    /// <summary>
    /// COM factory for the process program management.
    /// </summary>
    [ComVisible(true)]
    [Guid("5E723C19-A338-400E-B2B6-DD6DFBD17D95")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IProcessProgramManagementFactory
    {
        /// <summary>
        /// Builds the command interface bound to one given communication client.
        /// </summary>
        IProcessProgramManagement Create(IVFLCommunicationClient communication);
    }
}
