using System.Runtime.InteropServices;
using System;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Delegate for init request event.
    /// </summary>
    public delegate void InitRequestReceivedHandler();

    /// <summary>
    /// The delegates take a single args object rather than sender and args so COM event sinks can
    /// bind to them.
    /// </summary>
    public delegate void StatusInformationEventHandler(StatusInformationEventArgs args);
    public delegate void LogMessageEventHandler(LogMessage args);
    /// <summary>
    /// Both PPM directory delegates are obsolete; ProcessProgramDirectoryRequest messages replace
    /// them.
    /// </summary>
    [Obsolete("Please the use corresponding methods with the messages ProcessProgramDirectoryRequest and ProcessProgramDirectoryReply in the IProcessProgramManagementinterface.")]
    public delegate void PPM_EPPDRequestReceivedHandler();
    [Obsolete("Please the use corresponding methods with the messages ProcessProgramDirectoryRequest and ProcessProgramDirectoryReply in the IProcessProgramManagementinterface.")]
    public delegate void ProcessProgramsRequestReceivedHandler();

    /// <summary>
    /// No explicit values are given, so Ok is 0 and the rest count up in order; reordering members
    /// changes the codes on the wire.
    /// </summary>
    public enum RemoteCommandAcknowledgeCode
    {
        /// <summary>
        /// Commmand accepted.
        /// </summary>
        Ok,

        /// <summary>
        /// Command not exist.
        /// </summary>
        CommandNotExist,

        /// <summary>
        /// Cannot perform now.
        /// </summary>
        CannotPerformNow,

        /// <summary>
        /// Parameter invalid.
        /// </summary>
        ParameterInvalid,

        /// <summary>
        /// Will perform at a later time.
        /// </summary>
        WillPerfomLater,

        /// <summary>
        /// Command rejected.
        /// </summary>
        Rejected,

        /// <summary>
        /// No such object exist.
        /// </summary>
        NoSuchObjectExist,

        // Names of the same codes in newer FabLink versions (HCACK 0, 1, 2, 4, 5).
        OK = Ok,
        UnknownCommand = CommandNotExist,
        DoesNotExist = CommandNotExist,
        CannotPerform = CannotPerformNow,
        EnterApprovedState = WillPerfomLater,
        AlreadyInDesiredCondition = Rejected,
    }

    /// <summary>
    /// ParameterNameNotValid is documented as an out-of-bounds value, not a bad name.
    /// </summary>
    public enum RemoteCommandParameterAcknowledgeCode
    {
        /// <summary>
        /// Parameter name OK.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Parameter name not exist.
        /// </summary>
        ParameterNameNotExist,

        /// <summary>
        /// Illegal parameter value.
        /// </summary>
        IllegalValue,

        /// <summary>
        /// Illegal parameter format.
        /// </summary>
        IllegalFormat,

        /// <summary>
        /// Parameter value is not within bounds.
        /// </summary>
        ParameterNameNotValid,
    }

    /// <summary>
    /// The values skip 2 and 3, so do not renumber; the numbers are compared as they stand.
    /// </summary>
    [ComVisible(true)]
    public enum SpoolState : int
    {
        /// <summary>
        /// Spool state is not defined.
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Spooling deactivated.
        /// </summary>
        Inactive = 1,

        /// <summary>
        /// No Spool data transferred to EAP.
        /// </summary>
        NoSpoolData = 4,

        /// <summary>
        /// Spool data transferred from EAP to SEMI Host.
        /// </summary>
        TransmitSpoolData = 5,

        /// <summary>
        /// All spooled messages deleted from EAP Spool.
        /// </summary>
        PurgeSpoolData = 6
    }
}
