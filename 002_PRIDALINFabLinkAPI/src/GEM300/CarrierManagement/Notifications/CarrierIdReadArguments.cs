namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using System;

    /// <summary>
    /// Class with information needed by the host to synchronize FabLink and host CarrierId data / properties.
    /// </summary>
    /// <remarks>Contains all possible event arguments for notification <see cref="CarrierIdManager.NotifyCarrierIdRead"/></remarks>
    public sealed class CarrierIdReadArguments
    {
        /// <summary>
        /// Private so instances come only from the factories. An empty identifier marks a failed
        /// read.
        /// </summary>
        private CarrierIdReadArguments(string carrierIdentifier, byte loadPortIdentifier)
        {
            this.CarrierIdentifier = carrierIdentifier;
            this.LoadPortIdentifier = loadPortIdentifier;
        }

        /// <summary>
        /// Gets the carrier identifier of the carrier whose data should be synchronized.
        /// </summary>
        /// <value>
        /// The carrier identifier. Empty if carrier identifier is unknown.
        /// </value>
        /// <remarks>This property is propagated to the host in the synchronization command.</remarks>
        public string CarrierIdentifier { get; }

        /// <summary>
        /// Gets the load port identifier where the carrier was read.
        /// </summary>
        /// <value>
        /// The load port identifier.
        /// </value>
        /// <remarks>This property is propagated to the host in the synchronization command.</remarks>
        public byte LoadPortIdentifier { get; }

        /// <summary>
        /// Gets or sets the (nominal) capacity of the carrier.
        /// </summary>
        /// <value>
        /// How many slots the carrier has in total.
        /// </value>
        /// <remarks>This property propagated to the host in the synchronization command.</remarks>
        public ushort? Capacity { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CarrierIdReadArguments" /> class for a successful carrier ID read.
        /// </summary>
        /// <param name="carrierIdentifier">The carrier identifier.</param>
        /// <param name="loadPortIdentifier">The load port identifier.</param>
        /// <returns>A instance of <see cref="CarrierIdReadArguments" /></returns>
        public static CarrierIdReadArguments ForSuccess(string carrierIdentifier, byte loadPortIdentifier)
        {
            // A successful read must carry a real identifier; only ForFailure produces the empty
            // one.
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }

            return new CarrierIdReadArguments(carrierIdentifier, loadPortIdentifier);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CarrierIdReadArguments" /> class for a successful carrier ID read.
        /// </summary>
        /// <param name="carrierIdentifier">The carrier identifier.</param>
        /// <param name="loadPortIdentifier">The load port identifier.</param>
        /// <param name="capacity">The capacity of the carrier.</param>
        /// <returns>A instance of <see cref="CarrierIdReadArguments" /></returns>
        public static CarrierIdReadArguments ForSuccess(string carrierIdentifier, byte loadPortIdentifier, ushort capacity)
        {
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }

            // Capacity stays null in the overload without a capacity argument.
            return new CarrierIdReadArguments(carrierIdentifier, loadPortIdentifier)
                   {
                       Capacity = capacity
                   };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CarrierIdReadArguments" /> class for an unsuccessful carrier ID read.
        /// </summary>
        /// <param name="loadPortIdentifier">The load port identifier.</param>
        /// <returns>A instance of <see cref="CarrierIdReadArguments" />.</returns>
        public static CarrierIdReadArguments ForFailure(byte loadPortIdentifier)
        {
            // Empty identifier signals the read failed; Capacity stays null.
            return new CarrierIdReadArguments(string.Empty, loadPortIdentifier);
        }
    }
}
