using System;
using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a process job set start method request.
    /// </summary>
    public sealed class SetStartMethodRequest
    {
        /// <summary>
        /// Creates an instance of the <see cref="SetStartMethodRequest"/> class.
        /// </summary>
        /// <param name="autoStart">Auto start.</param>
        public SetStartMethodRequest(Boolean autoStart)
        {
            // A single start method applies to every job listed in the identifier list, which
            // starts empty.
            AutoStart = autoStart;
        }

        /// <summary>
        /// Gets the value indicating if the process program is started automatically if the equipment becomes available for the job.
        /// </summary>
        public Boolean AutoStart { get; }

        /// <summary>
        /// Gets the identifiers of the process jobs to update.
        /// </summary>
        public IList<String> JobIdentifiers { get; } = new List<String>();
    }
}
