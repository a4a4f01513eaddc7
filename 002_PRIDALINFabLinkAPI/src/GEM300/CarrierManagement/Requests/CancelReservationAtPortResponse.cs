/*
 * Pairs the CarrierAcknowledge for a cancel-reservation-at-port request with inherited reply
 * errors.
 */
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="CancelReservationAtPortRequest"/>.
    /// </summary>
    public sealed class CancelReservationAtPortResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        /// <summary>
        /// Only the acknowledge is set; errors go into the inherited ErrorList, which starts empty.
        /// </summary>
        public CancelReservationAtPortResponse(CarrierAcknowledge acknowledge) : base(acknowledge)
        {
        }
    }
}
