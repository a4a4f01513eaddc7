/*
 * Describes a processing state change of one carrier, created only through three factory methods
 * that each fix one state; the constructor is private, so callers cannot pass any other state
 * value.
 */
namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Event arguments for the carrier processing state change event.
    /// </summary>
    public sealed class CarrierProcessingArguments
    {
        /// <summary>
        /// Every factory passes through here, so each one throws ArgumentException on a null or
        /// whitespace identifier.
        /// </summary>
        private CarrierProcessingArguments(string carrierIdentifier, CarrierAccessingState carrierAccessingState)
        {
            if (string.IsNullOrWhiteSpace(carrierIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(carrierIdentifier));
            }

            this.CarrierIdentifier = carrierIdentifier;
            this.NewCarrierAccessingState = carrierAccessingState;
        }

        /// <summary>
        /// This nested enum hides the public CarrierAccessingState inside this class; it has no 0
        /// member, and its values 1 to 3 match InAccess, Completed and Stopped there.
        /// </summary>
        internal enum CarrierAccessingState
        {
            [Description("Processing started.")]
            InAccess = 1,

            [Description("Processing finished successfully.")]
            ProcessCompleted = 2,

            [Description("Processing finished with errors.")]
            ProcessStopped = 3,
        }

        /// <summary>
        /// Identifier and state are internal, so outside code can build these arguments but cannot
        /// read them back.
        /// </summary>
        internal string CarrierIdentifier { get; }

        internal CarrierAccessingState NewCarrierAccessingState { get; }

        public static CarrierProcessingArguments ProcessStarted(string carrierIdentifier)
        {
            return new CarrierProcessingArguments(carrierIdentifier, CarrierAccessingState.InAccess);
        }

        public static CarrierProcessingArguments ProcessFinishedSuccessful(string carrierIdentifier)
        {
            return new CarrierProcessingArguments(carrierIdentifier, CarrierAccessingState.ProcessCompleted);
        }

        public static CarrierProcessingArguments ProcessFinishedWithErrors(string carrierIdentifier)
        {
            return new CarrierProcessingArguments(carrierIdentifier, CarrierAccessingState.ProcessStopped);
        }
    }
}
