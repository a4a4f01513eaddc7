namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement
{
    using System.ComponentModel;

    /// <summary>
    /// Possible carrier location usages according to the domains specified in the SEMI E15.1
    /// </summary>
    public enum CarrierLocationType
    {
        /// <summary>
        /// Numbering starts at 1; there is no 0 member, so default(CarrierLocationType) is not a
        /// named value.
        /// </summary>
        [Description("Carrier clamped at the location.")]
        ClampedLocation = 1,

        [Description("Carrier is docked at the location.")]
        DockedLocation = 2,

        [Description("Carrier is located inside of the location.")]
        InternalLocation = 3,
    }
}
