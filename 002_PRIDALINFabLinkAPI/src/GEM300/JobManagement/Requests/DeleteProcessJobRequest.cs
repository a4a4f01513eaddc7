using System;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a request to delete a Process Job.
    /// Job cannot be in PROCESSING, COMPLETED, PAUSING, PAUSED, RESUMING, STOPPING, CANCELLING, ABORTING or ABANDONING state.
    /// </summary>
    public sealed class DeleteProcessJobRequest
    {        
        /// <summary>
        /// Only the identifier is checked here; the listed job states are not enforced in this
        /// class.
        /// </summary>
        public DeleteProcessJobRequest(string jobIdentifier)
        {
            if (string.IsNullOrWhiteSpace(jobIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));
            }
            this.JobIdentifier = jobIdentifier;
        }

        public string JobIdentifier { get; }
    }
}
