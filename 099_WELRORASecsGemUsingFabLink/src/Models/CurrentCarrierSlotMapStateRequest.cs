/*
 * Carries the slot map state passed to the handler that the CurrentCarrierSlotMapState setter
 * calls.
 */
using WELRORA.SecsGemUsingFabLink.Helper;

namespace WELRORA.SecsGemUsingFabLink.Models
{
    public class CurrentCarrierSlotMapStateRequest
    {
        public CarrierManagementSlotMapState State { get; set; }
    }
}
