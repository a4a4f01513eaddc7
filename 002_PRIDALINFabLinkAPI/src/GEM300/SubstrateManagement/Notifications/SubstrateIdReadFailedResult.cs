namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Represents the result of failed substrate ID.
    /// </summary>
    public sealed class SubstrateIdReadFailedResult : ResultWithErrorBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SubstrateIdReadFailedResult"/> class.
        /// </summary>
        /// <param name="acknowledge">True if the arguments were accepted. Otherwise false.</param>
        public SubstrateIdReadFailedResult(bool acknowledge)
            : base(acknowledge)
        {
        }

        /// <summary>
        /// Gets or sets the substrate ID reading state.
        /// </summary>
        public SubstrateIdReadingState? IdReadingState { get; set; }
    }
}
