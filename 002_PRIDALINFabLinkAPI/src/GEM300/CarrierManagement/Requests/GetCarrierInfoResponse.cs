using System.Collections.Generic;
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="GetCarrierInfoRequest"/>.
    /// </summary>
    public sealed class GetCarrierInfoResponse : ResponseWithErrorBase<bool>
    {
        /// <param name="acknowledge">true if a carrier with the requested identifier exists, otherwise false.</param>
        public GetCarrierInfoResponse(bool acknowledge) : base(acknowledge)
        {
        }
        
        /// <summary>
        /// Load port of the present carrier. Range 0-255 
        /// </summary>
        public byte LoadPortIdentifier { get; set; }

        /// <summary>
        /// Accessing state value
        /// </summary>
        public CarrierAccessingState AccessingState { get; set; }

        /// <summary>
        /// Slot Map State value
        /// </summary>
        public CarrierSlotMapState SlotMapState { get; set; }

        /// <summary>
        /// Carrier id read state value
        /// </summary>
        public CarrierIdState CarrierIdState { get; set; }
        
        /// <summary>
        /// Maximum number of wafers the carrier can hold. 
        /// Range 0-255 
        /// </summary>
        public byte Capacity { get; set; }
        
        /// <summary>
        /// Carrier location status 
        /// </summary>
        public string Location { get; set; } = string.Empty;

        /// <summary>
        /// Carrier usage profile 
        /// </summary>
        public string Usage { get; set; } = string.Empty;
        
        /// <summary>
        /// Carrier contents map. 
        /// Returns LotId’s and SubstrateId’s in the carrier. 
        /// </summary>
        public IList<CarrierContent> ContentMap { get; } = new List<CarrierContent>();
        
        /// <summary>
        /// Carrier slot information map. 
        /// Returns slot contents information. 
        /// </summary>
        public IList<SlotState> SlotMap { get; } = new List<SlotState>();
    }
}
