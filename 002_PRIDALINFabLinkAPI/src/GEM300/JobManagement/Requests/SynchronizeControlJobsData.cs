using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents the data of a control job to synchronize.
    /// </summary>
    public class SynchronizeControlJobsData
    {
        /// <summary>
        /// Gets or sets the state of the control job.
        /// </summary>
        public ControlJobState State { get; set; }

        /// <summary>
        /// Gets or sets the value indicating if the control job is started automatically.
        /// </summary>
        public bool AutoStart { get; set; }

        /// <summary>
        /// Gets or sets how the control job manages the process order of process jobs assigned to it.
        /// </summary>
        public ProcessJobOrder Order { get; set; }

        /// <summary>
        /// Gets or sets the carriers of the control job.
        /// </summary>
        public IEnumerable<string> Carriers { get; set; }

        /// <summary>
        /// Gets or sets the process jobs assigned to the control job.
        /// </summary>
        public IEnumerable<ProcessJobInControlJob> ProcessJobs { get; set; }

        /// <summary>
        /// Gets or sets the material out order list.
        /// </summary>
        public IEnumerable<MaterialOutByCarrier> MaterialOutByCarrier { get; set; }
    }
}
