namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Result for carrier location change.
    /// </summary>
    /// <seealso cref="PRIDALIN.FabLink.API.GEM300.Common.ResultWithErrorBase" />
    public sealed class CarrierLocationChangeResult : ResultWithErrorBase
    {
        /// <summary>
        /// Acknowledge-only result.
        /// </summary>
        public CarrierLocationChangeResult(bool acknowledge)
            : base(acknowledge)
        {
        }
    }
}
