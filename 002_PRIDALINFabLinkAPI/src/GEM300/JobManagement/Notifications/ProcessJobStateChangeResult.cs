using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Notifications
{
    /// <summary>
    /// Represents a result of the process job state change notification.
    /// </summary>
    public sealed class ProcessJobStateChangeResult : ResultWithErrorBase
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ProcessJobStateChangeResult"/> class.
        /// </summary>
        /// <param name="acknowledge">Acknowledge or Reject.</param>
        public ProcessJobStateChangeResult(bool acknowledge) : base(acknowledge)
        {
        }
    }
}
