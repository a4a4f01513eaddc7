namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Represents the arguments of the substrate processing state change notification.
    /// </summary>
    public sealed class SubstrateProcessingStateChangeResult : ResultWithErrorBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SubstrateProcessingStateChangeResult"/> class.
        /// </summary>
        /// <param name="acknowledge">True if the arguments were accepted. Otherwise false.</param>
        public SubstrateProcessingStateChangeResult(bool acknowledge)
            : base(acknowledge)
        {
        }
    }
}
