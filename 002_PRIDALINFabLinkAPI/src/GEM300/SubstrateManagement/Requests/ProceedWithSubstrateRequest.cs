namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    using System;

    /// <summary>
    /// Represents a request to proceed.
    /// </summary>
    public sealed class ProceedWithSubstrateRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProceedWithSubstrateRequest"/> class.
        /// </summary>
        /// <param name="substrateIdentifier">The substrate identifier.</param>
        /// <param name="substrateLocationIdentifier">The substrate location identifier.</param>
        /// <param name="ownerObjectSpecifier">Determines the object that is proceeding with the substrate.</param>
        public ProceedWithSubstrateRequest(
            string substrateIdentifier,
            string substrateLocationIdentifier,
            string ownerObjectSpecifier)
        {
            // The owner specifier is not checked, so it may be null or blank; only the substrate
            // and its location must be given.
            if (string.IsNullOrWhiteSpace(substrateIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(substrateIdentifier));
            }

            if (string.IsNullOrWhiteSpace(substrateLocationIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(substrateLocationIdentifier));
            }

            // All three values are fixed here and the type exposes no setters, so a request cannot
            // change after construction.
            this.SubstrateIdentifier = substrateIdentifier;
            this.SubstrateLocationIdentifier = substrateLocationIdentifier;
            this.OwnerObjectSpecifier = ownerObjectSpecifier;
        }

        /// <summary>
        /// Gets the substrate identifier.
        /// </summary>
        /// <value>
        /// The substrate identifier.
        /// </value>
        public string SubstrateIdentifier { get; }

        /// <summary>
        /// Gets the substrate location identifier.
        /// </summary>
        /// <value>
        /// The substrate location identifier.
        /// </value>
        public string SubstrateLocationIdentifier { get; }

        /// <summary>
        /// Gets the owner object specifier.
        /// </summary>
        /// <value>
        /// Determines the object that is proceeding with the substrate.
        /// </value>
        public string OwnerObjectSpecifier { get; }
    }
}
