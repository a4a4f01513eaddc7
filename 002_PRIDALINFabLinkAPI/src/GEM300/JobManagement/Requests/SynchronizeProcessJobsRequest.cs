using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a synchronize process job request.
    /// </summary>
    public class SynchronizeProcessJobsRequest
    {
        /// <summary>
        /// The dictionary is stored as given, not copied. Null is not checked.
        /// </summary>
        internal SynchronizeProcessJobsRequest(IReadOnlyDictionary<string, SynchronizeProcessJobsData> processJobs)
        {
            ProcessJobs = processJobs;
        }

        /// <summary>
        /// Gets the collection of process jobs data to synchronize.
        /// </summary>
        public IReadOnlyDictionary<string, SynchronizeProcessJobsData> ProcessJobs { get; }
    }
}
