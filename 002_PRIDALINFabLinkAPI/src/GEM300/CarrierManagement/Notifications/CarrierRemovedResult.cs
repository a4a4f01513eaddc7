namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Result for the carrier removed event.
    /// </summary>
    /// <seealso cref="PRIDALIN.FabLink.API.GEM300.Common.ResultWithErrorBase" />
    public sealed class CarrierRemovedResult : ResultWithErrorBase
    {
        /// <summary>
        /// Acknowledge-only result.
        /// </summary>
        public CarrierRemovedResult(bool acknowledge)
            : base(acknowledge)
        {
        }
    }
}
