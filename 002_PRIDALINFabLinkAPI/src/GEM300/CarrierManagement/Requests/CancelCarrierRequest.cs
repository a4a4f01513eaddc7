using System;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Host may cancel a carrier arrived physically at the load port. 
    /// </summary>
    public sealed class CancelCarrierRequest
    {
        /// <summary>
        /// The port is not a constructor argument and stays 0 unless it is set afterwards.
        /// </summary>
        public CancelCarrierRequest(string carrierIdentifier)
        {
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }
            
            // The load port stays at its default of 0 unless it is set.
            CarrierIdentifier = carrierIdentifier;
        }

        /// <summary>
        /// Logical number of carrier
        /// </summary>
        public string CarrierIdentifier { get; }
        
        /// <summary>
        /// Load port where the cancel carrier was made. Range of value is defined by equipment.
        /// </summary>
        public byte LoadPortIdentifier { get; set; }
    }
}
