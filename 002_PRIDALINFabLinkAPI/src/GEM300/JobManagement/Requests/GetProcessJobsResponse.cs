/*
 * Holds process job entries typed by their shared base response class.
 */
using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    public sealed class GetProcessJobsResponse
    {
        public IList<GetProcessJobResponseBase> Jobs { get; } = new List<GetProcessJobResponseBase>();
    }
}
