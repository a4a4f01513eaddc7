/*
 * Pairs the CarrierAcknowledge for a carrier notification request with inherited reply errors.
 */
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="CarrierNotificationRequest"/>.
    /// </summary>
    public sealed class CarrierNotificationResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        /// <summary>
        /// Errors are not passed in; the inherited ErrorList starts empty.
        /// </summary>
        public CarrierNotificationResponse(CarrierAcknowledge acknowledge) : base(acknowledge)
        {
        }
    }
}
