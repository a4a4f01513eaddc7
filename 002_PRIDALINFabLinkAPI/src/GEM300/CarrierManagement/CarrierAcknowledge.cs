/*
 * Acknowledge codes 0 to 6 that answer carrier requests, each with a readable description; the
 * last three members are extra names for existing codes.
 */
namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement
{
    using System.ComponentModel;

    /// <summary>
    /// Acknowledge used for carriers.
    /// </summary>
    public enum CarrierAcknowledge
    {
        [Description("Acknowledged.")]
        Acknowledge = 0,

        [Description("Invalid Command.")]
        InvalidCommand = 1,
        
        [Description("Not Now.")]
        NotNow = 2,

        [Description("Invalid Data.")]
        InvalidData = 3,

        [Description("Later.")]
        Later = 4,

        [Description("Invalid State.")]
        InvalidState = 5,

        [Description("Cannot perform.")]
        Error = 6,

        // Names of the same codes in newer FabLink versions.
        Ok = Acknowledge,
        /// <summary>
        /// These two and InvalidData all equal 3, so a received 3 matches all three names and a
        /// switch may list only one.
        /// </summary>
        SlotNotAvailable = InvalidData,
        CarrierIdentifierUnknown = InvalidData,
    }
}
