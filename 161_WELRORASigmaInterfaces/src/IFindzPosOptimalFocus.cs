using System.ComponentModel.Composition;
using System.Threading;
using WELRORA.NuGet.CameraService.Common.ServiceUI;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Algorithm for automatically determining the best focus. Optional: by implementing interface IFocusApi, the algorithm can operate more object-specific.
    /// </summary>
    [InheritedExport]
    public interface IFindzPosOptimalFocus
    {
        /// <summary>
        /// Display name used to pick an algorithm.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// bestFocusAtBoundary is true when the best focus lies at the edge of the search range.
        /// </summary>
        void FindzPosOptimalFocus(CancellationToken cancellationToken, IMoveZ moveZ, IFocusApi focusApi, ICameraServiceUi cameraApi, out bool bestFocusAtBoundary);
    }
}
