using System;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Tells the equipment in advance about a carrier it should expect, with optional attributes.
    /// </summary>
    public sealed class CarrierNotificationRequest
    {
        /// <summary>
        /// Creates a new instance of <see cref="CarrierNotificationRequest"/>
        /// </summary>
        /// <param name="carrierIdentifier">Logical number of carrier</param>
        /// <param name="attributeChanges">Contains additional information about carrier attributes</param>
        public CarrierNotificationRequest(string carrierIdentifier, CarrierAttributeChanges attributeChanges)
        {
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }
            
            CarrierIdentifier = carrierIdentifier;
            // This may be null, meaning no attribute changes are given.
            AttributeChanges = attributeChanges;
        }
        
        /// <summary>
        /// Logical number of carrier
        /// </summary>
        public string CarrierIdentifier { get; }
        
        /// <summary>
        /// Contains additional information about carrier attributes
        /// </summary>
        public CarrierAttributeChanges AttributeChanges { get; }
    }
}
