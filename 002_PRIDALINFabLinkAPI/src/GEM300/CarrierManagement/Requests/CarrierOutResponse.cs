using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="CarrierOutRequest"/>.
    /// </summary>
    public sealed class CarrierOutResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        /// <summary>
        /// Acknowledge and errors for the carrier-out notice.
        /// </summary>
        public CarrierOutResponse(CarrierAcknowledge acknowledge) : base(acknowledge)
        {
        }
    }
}
