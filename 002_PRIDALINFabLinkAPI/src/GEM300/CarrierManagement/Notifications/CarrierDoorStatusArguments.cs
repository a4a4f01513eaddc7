/*
 * Holds a door open or close change for one carrier at one location; the identifier and location
 * are required and fixed at construction.
 */
namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using System;

    /// <summary>
    ///     Event arguments for the carrier door status change event.
    /// </summary>
    public class CarrierDoorStatusArguments
    {
        public CarrierDoorStatusArguments(string carrierIdentifier, string carrierLocation, bool opened)
        {
            // Null, empty or whitespace-only text throws ArgumentException naming the parameter;
            // the identifier is checked before the location.
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }

            if (string.IsNullOrWhiteSpace(carrierLocation))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierLocation));
            }

            this.CarrierIdentifier  = carrierIdentifier;
            this.CarrierLocation    = carrierLocation;
            this.Opened             = opened;
        }

        public string CarrierIdentifier { get; }

        /// <summary>
        /// Not checked and not set by the constructor; it stays 0 unless the caller assigns it
        /// afterwards.
        /// </summary>
        public byte LoadPortIdentifier { get; set; }

        public bool Opened { get; }
        
        public string CarrierLocation { get; }
    }
}
