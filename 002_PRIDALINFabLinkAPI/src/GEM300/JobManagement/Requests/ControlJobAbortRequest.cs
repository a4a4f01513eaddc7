using System;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a request to abort a control job.
    /// </summary>
    public sealed class ControlJobAbortRequest
    {
        /// <summary>
        /// Constructs a request.
        /// </summary>
        /// <param name="jobIdentifier">The unique identifier of the control job to be aborted.</param>
        /// <param name="action">Action to perform with the substrates in the job.</param>
        public ControlJobAbortRequest(string jobIdentifier, ProcessJobDispositionAction action)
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
        /// Identifier of the job.
        /// </summary>
        public string JobIdentifier { get; }

        /// <summary>
        /// Action to take with the substrates that participated in the job or those not yet processed.
        /// </summary>
        public ProcessJobDispositionAction Action { get; }
    }
}
