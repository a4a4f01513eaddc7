/*
 * Carries the carrier state passed to the handler that the CurrentCarrierManagementState setter
 * calls.
 */
using WELRORA.SecsGemUsingFabLink.Helper;

namespace WELRORA.SecsGemUsingFabLink.Models
{
    public class CurrentCarrierManagementStateRequest
    {

        public CarrierManagementState State { get; set; }
    }
}
