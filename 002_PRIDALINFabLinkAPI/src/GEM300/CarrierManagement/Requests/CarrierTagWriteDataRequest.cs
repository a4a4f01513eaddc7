using System;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Writes carrier tag data. 
    /// </summary>
    public sealed class CarrierTagWriteDataRequest
    {
        /// <summary>
        /// Needs at least one of the two identifiers; data and dataSection are not checked.
        /// </summary>
        public CarrierTagWriteDataRequest(string carrierIdentifier, string carrierLocationIdentifier, string dataSection, string data)
        {
            if (string.IsNullOrWhiteSpace(carrierIdentifier) && string.IsNullOrWhiteSpace(carrierLocationIdentifier))
            {
                throw new ArgumentException("Either carrierIdentifier or carrierLocationIdentifier must be set. Both must not be empty.");
            }

            CarrierIdentifier = carrierIdentifier;
            CarrierLocationIdentifier = carrierLocationIdentifier;
            Data = data;
            // DataSize stays null unless it is set, so a null size means none was given.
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
        /// Data to be writen.
        /// </summary>
        public string Data { get; }

        /// <summary>
        /// Data section name to be written 
        /// </summary>
        public string DataSection { get; }

        /// <summary>
        /// Data size to be written if specified.
        /// </summary>
        public ulong? DataSize { get; set; }
    }
}
