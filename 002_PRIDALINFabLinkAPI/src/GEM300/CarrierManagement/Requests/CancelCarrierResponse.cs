using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="CancelCarrierRequest"/>. 
    /// </summary>
    public sealed class CancelCarrierResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        /// <summary>
        /// Acknowledge and any host errors.
        /// </summary>
        public CancelCarrierResponse(CarrierAcknowledge acknowledge) : base(acknowledge)
        {
        }
    }
}
