using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a synchronize control job request.
    /// </summary>
    public class SynchronizeControlJobsRequest
    {
        /// <summary>
        /// The dictionary is stored as given, not copied, so later changes to it show up through
        /// this request. Null is not checked.
        /// </summary>
        internal SynchronizeControlJobsRequest(IReadOnlyDictionary<string, SynchronizeControlJobsData> controlJobs)
        {
            ControlJobs = controlJobs;
        }

        /// <summary>
        /// Gets the collection of control jobs data to synchronize.
        /// </summary>
        public IReadOnlyDictionary<string, SynchronizeControlJobsData> ControlJobs { get; }
    }
}
