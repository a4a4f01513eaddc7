namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using System;

    /// <summary>
    /// Event arguments for the carrier removed event.
    /// </summary>
    /// <remarks>
    /// The load port state should be set to <see cref="LoadPortTransferState.ReadyToLoad"/>.
    /// </remarks>
    public sealed class CarrierRemovedArguments
    {
        /// <summary>
        /// Removal is always keyed by carrier identifier, never by port.
        /// </summary>
        public CarrierRemovedArguments(string carrierIdentifier)
        {
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }

            this.CarrierIdentifier = carrierIdentifier;
        }

        public string CarrierIdentifier { get; }
    }
}
