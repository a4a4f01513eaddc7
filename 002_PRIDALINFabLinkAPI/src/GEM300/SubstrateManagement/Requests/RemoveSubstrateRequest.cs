namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Represents a request to remove a substrate from a buffer.
    /// </summary>
    public sealed class RemoveSubstrateRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveSubstrateRequest"/> class.
        /// </summary>
        /// <param name="carrierIdentifier">Substrate carrier identifier.</param>
        /// <param name="slotNumber">Slot number [1..25].</param>
        public RemoveSubstrateRequest(string carrierIdentifier, byte slotNumber)
        {
            // The substrate identifier is built from the carrier identifier, so a blank carrier
            // would give a specifier such as ".03".
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }

            // Slot 0 is refused because slots are numbered from 1; the upper bound is
            // Definitions.MaxSlotNumber.
            if (slotNumber == 0 || slotNumber > Definitions.MaxSlotNumber)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(slotNumber),
                    string.Format(CultureInfo.InvariantCulture, "Range of valid value is [1..{0}]", Definitions.MaxSlotNumber));
            }

            // Prepare variables
            this.SubstrateObjectSpecifier =
                string.Format(CultureInfo.InvariantCulture, "{0}.{1:00}", carrierIdentifier, slotNumber);
            // With no substrate identifier given, the object specifier and the location are the
            // same carrier-slot text. For example, carrier "C1" and slot 3 give "C1.03".
            this.SubstrateLocationIdentifier =
                string.Format(CultureInfo.InvariantCulture, "{0}.{1:00}", carrierIdentifier, slotNumber);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveSubstrateRequest"/> class.
        /// </summary>
        /// <param name="substrateIdentifier">Substrate identifier.</param>
        /// <param name="carrierIdentifier">Substrate carrier identifier.</param>
        /// <param name="slotNumber">Slot number [1..25].</param>
        public RemoveSubstrateRequest(string substrateIdentifier, string carrierIdentifier, byte slotNumber)
        {
            // The substrate identifier is not checked here and is stored as given, even when it is
            // null or blank.
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }

            if (slotNumber == 0 || slotNumber > Definitions.MaxSlotNumber)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(slotNumber),
                    string.Format(CultureInfo.InvariantCulture, "Range of valid value is [1..{0}]", Definitions.MaxSlotNumber));
            }

            // Prepare variables
            this.SubstrateObjectSpecifier = substrateIdentifier;
            // The location keeps the carrier-slot form even when the substrate has its own
            // identifier.
            this.SubstrateLocationIdentifier =
                string.Format(CultureInfo.InvariantCulture, "{0}.{1:00}", carrierIdentifier, slotNumber);
        }

        /// <summary>
        /// Gets the substrate object specifier.
        /// </summary>
        /// <value>
        /// The substrate object specifier.
        /// </value>
        public string SubstrateObjectSpecifier { get; }

        /// <summary>
        /// Gets the substrate location identifier.
        /// </summary>
        /// <value>
        /// The substrate location identifier.
        /// </value>
        public string SubstrateLocationIdentifier { get; }
    }
}
