using System;

namespace PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking.Notifications
{
    /// <summary>
    /// Represents the arguments for the module idle event.
    /// </summary>
    public class ModuleIdleArguments
    {
        /// <summary>
        /// Initializes an instance of the <see cref="ModuleIdleArguments"/> class.
        /// </summary>
        /// <param name="moduleIdentifier">The identifier of the module.</param>
        public ModuleIdleArguments(String moduleIdentifier)
        {
            // The identifier is the only data an idle event carries, so it must be non-blank.
            if (String.IsNullOrWhiteSpace(moduleIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(moduleIdentifier));

            ModuleIdentifier = moduleIdentifier;
        }

        /// <summary>
        /// Gets the identifier of the module.
        /// </summary>
        public String ModuleIdentifier { get; }
    }
}
