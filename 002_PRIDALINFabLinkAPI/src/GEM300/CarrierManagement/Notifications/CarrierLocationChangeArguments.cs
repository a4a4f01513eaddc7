/*
 * Immutable pair of carrier identifier and target location for a location change notification,
 * with both values checked once in the constructor.
 */
namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using System;

    /// <summary>
    /// Event arguments for the carrier location change event.
    /// </summary>
    public sealed class CarrierLocationChangeArguments
    {
        /// <summary>
        /// Both arguments are required: null, empty or whitespace-only text throws
        /// ArgumentException naming that parameter, and the carrier identifier is checked first.
        /// </summary>
        public CarrierLocationChangeArguments(string carrierIdentifier, string targetLocationIdentifier)
        {
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }

            if (string.IsNullOrWhiteSpace(targetLocationIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(targetLocationIdentifier));
            }

            this.CarrierIdentifier = carrierIdentifier;
            this.TargetLocationIdentifier = targetLocationIdentifier;
        }

        public string CarrierIdentifier { get; }

        public string TargetLocationIdentifier { get; }
    }
}
