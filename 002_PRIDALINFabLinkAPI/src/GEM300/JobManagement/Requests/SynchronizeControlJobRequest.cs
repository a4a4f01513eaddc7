using System;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a control job synchronize request.
    /// </summary>
    public class SynchronizeControlJobRequest
    {
        /// <summary>
        /// Internal, so these requests are only built inside the library; the job identifier must
        /// be non-blank.
        /// </summary>
        internal SynchronizeControlJobRequest(String jobIdentifier, ControlJobState state)
        {
            if (String.IsNullOrWhiteSpace(jobIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));

            JobIdentifier = jobIdentifier;
            State = state;
        }

        /// <summary>
        /// Gets the identifier of the associated control job.
        /// </summary>
        public String JobIdentifier { get; }

        /// <summary>
        /// Gets the state of the control job.
        /// </summary>
        public ControlJobState State { get; }
    }
}
