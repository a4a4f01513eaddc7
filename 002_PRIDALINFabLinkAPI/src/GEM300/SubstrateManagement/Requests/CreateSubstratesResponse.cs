/*
 * Bulk create response that carries only the service acknowledgement passed to its base class.
 */
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    public sealed class CreateSubstratesResponse : ResponseWithErrorBase<ServiceAcknowledge>
    {
        public CreateSubstratesResponse(ServiceAcknowledge acknowledge)
            : base(acknowledge)
        {
        }
    }
}
