using System;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a request to Resume a Control Job after it was Paused.
    /// </summary>
    public sealed class ControlJobResumeRequest
    {
        /// <summary>
        /// Rejects a null, empty or whitespace identifier with ArgumentException.
        /// </summary>
        public ControlJobResumeRequest(string jobIdentifier)
        {
            if (string.IsNullOrWhiteSpace(jobIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));
            }

            this.JobIdentifier = jobIdentifier;
        }

        public string JobIdentifier { get; }    }
}
