/*
 * Holds one carrier's state as settable properties: slot and content lists, access, identifier and
 * slot-map status values, plus port, location, capacity and usage. It has no logic of its own.
 */
using System.Collections.Generic;
using PRIDALIN.FabLink.API.GEM300.CarrierManagement;

namespace PRIDALIN.FabLink.API.Internal
{
    public class CarrierData
    {
        /// <summary>
        /// Both lists start empty rather than null, though a caller can still assign null through
        /// the setter.
        /// </summary>
        public List<SlotState> SlotMap { get; set; } = new List<SlotState>();
        public CarrierAccessingState AccessingStatus { get; set; }
        public CarrierIdState IdentifierStatus { get; set; }
        public CarrierSlotMapState SlotMapStatus { get; set; }
        /// <summary>
        /// Nullable, so an unset port or capacity reads as null instead of zero.
        /// </summary>
        public byte? PortNumber { get; set; }
        public string Location { get; set; }
        public byte? Capacity { get; set; }
        public string Usage { get; set; }
        public List<CarrierContent> ContentMap { get; set; } = new List<CarrierContent>();
    }

}
