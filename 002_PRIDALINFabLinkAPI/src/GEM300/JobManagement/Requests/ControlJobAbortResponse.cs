using System;
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a reponse to a <see cref="ControlJobAbortRequest"/>.
    /// </summary>
    public sealed class ControlJobAbortResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Constructs a message.
        /// </summary>
        /// <param name="jobIdentifier">Job identifier specified in the request.</param>
        /// <param name="acknowledge">True if the request has been successfully accepted.</param>
        public ControlJobAbortResponse(string jobIdentifier, bool acknowledge) : base(acknowledge)
        {
            // The response needs the same non-blank identifier rule as the request it answers.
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
