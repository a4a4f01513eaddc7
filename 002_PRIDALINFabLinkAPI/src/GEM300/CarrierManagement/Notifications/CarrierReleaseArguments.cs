namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using System;

    /// <summary>
    /// Event arguments to notify about the release of a carrier.
    /// </summary>
    public sealed class CarrierReleaseArguments
    {
        /// <summary>
        /// At least one key is required. Port 0 counts as unset, so FromLoadPort(0) throws.
        /// </summary>
        private CarrierReleaseArguments(string carrierIdentifier, byte loadPortIdentifier)
        {
            // For example, ("", 0) throws, while ("", 2) or ("C1", 0) are accepted.
            if (string.IsNullOrWhiteSpace(carrierIdentifier) && loadPortIdentifier == 0)
            {
                throw new ArgumentException("Either carrierIdentifier or loadPortIdentifier must be set. Both must not be empty.");
            }

            this.CarrierIdentifier = carrierIdentifier;
            this.LoadPortIdentifier = loadPortIdentifier;
        }

        public string CarrierIdentifier { get; }

        public byte LoadPortIdentifier { get; }

        /// <summary>
        /// Creates a new argument set with carrier payload. 
        /// </summary>
        /// <param name="carrierIdentifier">The carrier identifier.</param>
        /// <returns>
        ///     A instance of <see cref="CarrierReleaseArguments" />.
        /// </returns>
        public static CarrierReleaseArguments FromCarrier(string carrierIdentifier)
        {
            // Port 0 marks "identify by carrier"; a blank identifier therefore throws.
            return new CarrierReleaseArguments(carrierIdentifier, 0);
        }

        /// <summary>
        /// Creates a new argument set with load port payload. 
        /// </summary>
        /// <param name="loadPortIdentifier">The load port identifier.</param>
        /// <returns>
        ///     A instance of <see cref="CarrierReleaseArguments" />.
        /// </returns>
        public static CarrierReleaseArguments FromLoadPort(byte loadPortIdentifier)
        {
            // Empty identifier marks "identify by port".
            return new CarrierReleaseArguments(string.Empty, loadPortIdentifier);
        }
    }
}
