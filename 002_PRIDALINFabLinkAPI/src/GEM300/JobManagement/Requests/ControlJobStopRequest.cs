using System;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a request to stop the processing of a job.
    /// </summary>
    public sealed class ControlJobStopRequest
    {
        /// <summary>
        /// Constructs a request.
        /// </summary>
        /// <param name="jobIdentifier">The unique identifier of this job.</param>
        /// <param name="action">Action to perform with the substrates in the job.</param>
        public ControlJobStopRequest(string jobIdentifier, ProcessJobDispositionAction action)
        {
            if (string.IsNullOrWhiteSpace(jobIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));
            }
            this.JobIdentifier = jobIdentifier;
            // The action value is stored without checking it is a defined enum member.
            this.Action = action;
        }

        /// <summary>
        /// The identifier of the job being stopped.
        /// </summary>
        public string JobIdentifier { get; }

        /// <summary>
        /// Action to take with the substrates that participated in the job or those not yet processed.
        /// </summary>
        public ProcessJobDispositionAction Action { get; }
    }
}
