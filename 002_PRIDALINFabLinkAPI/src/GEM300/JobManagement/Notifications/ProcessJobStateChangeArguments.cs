using System;
using System.Collections.Generic;

using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Notifications
{
    /// <summary>
    /// Represents arguments of the process job sate change event. This class cannot be inherited.
    /// </summary>
    public sealed class ProcessJobStateChangeArguments
    {
        /// <summary>
        /// Creates an event argument with required properties.
        /// </summary>
        /// <param name="jobIdentifier">Configured job identifier.</param>
        /// <param name="state">New job state.</param>
        public ProcessJobStateChangeArguments(String jobIdentifier, ProcessJobState state)
        {
            // This form starts with an empty error list, so ErrorList is never null here.
            if (String.IsNullOrWhiteSpace(jobIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));

            JobIdentifier = jobIdentifier;
            State = state;
            ErrorList = new List<Error>();
        }

        /// <summary>
        /// Creates an event argument with required properties and a list of errors.
        /// </summary>
        /// <param name="jobIdentifier">Configured job identifier.</param>
        /// <param name="state">New job state.</param>
        /// <param name="errorList">The list of errors.</param>
        public ProcessJobStateChangeArguments(String jobIdentifier, ProcessJobState state, IList<Error> errorList)
        {
            // The list passed in is stored as given and may be null, unlike the other constructor.
            if (String.IsNullOrWhiteSpace(jobIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));

            JobIdentifier = jobIdentifier;
            State = state;
            ErrorList = errorList;
        }

        /// <summary>
        /// Gets process job identifier.
        /// </summary>
        public String JobIdentifier { get; }

        /// <summary>
        /// Gets new job state.
        /// </summary>
        public ProcessJobState State { get; }

        /// <summary>
        /// Gets a list of the errors.
        /// </summary>
        public IList<Error> ErrorList { get; }
    }
}
