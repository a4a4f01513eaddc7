using System.Threading;

namespace WELRORA.SigmaInterfaces
{
    public partial interface IWorkholderForLeadframes
    {
        /// <summary>
        /// The leadframe sensor of the workholder sees a strip.
        /// </summary>
        bool LeadframeDetected { get; }

        /// <summary>
        /// Set when LeadframeDetected changes, so a move can stop at the strip's edge.
        /// </summary>
        EventWaitHandle LeadframeDetectedChanged { get; }
    }
}
