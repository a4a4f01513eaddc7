namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Notifications
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents the arguments of the substrate transport state change notification.
    /// </summary>
    public sealed class SubstrateTransportStateChangeArguments
    {
        #region Properties

        /// <summary>
        /// Gets the substrate transitions.
        /// </summary>
        internal IDictionary<TransportStateTransitionType, List<SubstrateMovement>> SubstrateTransitions { get; } =
            new Dictionary<TransportStateTransitionType, List<SubstrateMovement>>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SubstrateTransportStateChangeArguments" /> class.
        /// </summary>
        /// <param name="stateTransition">The transition type to use for the operation.</param>
        /// <param name="substrateMovements">The substrate movements to move.</param>
        public SubstrateTransportStateChangeArguments(
            TransportStateTransitionType stateTransition, params SubstrateMovement[] substrateMovements)
        {
            // A null array passed explicitly throws. Passing no movements gives an empty list,
            // which is accepted.
            if (substrateMovements is null)
            {
                throw new ArgumentNullException(nameof(substrateMovements));
            }

            // The constructor always adds exactly one transition key. ToList copies the array, so
            // later changes to the caller's array are not seen.
            this.SubstrateTransitions.Add(stateTransition, substrateMovements.ToList());
        }

        #endregion
    }
}
