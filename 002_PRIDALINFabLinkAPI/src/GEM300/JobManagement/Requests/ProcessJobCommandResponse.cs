using System;

using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a received response to a process job command request.
    /// </summary>
    public sealed class ProcessJobCommandResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Creates a process job command response.
        /// </summary>
        /// <param name="jobIdentifier">The identifier of the associated process job.</param>
        /// <param name="acknowledge">Acknowledge or Reject.</param>
        public ProcessJobCommandResponse(String jobIdentifier, Boolean acknowledge) : base(acknowledge)
        {
            // A rejected reply still needs a job identifier, so a blank one throws whichever
            // acknowledge value is passed.
            if (String.IsNullOrWhiteSpace(jobIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));

            JobIdentifier = jobIdentifier;
        }

        /// <summary>
        /// Gets the identifier of the associated process job.
        /// </summary>
        public String JobIdentifier { get; }
    }
}
