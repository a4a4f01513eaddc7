/*
 * Pairs the CarrierAcknowledge for a carrier tag write with inherited reply errors; unlike the
 * read response it carries no data.
 */
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="CarrierTagWriteDataRequest"/>. 
    /// </summary>
    public sealed class CarrierTagWriteDataResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        public CarrierTagWriteDataResponse(CarrierAcknowledge acknowledge) : base(acknowledge)
        {
        }
    }
}
