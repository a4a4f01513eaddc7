using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement
{
    /// <summary>
    /// Represents details about a process job.
    /// </summary>
    public class ProcessJobInControlJob
    {
        /// <summary>
        /// The identifier of an existing process job.
        /// </summary>
        public string ProcessJobIdentifier { get; set; } = string.Empty;

        /// <summary>
        /// Dictionary of process requirements for the Process Job by parameter value pair.
        /// </summary>
        public Dictionary<string, object> ControlRules { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Dictionary of process outputs for the Process Job by parameter value pairs.
        /// </summary>
        public Dictionary<uint, object> OutputRules { get; } = new Dictionary<uint, object>();
    }
}
