namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using System;

    /// <summary>
    /// Carrier clamped event arguments.
    /// </summary>
    public class CarrierClampedArguments
    {
        /// <summary>
        /// Location is mandatory, while the carrier identifier is optional and filled in later
        /// through its setter.
        /// </summary>
        public CarrierClampedArguments(byte loadPortIdentifier, string carrierLocation, bool clamped)
        {
            // Whitespace counts as missing, the same as null.
            if (string.IsNullOrWhiteSpace(carrierLocation))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierLocation));
            }

            this.LoadPortIdentifier   = loadPortIdentifier;
            this.CarrierLocation      = carrierLocation;
            this.Clamped              = clamped;
        }

        /// <summary>
        /// Gets the carrier identifier.
        /// </summary>
        /// <value>
        /// The carrier identifier.
        /// </value>
        /// <remarks>Default is set by host, FabLink only sends this when the host asks for information about the Carrier.</remarks>
        public string CarrierIdentifier { get; set; } = string.Empty;

        /// <summary>
        /// No range check on the port byte.
        /// </summary>
        public byte LoadPortIdentifier { get; }

        public string CarrierLocation { get; }

        public bool Clamped { get; }
    }
}
