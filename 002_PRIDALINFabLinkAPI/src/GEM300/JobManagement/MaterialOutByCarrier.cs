using System.Collections.Generic;
using System.Linq;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement
{
    /// <summary>
    /// Represents the resulting material location from process jobs by Carrier ID. Mainly for output mapping.
    /// </summary>
    public class MaterialOutByCarrier
    {
        /// <summary>
        /// For DualArm. The paired carriers at a source-given location.
        /// The key is the link point of the source. On Success, the value will be the delivered substrate location for the mapped link point.
        /// </summary>
        public Dictionary<string,List<string>> SourceMap { get; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// For DualArm. The paired carriers at a destination-given location.
        /// The key is the Carrier ID from the process job. On Success, the value will be the destination for the given carrier.
        /// </summary>
        public Dictionary<string, List<string>> DestinationMap { get; } = new Dictionary<string, List<string>>();
    }
}
