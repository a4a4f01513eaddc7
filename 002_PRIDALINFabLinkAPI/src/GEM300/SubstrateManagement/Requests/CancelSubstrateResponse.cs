/*
 * Pairs a service acknowledgement, handed to the base class, with the substrate and location the
 * cancel applied to. Blank identifiers are rejected.
 */
using System;
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    public sealed class CancelSubstrateResponse : ResponseWithErrorBase<ServiceAcknowledge>
    {
        public CancelSubstrateResponse(ServiceAcknowledge acknowledge, string substrateIdentifier, string substrateLocationIdentifier)
            : base(acknowledge)
        {
            // These checks run after base(acknowledge), so the acknowledgement is never the cause
            // of these ArgumentExceptions; only the two identifiers are checked here.
            if (string.IsNullOrWhiteSpace(substrateIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(substrateIdentifier));
            if (string.IsNullOrWhiteSpace(substrateLocationIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(substrateLocationIdentifier));

            SubstrateIdentifier = substrateIdentifier;
            SubstrateLocationIdentifier = substrateLocationIdentifier;
        }

        public string SubstrateIdentifier { get; }
        public string SubstrateLocationIdentifier { get; }
    }
}
