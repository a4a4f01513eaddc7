namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using System;
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Holds the data with the resulting acknowledge for the synchronized carrier.
    /// </summary>
    /// <remarks>Contains status response for event <see cref="CarrierManager.NotifySlotMapRead"/></remarks>
    public sealed class SlotMapReadResult : ResultWithErrorBase
    {
        /// <summary>
        /// Private; the two factories keep acknowledge and state consistent.
        /// </summary>
        private SlotMapReadResult(bool acknowledge, string carrierIdentifier, CarrierSlotMapState slotMapState) : base(acknowledge)
        {
            this.CarrierIdentifier = carrierIdentifier;
            this.SlotMapState = slotMapState;
        }

        /// <summary>
        /// Gets the carrier identifier (first received from <see cref="ArgumentReturnedWithData"/> if acknowledge is true).
        /// </summary>
        /// <value>
        /// The carrier identifier.
        /// </value>
        public string CarrierIdentifier { get; }

        /// <summary>
        /// Gets the current slot map state of the carrier.
        /// </summary>
        /// <value>
        /// The current slot map state.
        /// </value>
        public CarrierSlotMapState SlotMapState { get; }

        /// <summary>
        /// Creates a new <see cref="SlotMapReadResult"/> instance for a successful slot map read.
        /// </summary>
        /// <param name="carrierIdentifier">The carrier identifier.</param>
        /// <param name="slotMapState">The slot map state.</param>
        /// <returns>
        /// Instance of <see cref="SlotMapReadResult" />.
        /// </returns>
        public static SlotMapReadResult Succeed(string carrierIdentifier, CarrierSlotMapState slotMapState)
        {
            // A successful result must name the carrier.
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }

            return new SlotMapReadResult(true, carrierIdentifier, slotMapState);
        }

        /// <summary>
        /// Creates a new <see cref="SlotMapReadResult"/> instance for a failed slot map read.
        /// </summary>
        /// <returns>
        /// Instance of <see cref="SlotMapReadResult" />.
        /// </returns>
        public static SlotMapReadResult Failed()
        {
            // A failure always reports VerificationFailed with an empty identifier.
            return new SlotMapReadResult(false, string.Empty, CarrierSlotMapState.VerificationFailed);
        }
    }
}
