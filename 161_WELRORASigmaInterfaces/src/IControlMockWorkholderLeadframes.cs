/*
 * Drives a mock leadframe workholder. Callers pass it the X position, mark a leadframe loaded or
 * unloaded, and pull a leadframe in by a distance.
 */
using System.ComponentModel.Composition;
using WELRORA.NuGet.MainLogger.Helper;

namespace WELRORA.SigmaInterfaces
{
    [InheritedExport]
    public interface IControlMockWorkholderLeadframes
    {
        /// <summary>
        /// Marked to skip logging interception, so these position updates are not logged.
        /// </summary>
        [SkipLoggingInterception]
        void UpdateXPos(double position);
        void SetLeadframeLoaded(double positionRightEdge, double leadframeLength);
        void SetLeadframeUnloaded();
        void PullInLeadframe(double pullInDistance);
    }
}
