using System;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Requests a carrier to be removed from the load port or mini-environment. 
    /// </summary>
    public sealed class CarrierReleaseRequest
    {
        /// <summary>
        /// Identifies the carrier by its id; LoadPortIdentifier stays null.
        /// </summary>
        public CarrierReleaseRequest(string carrierIdentifier)
        {
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }
            
            CarrierIdentifier = carrierIdentifier;
        }
        
        /// <summary>
        /// Identifies the carrier by its port; CarrierIdentifier stays null and is not checked, so
        /// port 0 is allowed.
        /// </summary>
        public CarrierReleaseRequest(byte loadPortIdentifier)
        {
            LoadPortIdentifier = loadPortIdentifier;
        }

        /// <summary>
        /// Logical number of carrier  
        /// </summary>
        public string CarrierIdentifier { get; set; }

        /// <summary>
        /// Load port where bind event occurred. Range 0-255
        /// </summary>
        public byte? LoadPortIdentifier { get; set; }
    }
}
