/*
 * Adds camera-based inspection to a method, with a cancellation token passed in by a separate
 * call. It also provides the camera stage position, flags for multiple objects, camera use and
 * percentage, and a picture path. Another call copies the result image under a given sample and
 * sequence number.
 */
using System.Threading;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    public interface IMethodAOI : IMethod, IMethodRequiringBondTester, IBasicMethod
    {
        void SetCancelationToken(CancellationToken cancelToken);
        StagePosition GetCameraStagePosition();

        bool MultipleObjects { get; }
        bool UseCamera { get; }
        bool Percentage { get; }

        string PicturePathFileName { get; }
        void CopyResultImage(string picturepath, int samplenr, int sequencenr);

        bool DeterminePercentage { get; }
        bool UsePercentageForCustomResult { get; }
    }
}
