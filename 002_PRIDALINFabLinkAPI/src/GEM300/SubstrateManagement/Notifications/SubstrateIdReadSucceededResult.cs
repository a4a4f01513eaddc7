namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Represents the result of a successful substrate ID reading.
    /// </summary>
    public sealed class SubstrateIdReadSucceededResult : ResultWithErrorBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SubstrateIdReadSucceededResult"/> class.
        /// </summary>
        /// <param name="acknowledge">True if the arguments were accepted. Otherwise false.</param>
        public SubstrateIdReadSucceededResult(bool acknowledge)
            : base(acknowledge)
        {
        }

        /// <summary>
        /// Gets or sets the substrate ID reading state.
        /// </summary>
        public SubstrateIdReadingState? IdReadingState { get; set; }
    }
}
