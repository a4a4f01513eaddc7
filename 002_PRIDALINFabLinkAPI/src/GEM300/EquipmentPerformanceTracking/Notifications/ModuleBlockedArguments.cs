using System;

namespace PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking.Notifications
{
    /// <summary>
    /// Represents the arguments for the module blocked event.
    /// </summary>
    public class ModuleBlockedArguments
    {
        /// <summary>
        /// Initializes an instance of the <see cref="ModuleBlockedArguments"/> class.
        /// </summary>
        /// <param name="moduleIdentifier">The identifier of the module.</param>
        /// <param name="reason">The cause for which a tracker is in the Blocked state.</param>
        /// <param name="reasonText">Text description to the cause for which a tracker is in the Blocked state.</param>
        public ModuleBlockedArguments(String moduleIdentifier, BlockedReason reason, String reasonText)
        {

            // The reason text is required as well, so every blocked event comes with a non-blank
            // description.
            if (String.IsNullOrWhiteSpace(moduleIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(moduleIdentifier));

            if (String.IsNullOrWhiteSpace(reasonText))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(reasonText));

            // The equipment reason fields are optional and can be set after construction.
            ModuleIdentifier = moduleIdentifier;
            Reason = reason;
            ReasonText = reasonText;
        }

        /// <summary>
        /// Gets the identifier of the module.
        /// </summary>
        public String ModuleIdentifier { get; }

        /// <summary>
        /// Gets the cause for which a tracker is in the Blocked state.
        /// </summary>
        public BlockedReason Reason { get; }

        /// <summary>
        /// Gets the text description to the cause for which a tracker is in the Blocked state.
        /// </summary>
        public String ReasonText { get; }

        /// <summary>
        /// Gets or sets the associated equipment block reason.
        /// </summary>
        public BlockedReason? EquipmentReason { get; set; }

        /// <summary>
        /// Gets or sets the associated equipment block reason text.
        /// </summary>
        public String EquipmentReasonText { get; set; }
    }
}
