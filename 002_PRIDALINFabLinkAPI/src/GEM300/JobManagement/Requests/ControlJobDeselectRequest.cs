using System;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Request to deselect a control job.
    /// </summary>
    public sealed class ControlJobDeselectRequest
    {
        public ControlJobDeselectRequest(string jobIdentifier)
        {
            if (string.IsNullOrWhiteSpace(jobIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));
            }
            this.JobIdentifier = jobIdentifier;
        }

        /// <summary>
        /// HeadOfQueueControlJobId is optional and not validated; it stays null unless set.
        /// </summary>
        public string JobIdentifier { get; }

        /// <summary>
        /// Represents the id of the control job in the head of the queue, allowing all other eligible control jobs to be deselected.
        /// </summary>
        public string HeadOfQueueControlJobId { get; set; }
    }
}
