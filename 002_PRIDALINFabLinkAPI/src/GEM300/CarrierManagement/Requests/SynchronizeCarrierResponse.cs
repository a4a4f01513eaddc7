namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    ///     Synchronize carrier response.
    /// </summary>
    /// <seealso cref="ResponseBase{T}" />
    public class SynchronizeCarrierResponse : ResponseBase<bool>
    {
        /// <summary>
        /// The flag is the acknowledge sent back; FromRequest always passes true.
        /// </summary>
        public SynchronizeCarrierResponse(bool acknowledge)
            : base(acknowledge)
        {
        }

        /// <summary>
        /// Creates a response based on given request.
        /// </summary>
        /// <returns>A response with the data based on the given request.</returns>
        /// <param name="request">The request.</param>
        public static SynchronizeCarrierResponse FromRequest(SynchronizeCarrierRequest request)
        {
            // Guard so that a missing request fails with a clear argument error instead of a null
            // reference.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Echoes the request state back unchanged. The two maps are materialised with ToList
            // so the response holds fixed snapshots. A null map stays null rather than becoming
            // empty, and the carrier identifier itself is not copied.
            return new SynchronizeCarrierResponse(true)
                   {
                       IdState         = request.IdState,
                       SlotMapState    = request.SlotMapState,
                       AccessingState  = request.AccessingState,
                       PortNumber      = request.PortNumber,
                       Location        = request.Location,
                       Usage           = request.Usage,
                       Capacity        = request.Capacity,
                       SlotMap         = request.SlotMap?.ToList(),
                       ContentMap      = request.ContentMap?.ToList()
                   };
        }

        /// <summary>
        /// Gets or sets the state of the carrier id.
        /// </summary>
        /// <value>
        /// The state of the carrier id.
        /// </value>
        public CarrierIdState IdState { get; set; }

        /// <summary>
        /// Gets or sets the state of the slot map.
        /// </summary>
        /// <value>
        /// The state of the slot map.
        /// </value>
        public CarrierSlotMapState SlotMapState { get; set; }

        /// <summary>
        /// Gets or sets the state of the carrier access.
        /// </summary>
        /// <value>
        /// The state of the carrier access.
        /// </value>
        public CarrierAccessingState AccessingState { get; set; }

        /// <summary>
        /// Gets or sets the number of the load port.
        /// </summary>
        /// <value>
        /// The number of the load port.
        /// </value>
        public byte? PortNumber { get; set; }

        /// <summary>
        /// Gets or sets the location of the carrier.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the usage.
        /// </summary>
        /// <value>
        /// The usage.
        /// </value>
        public string Usage { get; set; }

        /// <summary>
        /// Gets or sets the capacity.
        /// </summary>
        /// <value>
        /// The capacity.
        /// </value>
        public byte? Capacity { get; set; }

        /// <summary>
        /// Gets or sets the slot map.
        /// </summary>
        /// <value>
        /// The slot map.
        /// </value>
        public IEnumerable<SlotState> SlotMap { get; set; }

        /// <summary>
        /// Gets or sets the content map.
        /// </summary>
        /// <value>
        /// The content map.
        /// </value>
        public IEnumerable<CarrierContent> ContentMap { get; set; }
    }
}
