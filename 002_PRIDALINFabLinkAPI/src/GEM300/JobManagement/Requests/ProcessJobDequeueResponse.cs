using System.Collections.Generic;

using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a received response for a process job dequeue request.
    /// </summary>
    public sealed class ProcessJobDequeueResponse : ResponseBase<bool>
    {
        /// <summary>Creates a process job dequeue response.</summary>
        /// <param name="acknowledge">The acknowledge value as sent from the equipment.</param>
        public ProcessJobDequeueResponse(bool acknowledge) : base(acknowledge)
        {
        }

        /// <summary>
        /// One entry per job in the reply; the list starts empty.
        /// </summary>
        public IList<JobResponseItem> Jobs { get; } = new List<JobResponseItem>();
    }
}
