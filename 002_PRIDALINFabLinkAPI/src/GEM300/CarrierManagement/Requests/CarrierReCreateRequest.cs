using System;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Reports an existing carrier ID reassociated before the carrier is removed. 
    /// </summary>
    public sealed class CarrierReCreateRequest
    {
        /// <summary>
        /// The attribute changes may be null.
        /// </summary>
        public CarrierReCreateRequest(string carrierIdentifier, byte loadPortIdentifier, CarrierAttributeChanges attributeChanges)
        {
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                // Only the carrier id is checked here.
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }
            
            CarrierIdentifier = carrierIdentifier;
            LoadPortIdentifier = loadPortIdentifier;
            // The reference is stored as given, with no copy made.
            AttributeChanges = attributeChanges;
        }

        /// <summary>
        /// Logical number of carrier
        /// </summary>
        public string CarrierIdentifier { get; }
        
        /// <summary>
        /// Load port where carrier ReCreate occurred. Range 0-255
        /// </summary>
        public byte LoadPortIdentifier { get; }
        
        /// <summary>
        /// Contains additional information about carrier attributes. 
        /// </summary>
        public CarrierAttributeChanges AttributeChanges { get; }
    }
}
