namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     Synchronize carrier request.
    /// </summary>
    public class SynchronizeCarrierRequest
    {
        /// <summary>
        /// Internal, so only this assembly builds synchronisation requests. Only the identifier is
        /// validated; the nullable fields and both maps may be null.
        /// </summary>
        internal SynchronizeCarrierRequest(
            string carrierIdentifier, 
            CarrierIdState idState, 
            CarrierSlotMapState slotMapState,
            CarrierAccessingState accessingState, 
            byte? portNumber, 
            string location,
            string usage, 
            byte? capacity, 
            IEnumerable<SlotState> slotMap, 
            IEnumerable<CarrierContent> contentMap)
        {
            // The identifier is the one required field because it names the carrier being
            // synchronised.
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }

            this.CarrierIdentifier = carrierIdentifier;
            this.IdState = idState;
            this.SlotMapState = slotMapState;
            this.AccessingState = accessingState;
            this.PortNumber = portNumber;
            this.Location = location;
            this.Usage = usage;
            this.Capacity = capacity;
            // The sequences are stored uncopied; a lazy enumerable is evaluated only when a reader
            // enumerates it.
            this.SlotMap = slotMap;
            this.ContentMap = contentMap;
        }

        /// <summary>
        /// Gets the carrier identifier.
        /// </summary>
        /// <value>
        /// The carrier identifier.
        /// </value>
        public string CarrierIdentifier { get; }

        /// <summary>
        /// Gets the id state of the carrier.
        /// </summary>
        /// <value>
        /// The state of the id.
        /// </value>
        public CarrierIdState IdState { get; }

        /// <summary>
        ///   Gets the state of the slot map.
        /// </summary>
        /// <value>
        /// The state of the slot map.
        /// </value>
        public CarrierSlotMapState SlotMapState { get; }

        /// <summary>
        /// Gets the state of the carrier access.
        /// </summary>
        /// <value>
        /// The state of the carrier access.
        /// </value>
        public CarrierAccessingState AccessingState { get; }

        /// <summary>
        /// Gets the number of the port on which the carrier is present.
        /// </summary>
        /// <value>
        /// The number of the load port.
        /// </value>
        public byte? PortNumber { get; }

        /// <summary>
        /// Gets the location of the carrier.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        public string Location { get; }

        /// <summary>
        /// Gets the usage of the carrier.
        /// </summary>
        /// <value>
        /// The usage.
        /// </value>
        public string Usage { get; }

        /// <summary>
        /// Gets the capacity of the carrier.
        /// </summary>
        /// <value>
        /// The capacity.
        /// </value>
        public byte? Capacity { get; }

        /// <summary>
        /// Gets the slot map.
        /// </summary>
        /// <value>
        /// The slot map.
        /// </value>
        public IEnumerable<SlotState> SlotMap { get; }

        /// <summary>
        /// Gets the content map.
        /// </summary>
        /// <value>
        /// The content map.
        /// </value>
        public IEnumerable<CarrierContent> ContentMap { get; }
    }
}
