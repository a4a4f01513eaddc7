using System;
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a response to a <see cref="ControlJobStopRequest"/>.
    /// </summary>
    public sealed class ControlJobStopResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Constructs a message.
        /// </summary>
        /// <param name="jobIdentifier">Job identifier specified in the request.</param>
        /// <param name="acknowledge">True if the request has been successfully accepted.</param>
        public ControlJobStopResponse(string jobIdentifier, bool acknowledge) : base(acknowledge)
        {
            // Throws even on a negative acknowledgement, so a failure response still needs the job
            // identifier.
            if (string.IsNullOrWhiteSpace(jobIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));
            }
            this.JobIdentifier = jobIdentifier;
        }

        /// <summary>
        /// Identifier of the job.
        /// </summary>
        public string JobIdentifier { get; }
    }
}
