namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Notifications
{
    using System;

    /// <summary>
    /// Represents the result of a successful substrate ID reading.
    /// </summary>
    public sealed class SubstrateIdReadSucceededArguments
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SubstrateIdReadSucceededArguments"/> class.
        /// </summary>
        /// <param name="substrateIdentifier">The FabLink substrate identifier.</param>
        /// <param name="readIdentifier">The physical substrate identifier.</param>
        /// <param name="locationIdentifier">The location identifier.</param>
        public SubstrateIdReadSucceededArguments(string substrateIdentifier, string readIdentifier, string locationIdentifier)
        {
            // Only the substrate and location identifiers are checked; the read identifier may be
            // null or empty.
            if (string.IsNullOrWhiteSpace(substrateIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(substrateIdentifier));
            }

            if (string.IsNullOrWhiteSpace(locationIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(locationIdentifier));
            }

            this.SubstrateIdentifier = substrateIdentifier;
            // The value read by the reader is kept apart from SubstrateIdentifier, so both the
            // expected and the read ID can be reported.
            this.ReadIdentifier = readIdentifier;
            this.LocationIdentifier = locationIdentifier;
        }

        /// <summary>
        /// Gets the substrate identifier.
        /// </summary>
        /// <value>
        /// The substrate identifier.
        /// </value>
        public string SubstrateIdentifier { get; }

        /// <summary>
        /// Gets the read identifier.
        /// </summary>
        /// <value>
        /// The read identifier.
        /// </value>
        public string ReadIdentifier { get; }

        /// <summary>
        /// Gets the location identifier.
        /// </summary>
        /// <value>
        /// The location identifier.
        /// </value>
        public string LocationIdentifier { get; }

        /// <summary>
        /// Converts a carrier and slot location pair into a <see cref="SubstrateIdReadSucceededArguments"/>.
        /// </summary>
        /// <param name="carrierIdentifier">Carrier identifier.</param>
        /// <param name="slotNumber">Slot number [1..25].</param>
        /// <param name="aquiredSubstrateIdentifier">Optical character recognized identifier.</param>
        /// <param name="carrierLocation">The carrier location.</param>
        /// <returns>A new instance of the <see cref="SubstrateIdReadSucceededArguments" /> class.</returns>
        public static SubstrateIdReadSucceededArguments FromCarrierSlot(
            string carrierIdentifier,
            int slotNumber,
            string aquiredSubstrateIdentifier,
            string carrierLocation)
        {
            // The substrate identifier is built as carrier plus a two-digit slot, so carrier "C1"
            // and slot 12 give "C1.12". The slot number is not range-checked.
            return new SubstrateIdReadSucceededArguments(
                $"{carrierIdentifier}.{slotNumber:00}", aquiredSubstrateIdentifier, carrierLocation);
        }
    }
}
