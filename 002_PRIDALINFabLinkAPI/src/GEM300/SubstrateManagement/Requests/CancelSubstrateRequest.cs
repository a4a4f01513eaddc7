/*
 * Carries the substrate, its location and an owner specifier for a cancel request, and rejects a
 * blank substrate or location at construction.
 */
using System;

namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    public sealed class CancelSubstrateRequest
    {
        public CancelSubstrateRequest(
            string substrateIdentifier,
            string substrateLocationIdentifier,
            string ownerObjectSpecifier)
        {
            // Both identifiers must be non-blank. ownerObjectSpecifier is stored without any
            // check, so null or empty passes through unchanged.
            if (string.IsNullOrWhiteSpace(substrateIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(substrateIdentifier));
            if (string.IsNullOrWhiteSpace(substrateLocationIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(substrateLocationIdentifier));

            SubstrateIdentifier = substrateIdentifier;
            SubstrateLocationIdentifier = substrateLocationIdentifier;
            OwnerObjectSpecifier = ownerObjectSpecifier;
        }

        public string SubstrateIdentifier { get; }
        public string SubstrateLocationIdentifier { get; }
        public string OwnerObjectSpecifier { get; }
    }
}
