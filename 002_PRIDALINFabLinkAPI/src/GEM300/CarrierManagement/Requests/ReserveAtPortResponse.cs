/*
 * Answers a port reservation request with one CarrierAcknowledge code, stored by
 * ResponseWithErrorBase; it adds no data of its own.
 */
namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Reserve at port response.
    /// </summary>
    public sealed class ReserveAtPortResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        public ReserveAtPortResponse(CarrierAcknowledge acknowledge)
            : base(acknowledge)
        {
        }
    }
}
