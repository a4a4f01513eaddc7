/*
 * Describes one substrate to create: its identifier, owner and source, with a destination that
 * defaults to the source.
 */
using System;

namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    public sealed class CreateSubstrateRequest
    {
        public CreateSubstrateRequest(
            string identifier,
            string ownerObjectSpecifier,
            string sourceLocationIdentifier,
            string destinationLocationIdentifier = "")
        {
            // Identifier and source must be non-blank. The owner specifier is not checked.
            if (string.IsNullOrWhiteSpace(identifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(identifier));
            if (string.IsNullOrWhiteSpace(sourceLocationIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(sourceLocationIdentifier));

            Identifier = identifier;
            OwnerObjectSpecifier = ownerObjectSpecifier;
            SourceLocationIdentifier = sourceLocationIdentifier;
            // Only null or empty falls back to the source, so new CreateSubstrateRequest("W1", o,
            // "LP1.03") gets destination "LP1.03". A whitespace-only destination is kept as given.
            DestinationLocationIdentifier = string.IsNullOrEmpty(destinationLocationIdentifier)
                ? sourceLocationIdentifier
                : destinationLocationIdentifier;
        }

        public string Identifier { get; }
        public string OwnerObjectSpecifier { get; }
        public string SourceLocationIdentifier { get; }
        public string DestinationLocationIdentifier { get; }
    }
}
