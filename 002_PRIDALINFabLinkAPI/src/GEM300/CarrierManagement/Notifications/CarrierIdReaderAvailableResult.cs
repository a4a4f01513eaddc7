namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Holds the data with the resulting acknowledge for a <see cref="CarrierIdReaderAvailableArguments"/> request.
    /// </summary>
    /// <remarks>Contains status response for event <see cref="CarrierIdManager.NotifyCarrierIdReaderAvailable"/></remarks>
    public sealed class CarrierIdReaderAvailableResult : ResultWithErrorBase
    {
        /// <summary>
        /// Acknowledge only; no extra data.
        /// </summary>
        public CarrierIdReaderAvailableResult(bool acknowledge)
            : base(acknowledge)
        {
        }
    }
}
