namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// The result from a request to release a <see cref="Carrier"/>.
    /// </summary>
    /// <seealso cref="PRIDALIN.FabLink.API.GEM300.Common.ResultWithErrorBase" />
    public sealed class CarrierReleaseResult : ResultWithErrorBase
    {
        /// <summary>
        /// Acknowledge-only result.
        /// </summary>
        public CarrierReleaseResult(bool acknowledge)
            : base(acknowledge)
        {
        }
    }
}
