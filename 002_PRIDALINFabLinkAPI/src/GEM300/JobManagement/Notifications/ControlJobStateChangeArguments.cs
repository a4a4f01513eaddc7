using System;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Notifications
{
    /// <summary>
    /// Represents arguments of the control job sate change event. This class cannot be inherited.
    /// </summary>
    public sealed class ControlJobStateChangeArguments
    {
        /// <summary>
        /// Creates an event argument with required properties.
        /// </summary>
        /// <param name="jobIdentifier">Configured job identifier.</param>
        /// <param name="state">New job state.</param>
        public ControlJobStateChangeArguments(String jobIdentifier, ControlJobState state)
        {
            // Only the identifier is checked; any state value is accepted.
            if (String.IsNullOrWhiteSpace(jobIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));

            JobIdentifier = jobIdentifier;
            State = state;
        }

        /// <summary>
        /// Gets control job identifier.
        /// </summary>
        public String JobIdentifier { get; }

        /// <summary>
        /// Gets new job state.
        /// </summary>
        public ControlJobState State { get; }
    }
}
