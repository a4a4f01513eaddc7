namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Notifications
{
    using System;

    /// <summary>
    /// Represents the arguments of the substrate processing state change notification.
    /// </summary>
    public sealed class SubstrateProcessingStateChangeArguments
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SubstrateProcessingStateChangeArguments"/> class.
        /// </summary>
        /// <param name="substrateIdentifier">The substrate identifier.</param>
        /// <param name="processingState">The substrate processing state.</param>
        private SubstrateProcessingStateChangeArguments(string substrateIdentifier, SubstrateProcessingState processingState)
        {
            // The constructor is private, so instances come only from the factory methods below;
            // each of them passes through this check.
            if (string.IsNullOrWhiteSpace(substrateIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(substrateIdentifier));
            }

            this.SubstrateIdentifier = substrateIdentifier;
            this.ProcessingState = processingState;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the substrate identifier.
        /// </summary>
        /// <value>
        /// The substrate identifier.
        /// </value>
        public string SubstrateIdentifier { get; }

        /// <summary>
        /// Gets the substrate processing state.
        /// </summary>
        /// <value>
        /// The substrate processing state.
        /// </value>
        public SubstrateProcessingState ProcessingState { get; }

        #endregion

        /// <summary>
        /// Creates a substrate one-step notification that needs processing.
        /// </summary>
        /// <param name="substrateIdentifier">The substrate identifier.</param>
        /// <returns>The one-step arguments of the substrate processing state change.</returns>
        /// <remarks>
        /// See GEM300 - E90.1.11.5 for details.
        /// </remarks>
        public static SubstrateProcessingStateChangeArguments NeedsProcessing(string substrateIdentifier)
        {
            // The identifier is used exactly as given; an identifier that is null or blank throws
            // ArgumentException.
            return new SubstrateProcessingStateChangeArguments(substrateIdentifier, SubstrateProcessingState.NeedsProcessing);
        }

        /// <summary>
        /// Creates a substrate one-step notification that needs processing expressed in carrier and slot number format.
        /// </summary>
        /// <param name="carrierIdentifier">The substrate carrier identifier.</param>
        /// <param name="slotNumber">The substrate slot number [1..25].</param>
        /// <returns>The one-step arguments of the substrate processing state change.</returns>
        /// <remarks>
        /// See GEM300 - E90.1.11.5 for details.
        /// </remarks>
        public static SubstrateProcessingStateChangeArguments NeedsProcessing(string carrierIdentifier, int slotNumber)
        {
            // The carrier and slot are formatted as "{carrier}.{slot:00}", so carrier "C1" and
            // slot 5 give "C1.05". The slot is not range-checked, so slot 0 gives "C1.00" and slot
            // 100 gives "C1.100". A blank carrier still yields a non-blank identifier such as
            // ".05" and passes the check.
            return new SubstrateProcessingStateChangeArguments(
                $"{carrierIdentifier}.{slotNumber:00}", SubstrateProcessingState.NeedsProcessing);
        }

        /// <summary>
        /// Creates a substrate one-step notification that the process has begun with the specified substrate.
        /// </summary>
        /// <param name="substrateIdentifier">The substrate identifier.</param>
        /// <returns>The one-step arguments of the substrate processing state change.</returns>
        /// <remarks>
        /// See GEM300 - E90.1.11.5 for details.
        /// </remarks>
        public static SubstrateProcessingStateChangeArguments InProcess(string substrateIdentifier)
        {
            // The identifier is taken as given and validated by the constructor.
            return new SubstrateProcessingStateChangeArguments(substrateIdentifier, SubstrateProcessingState.InProcess);
        }

        /// <summary>
        /// Creates a substrate one-step notification that the process has begun with the specified substrate
        /// expressed in carrier and slot number format.
        /// </summary>
        /// <param name="carrierIdentifier">The substrate carrier identifier.</param>
        /// <param name="slotNumber">The substrate slot number [1..25].</param>
        /// <returns>The one-step arguments of the substrate processing state change.</returns>
        /// <remarks>
        /// See GEM300 - E90.1.11.5 for details.
        /// </remarks>
        public static SubstrateProcessingStateChangeArguments InProcess(string carrierIdentifier, int slotNumber)
        {
            // The identifier uses the same carrier-slot format as NeedsProcessing, with a
            // two-digit slot and no range check.
            return new SubstrateProcessingStateChangeArguments(
                $"{carrierIdentifier}.{slotNumber:00}", SubstrateProcessingState.InProcess);
        }

        /// <summary>
        /// Creates a substrate one-step notification that the processing has been completed with the substrate.
        /// </summary>
        /// <param name="substrateIdentifier">The substrate identifier.</param>
        /// <param name="processingCompleteState">The substrate processing complete state.</param>
        /// <returns>The one-step arguments of the substrate processing state change.</returns>
        /// <remarks>
        /// See GEM300 - E90.1.11.5 for details.
        /// </remarks>
        public static SubstrateProcessingStateChangeArguments ProcessingComplete(string substrateIdentifier, SubstrateProcessingCompleteState processingCompleteState)
        {
            // The cast depends on each SubstrateProcessingCompleteState member having the same
            // numeric value as its SubstrateProcessingState counterpart. If the two enums drift
            // apart, the wrong state is reported without any error.
            return new SubstrateProcessingStateChangeArguments(substrateIdentifier, (SubstrateProcessingState)processingCompleteState);
        }

        /// <summary>
        /// Creates a substrate one-step notification that the processing has been completed with the substrate,
        /// expressed in carrier and slot number format.
        /// </summary>
        /// <param name="carrierIdentifier">The substrate carrier identifier.</param>
        /// <param name="slotNumber">The substrate slot number [1..25].</param>
        /// <param name="processingCompleteState">The substrate processing complete state.</param>
        /// <returns>The one-step arguments of the substrate processing state change.</returns>
        /// <remarks>
        /// See GEM300 - E90.1.11.5 for details.
        /// </remarks>
        public static SubstrateProcessingStateChangeArguments ProcessingComplete(string carrierIdentifier, int slotNumber, SubstrateProcessingCompleteState processingCompleteState)
        {
            // The same cast rule applies here. The identifier is built in the carrier-slot format.
            return new SubstrateProcessingStateChangeArguments(
                $"{carrierIdentifier}.{slotNumber:00}", (SubstrateProcessingState)processingCompleteState);
        }
    }
}
