/*
 * Defines asynchronous determination of a camera field of view as a pair of doubles, using the
 * tester, camera service and fiducial recognition API, cancellable via token.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.BridgeInterfaces;

namespace WELRORA.CoreCondorSigma.FiducialRecognitionImpl
{
    public interface IAutoFovFinder
    {
        Task<Tuple<double, double>> DetermineFovAsync(
            ITesterSupportForFindingFiducial tester, ICameraServiceUi camera,
            IFiducialRecognitionApi fiducialRecognitionApi, CancellationToken cancellationToken);
    }
}
