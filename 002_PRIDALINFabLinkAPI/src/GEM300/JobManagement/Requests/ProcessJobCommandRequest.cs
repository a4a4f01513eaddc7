using System;
using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a request to send a process job command.
    /// </summary>
    public sealed class ProcessJobCommandRequest
    {
        /// <summary>
        /// Creates an instance of the <see cref="ProcessJobCommandRequest"/> class.
        /// </summary>
        /// <param name="jobIdentifier">The identifier of the associated process job.</param>
        /// <param name="command">The process job command.</param>
        public ProcessJobCommandRequest(String jobIdentifier, ProcessJobCommand command)
        {
            // The command value itself is not checked; only the job identifier must be non-blank.
            // The parameter list starts empty.
            if (String.IsNullOrWhiteSpace(jobIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));

            JobIdentifier = jobIdentifier;
            Command = command;
        }

        /// <summary>
        /// Gets the identifier of the associated process job.
        /// </summary>
        public String JobIdentifier { get; }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public ProcessJobCommand Command { get; }

        /// <summary>
        /// Gets the parameters of the command.
        /// </summary>
        public IList<JobCommandParameter> Parameters { get; } = new List<JobCommandParameter>();
    }
}
