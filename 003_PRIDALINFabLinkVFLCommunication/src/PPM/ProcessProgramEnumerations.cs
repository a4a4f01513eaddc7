using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
    /// <summary>
    /// Format of a process program body.
    /// </summary>
    [ComVisible(true)]
    [Guid("66311BE9-35E6-4546-ACB3-F9269B1BE411")]
    public enum ProcessProgramBodyFormat : int
    {
        /// <summary>
        /// These values are fixed numbers that COM clients pass and store.
        /// </summary>
        Ascii = 0,
        Binary = 1,

        // Name in newer FabLink versions.
        BlockDataChunk = Binary,
    }

    /// <summary>
    /// Acknowledge codes for a process program delete request.
    /// </summary>
    [ComVisible(true)]
    [Guid("B8BD797B-5D2C-4341-A5F7-B358C2673583")]
    public enum ProcessProgramDeleteAcknowledgeCode : int
    {
        /// <summary>
        /// Matches ProcessProgramTransferAcknowledgeCode value for value; keep both in step.
        /// </summary>
        Accepted = 0,
        PermissionNotGranted = 1,
        LengthError = 2,
        MatrixOverflow = 3,
        IdentifierNotFound = 4,
        UnsupportedMode = 5,
        WillPerformLater = 6,
        OtherError = 7,

        // Names in newer FabLink versions.
        Acknowledge = Accepted,
        DeclineNotFound = IdentifierNotFound,
    }

    /// <summary>
    /// Acknowledge codes for a process program load inquire.
    /// </summary>
    [ComVisible(true)]
    [Guid("A626A58C-5437-45FE-840B-1E74168792E4")]
    public enum ProcessProgramLoadInquireAcknowledgeCode : int
    {
        /// <summary>
        /// The numbering here differs from the transfer codes: OtherError is 6, not 7.
        /// </summary>
        Ok = 0,
        AlreadyHave = 1,
        NoSpace = 2,
        InvalidIdentifier = 3,
        Busy = 4,
        NotAccepted = 5,
        OtherError = 6,

        // Names in newer FabLink versions.
        Accept = Ok,
        DeclineAlreadyExists = AlreadyHave,
    }

    /// <summary>
    /// Acknowledge codes for a process program transfer.
    /// </summary>
    [ComVisible(true)]
    [Guid("D533A712-4660-4E83-9714-41D38B895C09")]
    public enum ProcessProgramTransferAcknowledgeCode : int
    {
        Accepted = 0,
        PermissionNotGranted = 1,
        LengthError = 2,
        MatrixOverflow = 3,
        IdentifierNotFound = 4,
        UnsupportedMode = 5,
        WillPerformLater = 6,
        OtherError = 7,

        // Names in newer FabLink versions.
        Acknowledge = Accepted,
        DeclineFailedLoadProcessProgramLength = LengthError,
        DeclineRequestHostNotAllowed = PermissionNotGranted,
    }
}
