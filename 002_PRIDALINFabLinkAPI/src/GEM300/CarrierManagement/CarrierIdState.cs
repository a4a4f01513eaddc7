namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement
{
    using System.ComponentModel;

    /// <summary>
    /// Possible states of a carrier's ID.
    /// </summary>
    public enum CarrierIdState
    {
        /// <summary>
        /// Values 0 to 3 are the ID states.
        /// </summary>
        [Description("The default state. Read has not been invoked yet.")]
        NotRead = 0,

        [Description("ID has been read. Host is asked for verification.")]
        WaitingForHost = 1,

        [Description("ID could be verified successfully.")]
        VerificationOk = 2,

       [Description("ID verification failed.")]
        VerificationFailed = 3,

        /// <summary>
        /// Pseudo carrier ID state. Should only be used for host synchronization purposes.
        /// </summary>
        [Description("No carrier ID state.")]
        NoState = 254,

        // Name of VerificationOk in newer FabLink versions.
        Verified = VerificationOk,

        /// <summary>
        /// States that newer FabLink servers report besides 0 to 3: the ID was already set (the
        /// carrier was bound before it was read), and the ID is a virtual tag the server made up.
        /// </summary>
        AlreadySet = 4,

        VirtualTag = 5,
    }
}
