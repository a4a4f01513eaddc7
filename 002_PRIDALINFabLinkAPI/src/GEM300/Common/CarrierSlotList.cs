using System;
using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.GEM300.Common
{
    /// <summary>
    /// Represents a carrier/slot pair list used in a carrier process job.
    /// </summary>
    public class CarrierSlotList
    {
        /// <summary>
        /// Creates an instance of the <see cref="CarrierSlotList"/> class.
        /// </summary>
        /// <param name="carrierIdentifier">The identifier of the carrier associated with this object.</param>
        public CarrierSlotList(String carrierIdentifier)
        {
            // Only the carrier identifier is required; the slot list starts empty and is filled in
            // after construction.
            if (String.IsNullOrWhiteSpace(carrierIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));

            CarrierIdentifier = carrierIdentifier;
        }

        /// <summary>
        /// Gets the identifier of the carrier associated with this object.
        /// </summary>
        public String CarrierIdentifier { get; }

        /// <summary>
        /// Gets the slot identifiers associated with this object.
        /// </summary>
        public IList<String> SlotIdentifiers { get; } = new List<String>();
    }
}
