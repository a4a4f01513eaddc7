/*
 * Result type of the handler delegate called on carrier management state changes.
 */
using WELRORA.SecsGemUsingFabLink.Helper;

namespace WELRORA.SecsGemUsingFabLink.Models
{
    public class CurrentCarrierManagementStateResponse
    {

        public CarrierManagementState State { get; set; }
    }
}
