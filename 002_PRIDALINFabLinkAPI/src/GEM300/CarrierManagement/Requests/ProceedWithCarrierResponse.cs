/*
 * Answers a proceed-with-carrier request with a CarrierAcknowledge code, so a refusal can say why
 * rather than only yes or no.
 */
namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Proceed with carrier response.
    /// </summary>
    public sealed class ProceedWithCarrierResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        public ProceedWithCarrierResponse(CarrierAcknowledge acknowledge)
            : base(acknowledge)
        {
        }
    }
}
