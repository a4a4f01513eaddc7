/*
 * Carrier action acknowledge codes are stored in a byte, with values 0 to 6 and aliases after
 * them.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum CarrierActionAcknowledgeCode : byte
    {
        OK = 0,
        InvalidCommand = 1,
        CanNotPerformNow = 2,
        InvalidDataOrArgument = 3,
        AcknowledgeLater = 4,
        Rejected = 5,
        CommandPerformedWithErrors = 6,
        /// <summary>
        /// Each alias equals an earlier code, so Acknowledge compares equal to OK and Denied
        /// compares equal to Rejected.
        /// </summary>
        Acknowledge = OK,
        WrongModeNotRemote = CanNotPerformNow,
        InvalidObject = InvalidDataOrArgument,
        Denied = Rejected,
    }
}
