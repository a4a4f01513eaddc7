using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Notifications
{
    /// <summary>
    /// Represents a result of the control job state change notification.
    /// </summary>
    public sealed class ControlJobStateChangeResult : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ControlJobStateChangeResult"/> class.
        /// </summary>
        /// <param name="acknowledge">Acknowledge or Reject.</param>
        public ControlJobStateChangeResult(bool acknowledge) : base(acknowledge)
        {
        }
    }
}
