/*
 * Result type of the handler delegate called on slot map state changes.
 */
using WELRORA.SecsGemUsingFabLink.Helper;

namespace WELRORA.SecsGemUsingFabLink.Models
{
    public class CurrentCarrierSlotMapStateResponse
    {
        public CarrierManagementSlotMapState State { get; set; }
    }
}
