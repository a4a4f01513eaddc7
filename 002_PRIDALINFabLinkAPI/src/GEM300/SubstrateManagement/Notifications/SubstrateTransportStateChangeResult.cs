namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Represents the result of the substrate transport state change notification.
    /// </summary>
    public sealed class SubstrateTransportStateChangeResult : ResultWithErrorBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SubstrateTransportStateChangeResult"/> class.
        /// </summary>
        /// <param name="acknowledge">True if the arguments were accepted. Otherwise false.</param>
        public SubstrateTransportStateChangeResult(bool acknowledge)
            : base(acknowledge)
        {
        }
    }
}
