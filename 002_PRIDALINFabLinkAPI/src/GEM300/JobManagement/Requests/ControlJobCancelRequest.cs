using System;
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a request to cancel a job.
    /// </summary>
    public sealed class ControlJobCancelRequest
    {
        /// <summary>
        /// Constructs a request.
        /// </summary>
        /// <param name="jobIdentifier">The unique identifier of this job.</param>
        /// <param name="action">Action to perform with the substrates in the job.</param>
        public ControlJobCancelRequest(string jobIdentifier, ProcessJobDispositionAction action)
        {
            // The action value is stored without checking it is a defined enum member.
            if (string.IsNullOrWhiteSpace(jobIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));
            }
            this.JobIdentifier = jobIdentifier;
            this.Action = action;
        }

        /// <summary>
        /// The identifier of the job being cancelled.
        /// </summary>
        public string JobIdentifier { get; }

        /// <summary>
        /// Action to take with the substrates that participated in the job or those not yet processed.
        /// </summary>
        public ProcessJobDispositionAction Action { get; }
    }
}
