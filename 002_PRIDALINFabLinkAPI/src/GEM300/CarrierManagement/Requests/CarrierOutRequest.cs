using System;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Notifies equipment that the carrier with the specified identifier was detected to no longer be present on the port.
    /// </summary>
    public sealed class CarrierOutRequest
    {
        /// <summary>
        /// Both the carrier id and the port are given; the id must not be whitespace.
        /// </summary>
        public CarrierOutRequest(string carrierIdentifier, byte loadPortIdentifier)
        {
            // Whether the port is 0 is not checked here.
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }
            
            CarrierIdentifier = carrierIdentifier;
            LoadPortIdentifier = loadPortIdentifier;
        }
        
        /// <summary>
        /// Logical number of carrier 
        /// </summary>
        public string CarrierIdentifier { get; }
        
        /// <summary>
        /// Load port where bind event occurred. Range 0-255
        /// </summary>
        public byte LoadPortIdentifier { get; }
    }
}
