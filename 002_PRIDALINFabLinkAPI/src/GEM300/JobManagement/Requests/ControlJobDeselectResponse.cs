using System;
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a response to a <see cref="ControlJobDeselectRequest"/>.
    /// </summary>
    public sealed class ControlJobDeselectResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Constructs a response.
        /// </summary>
        /// <param name="jobIdentifier">Job identifier specified in the request.</param>
        /// <param name="acknowledge">True if the request has been successfully accepted.</param>
        public ControlJobDeselectResponse(string jobIdentifier, bool acknowledge) : base(acknowledge)
        {
            // Throws even on a negative acknowledgement, so a failure response still needs the job
            // identifier.
            if (string.IsNullOrWhiteSpace(jobIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));
            }
            // SelectedControlJobId stays null until it is set after construction.
            this.JobIdentifier = jobIdentifier;
        }

        /// <summary>
        /// Identifier of the job.
        /// </summary>
        public string JobIdentifier { get; }

        /// <summary>
        /// Represents the id of the control job in the head of the queue, or empty if no control job is selected because it was de-selected.
        /// </summary>
        public string SelectedControlJobId { get; set; }
    }
}
