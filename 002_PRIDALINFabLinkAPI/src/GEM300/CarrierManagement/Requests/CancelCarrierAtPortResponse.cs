/*
 * Pairs the CarrierAcknowledge for a cancel-carrier-at-port request with inherited reply errors.
 */
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="CancelCarrierAtPortRequest"/>. 
    /// </summary>
    public sealed class CancelCarrierAtPortResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        /// <summary>
        /// Only the acknowledge is passed in; the inherited ErrorList starts empty.
        /// </summary>
        public CancelCarrierAtPortResponse(CarrierAcknowledge acknowledge) : base(acknowledge)
        {
        }
    }
}
