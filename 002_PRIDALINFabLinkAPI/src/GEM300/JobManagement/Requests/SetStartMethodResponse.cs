using System.Collections.Generic;

using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a received response to a process job set start method request.
    /// </summary>
    public sealed class SetStartMethodResponse : ResponseBase<bool>
    {
        /// <summary>
        /// Creates an instance of the <see cref="SetStartMethodResponse"/> class.
        /// </summary>
        /// <param name="acknowledge">The acknowledge value as sent from the equipment.</param>
        public SetStartMethodResponse(bool acknowledge) : base(acknowledge)
        {
        }

        /// <summary>
        /// Gets the job item acknowledge list.
        /// </summary>
        public IList<JobResponseItem> Jobs { get; } = new List<JobResponseItem>();
    }
}
