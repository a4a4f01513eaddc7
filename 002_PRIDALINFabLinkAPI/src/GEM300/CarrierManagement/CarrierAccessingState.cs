namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement
{
    using System.ComponentModel;

    /// <summary>
    ///     The carriers accessing state.
    /// </summary>
    public enum CarrierAccessingState
    {
        /// <summary>
        ///     The default access state. Only valid during creation of thew object.
        /// </summary>
        [Description("The carrier is newly introduced and not accessed since.")]
        NotAccessed = 0,

        /// <summary>
        ///     The in access state.
        /// </summary>
        [Description("Carrier processing started.")]
        InAccess,

        /// <summary>
        ///     The completed state.
        /// </summary>
        [Description("Carrier processing successfully finished.")]
        Completed,

        /// <summary>
        ///     The stopped state.
        /// </summary>
        [Description("Carrier processing stopped with errors.")]
        Stopped,
    }
}
