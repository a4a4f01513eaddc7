namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Notifications
{
    using System;

    /// <summary>
    /// Represents the arguments of failed substrate ID read attempt.
    /// </summary>
    public sealed class SubstrateIdReadFailedArguments
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SubstrateIdReadFailedArguments"/> class.
        /// </summary>
        /// <param name="substrateIdentifier">The substrate identifier.</param>
        /// <param name="locationIdentifier">The location identifier.</param>
        public SubstrateIdReadFailedArguments(string substrateIdentifier, string locationIdentifier)
        {
            // Both identifiers must be non-blank; a blank value throws ArgumentException.
            if (string.IsNullOrWhiteSpace(substrateIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(substrateIdentifier));
            }

            if (string.IsNullOrWhiteSpace(locationIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(locationIdentifier));
            }

            this.SubstrateIdentifier = substrateIdentifier;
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
        /// Gets the location identifier.
        /// </summary>
        /// <value>
        /// The location identifier.
        /// </value>
        public string LocationIdentifier { get; }

        /// <summary>
        /// Performs an implicit conversion from a carrier-slot tuple to a substrate identifier.
        /// </summary>
        /// <param name="carrierIdentifier">Carrier identifier.</param>
        /// <param name="slotNumber">Slot number [1..25].</param>
        /// <param name="carrierLocation">The carrier location.</param>
        /// <returns>The result of the conversion.</returns>
        public static SubstrateIdReadFailedArguments FromCarrierSlot(
            string carrierIdentifier, int slotNumber, string carrierLocation)
        {
            // The slot is formatted with two digits, so slot 7 of carrier "C1" gives "C1.07". The
            // slot is not checked against [1..25], and a blank carrier location throws in the
            // constructor.
            return new SubstrateIdReadFailedArguments($"{carrierIdentifier}.{slotNumber:00}", carrierLocation);
        }
    }
}
