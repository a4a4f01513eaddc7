using System;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Requests information about a specified carrier.
    /// </summary>
    public sealed class GetCarrierInfoRequest
    {
        /// <summary>
        /// Only whitespace is rejected; whether the carrier exists shows up in the response.
        /// </summary>
        public GetCarrierInfoRequest(string carrierIdentifier)
        {
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }

            CarrierIdentifier = carrierIdentifier;
        }
        
        /// <summary>
        /// Logical number of carrier
        /// </summary>
        public string CarrierIdentifier { get; }
    }
}
