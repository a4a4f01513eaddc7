using System;
using System.Collections.Generic;
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement
{
    /// <summary>
    /// Represents errors that may occur during processing of a job request.
    /// </summary>
    public sealed class JobResponseItem
    {
        /// <summary>
        /// Constructs a job response item for a job.
        /// </summary>
        /// <param name="jobIdentifier">Job identifier.</param>
        public JobResponseItem(string jobIdentifier)
        {
            if (string.IsNullOrWhiteSpace(jobIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));
            }
            // ErrorCodes starts empty; its size limit is not enforced in this class.
            this.JobIdentifier = jobIdentifier;
        }

        /// <summary>
        /// Job identifier.
        /// </summary>
        public string JobIdentifier { get; }

        /// <summary>
        /// Optional list of error response IDs. May not exceed <see cref="ReplyErrorInfo.MaxReplyErrorInfoSize"/> descriptors.
        /// </summary>
        public IList<ReplyError> ErrorCodes { get; } = new List<ReplyError>();
    }
}
