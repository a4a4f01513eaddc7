using System;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Reads carrier tag data. 
    /// </summary>
    public sealed class CarrierTagReadDataRequest
    {
        /// <summary>
        /// Needs at least one of the two identifiers; dataSection is not checked and may be null.
        /// </summary>
        public CarrierTagReadDataRequest(string carrierIdentifier, string carrierLocationIdentifier, string dataSection)
        {
            if (string.IsNullOrWhiteSpace(carrierIdentifier) && string.IsNullOrWhiteSpace(carrierLocationIdentifier))
            {
                throw new ArgumentException("Either carrierIdentifier or carrierLocationIdentifier must be set. Both must not be empty.");
            }

            CarrierIdentifier = carrierIdentifier;
            CarrierLocationIdentifier = carrierLocationIdentifier;
            // DataSize stays null unless it is set after construction.
            DataSection = dataSection;
        }

        /// <summary>
        /// Logical number of carrier 
        /// </summary>
        public string CarrierIdentifier { get; }
        
        /// <summary>
        /// Make carrier location 
        /// </summary>
        public string CarrierLocationIdentifier { get; }
        
        /// <summary>
        /// Data section name to be read
        /// </summary>
        public string DataSection { get; }

        /// <summary>
        /// Data size to be read if specified. This can be null.
        /// </summary>
        public ulong? DataSize { get; set; }
    }
}
