using System.Collections.Generic;
using System.Linq;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement
{
    /// <summary>
    /// Additional information for carrier management.
    /// </summary>
    public class CarrierAttributeChanges
    {
        private IList<SlotState> slotMap;
        private IList<CarrierContent> contentMap;
        
        /// <summary>
        /// Indicates pre-determined number of substrates in the carrier in range of int 0 - 255
        /// </summary>
        public byte? SubstrateCount { get; set; }
        
        /// <summary>
        /// Indicates pre-determined usage of the carrier
        /// </summary>
        public string Usage { get; set; }
        
        /// <summary>
        /// Indicates substrate holding capacity in range of int 0 - 255
        /// </summary>
        public byte? Capacity { get; set; }
        
        /// <summary>
        /// Indicates a map to indicate each slot information
        /// </summary>
        public IList<SlotState> SlotMap
        {
            get => slotMap;
            // Keeps a copy, so later changes to the caller's list do not show here; null stays
            // null.
            set => slotMap = value?.ToList();
        }
        
        /// <summary>
        /// Indicates contents in the carrier
        /// </summary>
        public IList<CarrierContent> ContentMap
        {
            get => contentMap;
            // Keeps a copy of the caller's list in the same way, and null is kept as null.
            set => contentMap = value?.ToList();
        }
    }
}
