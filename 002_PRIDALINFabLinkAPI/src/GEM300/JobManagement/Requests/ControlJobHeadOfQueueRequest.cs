/*
 * Immutable request naming one control job for a head-of-queue operation, with the identifier
 * checked once at construction.
 */
using System;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    public sealed class ControlJobHeadOfQueueRequest
    {
        public ControlJobHeadOfQueueRequest(string jobIdentifier)
        {
            // Rejects "  " as well as null and empty.
            if (string.IsNullOrWhiteSpace(jobIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));
            }

            this.JobIdentifier = jobIdentifier;
        }

        public string JobIdentifier { get; }
    }
}
