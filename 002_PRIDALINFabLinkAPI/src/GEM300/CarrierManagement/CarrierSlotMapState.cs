namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement
{
    using System.ComponentModel;

    /// <summary>
    /// Describes possible states a carriers slot map can be in.
    /// </summary>
    public enum CarrierSlotMapState
    {
        /// <summary>
        /// Same numbering as CarrierIdState 0 to 3, with no pseudo state.
        /// </summary>
        [Description("The default slot map state. Read has not been invoked yet.")]
        NotRead = 0,

        [Description("Slot map has been read. Host is asked for verification.")]
        WaitingForHost = 1,

        [Description("Slot map could be verified successfully.")]
        VerificationOk = 2,

        [Description("Slot map verification failed.")]
        VerificationFailed = 3,
    }
}
