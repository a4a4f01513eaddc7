using System;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Notifies the equipment not to wait for a carrier notification of expected carrier. 
    /// </summary>
    public sealed class CancelCarrierNotificationRequest
    {
        /// <summary>
        /// Identifies which expected carrier should no longer be waited for.
        /// </summary>
        public CancelCarrierNotificationRequest(string carrierIdentifier)
        {
            // Only whitespace is rejected; whether the carrier is known is not checked here.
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
