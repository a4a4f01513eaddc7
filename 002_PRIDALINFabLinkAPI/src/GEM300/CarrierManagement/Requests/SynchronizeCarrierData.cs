/*
 * Mutable bag of one carrier's synchronization fields; it holds no identifier, because the
 * carriers request and response dictionaries key each entry by carrier identifier.
 */
namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    using System.Collections.Generic;

    public class SynchronizeCarrierData
    {
        public CarrierIdState IdState { get; set; }

        public CarrierSlotMapState SlotMapState { get; set; }

        public CarrierAccessingState AccessingState { get; set; }

        public byte? PortNumber { get; set; }

        public string Location { get; set; }

        public string Usage { get; set; }

        public byte? Capacity { get; set; }

        public IEnumerable<SlotState> SlotMap { get; set; }

        public IEnumerable<CarrierContent> ContentMap { get; set; }
    }
}
