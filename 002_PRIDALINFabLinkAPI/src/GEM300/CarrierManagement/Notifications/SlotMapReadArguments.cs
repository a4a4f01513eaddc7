namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class with information needed by the host to synchronize FabLink and host Slot map data / properties.
    /// </summary>
    /// <remarks>Contains all possible event arguments for notification <see cref="CarrierManager.NotifySlotMapRead"/></remarks>
    public sealed class SlotMapReadArguments
    {
        /// <summary>
        /// Either a carrier identifier or a non-zero port is required, as in
        /// CarrierReleaseArguments. The slot map must be non-null.
        /// </summary>
        public SlotMapReadArguments(string carrierIdentifier, byte loadPortIdentifier, IEnumerable<SlotState> slotMap)
        {
            // Port 0 means "not given", so FromLoadPort(0, map) throws.
            if (string.IsNullOrWhiteSpace(carrierIdentifier) && loadPortIdentifier == 0)
            {
                throw new ArgumentException("Either carrierIdentifier or loadPortIdentifier must be set. Both must not be empty.");
            }

            this.CarrierIdentifier = carrierIdentifier;
            this.LoadPortIdentifier = loadPortIdentifier;
            // ToList takes a snapshot, so later changes to the source sequence do not affect this
            // message. An empty map is allowed.
            this.SlotMap = slotMap?.ToList() ?? throw new ArgumentNullException(nameof(slotMap));
        }

        /// <summary>
        /// Gets the load port identifier where the carrier's content was read.
        /// </summary>
        /// <value>
        /// The load port identifier.
        /// </value>
        /// <remarks>This property is propagated to the host in the synchronization command. If passed to <see cref="CarrierManager.NotifySlotMapRead"/> it must not be 0.</remarks>
        public byte LoadPortIdentifier { get; }

        /// <summary>
        /// Gets the carrier identifier of the carrier whose content map should be marked as read.
        /// </summary>
        /// <value>
        /// The carrier identifier. Empty if carrier identifier is unknown.
        /// </value>
        /// <remarks>This property is propagated to the host in the synchronization command. If passed to <see cref="CarrierManager.NotifySlotMapRead"/> it must not be empty.</remarks>
        public string CarrierIdentifier { get; }

        /// <summary>
        /// Gets the slot map.
        /// </summary>
        /// <value>
        /// The slot map content description of the carrier.
        /// </value>
        public IList<SlotState> SlotMap { get; }

        /// <summary>
        /// Creates a new <see cref="SlotMapReadArguments"/> instance with the carrier's ID.
        /// </summary>
        /// <param name="carrierIdentifier">The carrier identifier.</param>
        /// <param name="slotMap">The slot map.</param>
        /// <returns>
        /// Instance of <see cref="SlotMapReadArguments" />.
        /// </returns>
        public static SlotMapReadArguments FromCarrier(string carrierIdentifier, IEnumerable<SlotState> slotMap)
        {
            // Port 0 selects carrier-based lookup.
            return new SlotMapReadArguments(carrierIdentifier, 0, slotMap);
        }

        /// <summary>
        /// Creates a new <see cref="SlotMapReadArguments"/> instance with load port number.
        /// </summary>
        /// <param name="loadPortIdentifier">Load port identifier.</param>
        /// <param name="slotMap">The slot map.</param>
        /// <returns>
        /// Instance of <see cref="SlotMapReadArguments" />.
        /// </returns>
        public static SlotMapReadArguments FromLoadPort(byte loadPortIdentifier, IEnumerable<SlotState> slotMap)
        {
            // Empty identifier selects port-based lookup.
            return new SlotMapReadArguments(string.Empty, loadPortIdentifier, slotMap);
        }
    }
}
