using System;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Notifies equipment that the carrier with the specified identifier has been detected on the port.
    /// </summary>
    public sealed class CarrierInRequest
    {
        /// <summary>
        /// Carries no load port, only the carrier id that was detected.
        /// </summary>
        public CarrierInRequest(string carrierIdentifier)
        {
            // Only whitespace is rejected.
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
