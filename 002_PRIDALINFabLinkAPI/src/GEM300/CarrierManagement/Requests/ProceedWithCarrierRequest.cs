namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    using System;

    /// <summary>
    ///     Proceed with carrier request.
    /// </summary>
    public sealed class ProceedWithCarrierRequest
    {
        /// <summary>
        /// Rejects a null or whitespace carrier identifier. Attributes is stored as given, so
        /// callers must not assume it is non-null.
        /// </summary>
        public ProceedWithCarrierRequest(
            string carrierIdentifier, 
            byte loadPortIdentifier,
            CarrierAttributeChanges attributes)
        {
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                // Thrown before any property is assigned, so no half-built request can exist.
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }

            this.CarrierIdentifier = carrierIdentifier;
            this.LoadPortIdentifier = loadPortIdentifier;
            this.Attributes = attributes;
        }

        /// <summary>
        /// Gets the carrier identifier.
        /// </summary>
        /// <value>
        /// The carrier identifier.
        /// </value>
        public string CarrierIdentifier { get; }

        /// <summary>
        /// Gets the load port identifier.
        /// </summary>
        /// <value>
        /// The load port identifier.
        /// </value>
        public byte LoadPortIdentifier { get; }

        /// <summary>
        /// Gets the carrier attributes.
        /// </summary>
        /// <value>
        /// The carrier attributes.
        /// </value>
        public CarrierAttributeChanges Attributes { get; }
    }
}
