using System;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a request to start the processing of a job.
    /// </summary>
    public sealed class ControlJobStartRequest
    {
        /// <summary>
        /// Constructs a request.
        /// </summary>
        /// <param name="jobIdentifier">The unique identifier of this job.</param>
        public ControlJobStartRequest(string jobIdentifier)
        {
            // Whitespace-only identifiers are rejected just like null or empty ones.
            if (string.IsNullOrWhiteSpace(jobIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));
            }
            this.JobIdentifier = jobIdentifier;
        }

        /// <summary>
        /// The identifier of the job being started.
        /// </summary>
        public string JobIdentifier { get; }
    }
}
