namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using System;
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Holds the data with the resulting acknowledge for a <see cref="CarrierIdReadArguments"/> request.
    /// </summary>
    /// <remarks>Contains status response for event <see cref="CarrierIdManager.NotifyCarrierIdRead"/></remarks>
    public sealed class CarrierIdReadResult : ResultWithErrorBase
    {
        /// <summary>
        /// Identifier may be empty but not null.
        /// </summary>
        public CarrierIdReadResult(bool acknowledge, string carrierIdentifier, CarrierIdState carrierIdState) 
            : base(acknowledge)
        {
            // Null is rejected here, while an empty string passes through unchanged.
            this.CarrierIdentifier = carrierIdentifier ?? throw new ArgumentNullException(nameof(carrierIdentifier));
            this.CurrentCarrierIdState = carrierIdState;
        }

        /// <summary>
        /// Gets the carrier identifier (first received from <see cref="ArgumentReturnedWithData"/> if acknowledge is true).
        /// </summary>
        /// <value>
        /// The carrier identifier.
        /// </value>
        public string CarrierIdentifier { get; }

        /// <summary>
        /// Gets the current carrier identifier state of the carrier.
        /// </summary>
        /// <value>
        /// The current carrier identifier state.
        /// </value>
        public CarrierIdState CurrentCarrierIdState { get; }
    }
}
