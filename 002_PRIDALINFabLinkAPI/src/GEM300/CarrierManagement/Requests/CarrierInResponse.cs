using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="CarrierInRequest"/>. 
    /// </summary>
    public sealed class CarrierInResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        /// <summary>
        /// Acknowledge and errors for the carrier-in notice.
        /// </summary>
        public CarrierInResponse(CarrierAcknowledge acknowledge) : base(acknowledge)
        {
        }
    }
}
