/*
 * Immutable request naming the control job to delete; construction fails with ArgumentException on
 * a blank identifier.
 */
using System;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a request to delete a Control Job.
    /// </summary>
    public sealed class DeleteControlJobRequest
    {
        public DeleteControlJobRequest(string jobIdentifier)
        {
            if (string.IsNullOrWhiteSpace(jobIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));
            }
            this.JobIdentifier = jobIdentifier;
        }

        /// <summary>
        /// Get-only, so the identifier checked at construction stays fixed.
        /// </summary>
        public string JobIdentifier { get; }
    }
}
