using System;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Notifies equipment that the carrier with the specified identifier has bound/locked to the port.
    /// </summary>
    public sealed class BindRequest
    {
        /// <summary>
        /// Creates a new instance of <see cref="BindRequest"/>
        /// </summary>
        /// <param name="carrierIdentifier">Logical number of carrier</param>
        /// <param name="loadPortIdentifier">Load port where bind event occurred. Range 0-255</param>
        /// <param name="attributeChanges">Contains additional information about carrier attributes</param>
        public BindRequest(string carrierIdentifier, byte loadPortIdentifier, CarrierAttributeChanges attributeChanges)
        {
            // Only the carrier id is checked; attributeChanges may be null.
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }

            CarrierIdentifier = carrierIdentifier;
            LoadPortIdentifier = loadPortIdentifier;
            AttributeChanges = attributeChanges;
        }

        /// <summary>
        /// Logical number of carrier
        /// </summary>
        public string CarrierIdentifier { get; }

        /// <summary>
        /// Load port where bind event occurred. Range 0-255
        /// </summary>
        public byte LoadPortIdentifier { get; }

        /// <summary>
        /// Contains additional information about carrier attributes
        /// </summary>
        public CarrierAttributeChanges AttributeChanges { get; }
    }
}
