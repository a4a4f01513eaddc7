/*
 * Pairs the CarrierAcknowledge for a cancel-carrier-notification request with inherited reply
 * errors.
 */
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="CancelCarrierNotificationRequest"/>. 
    /// </summary>
    public sealed class CancelCarrierNotificationResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        /// <summary>
        /// Errors are not passed here; the inherited ErrorList starts empty.
        /// </summary>
        public CancelCarrierNotificationResponse(CarrierAcknowledge acknowledge) : base(acknowledge)
        {
        }
    }
}
