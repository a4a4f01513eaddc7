using System;
using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a process job dequeue request.
    /// </summary>
    public sealed class ProcessJobDequeueRequest
    {
        /// <summary>
        /// Gets the jobs to dequeue.
        /// </summary>
        public IList<String> Jobs { get; } = new List<String>();
    }
}
