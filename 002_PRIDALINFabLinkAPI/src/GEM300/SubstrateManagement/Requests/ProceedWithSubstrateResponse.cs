namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    using System;
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Represents the response to a proceed request.
    /// </summary>
    public sealed class ProceedWithSubstrateResponse : ResponseWithErrorBase<ServiceAcknowledge>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProceedWithSubstrateResponse"/> class.
        /// </summary>
        /// <param name="acknowledge">The proceed request acknowledge value.</param>
        /// <param name="substrateIdentifier">The substrate identifier.</param>
        /// <param name="substrateLocationIdentifier">The substrate location identifier.</param>
        public ProceedWithSubstrateResponse(ServiceAcknowledge acknowledge, string substrateIdentifier, string substrateLocationIdentifier)
            : base(acknowledge)
        {
            // The base constructor receives the acknowledge first, so an invalid identifier still
            // throws even when the acknowledge is set.
            if (string.IsNullOrWhiteSpace(substrateIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(substrateIdentifier));
            }

            if (string.IsNullOrWhiteSpace(substrateLocationIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(substrateLocationIdentifier));
            }

            // Both identifiers are kept so the caller can match this response to the substrate and
            // location it asked about.
            this.SubstrateIdentifier = substrateIdentifier;
            this.SubstrateLocationIdentifier = substrateLocationIdentifier;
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
    }
}
