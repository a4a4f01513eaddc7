using System;
using System.Threading;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    public partial interface ITester
    {
        /// <summary>
        /// Sets the lower limit of Z to the given position (the test screen sets it for the
        /// session from GetLowerLimit; the parameterless form takes the current position).
        /// </summary>
        void SetLowerlimit(double position);

        // Declared by two of the base interfaces each; declared here once more so that a call
        // through ITester is not ambiguous. The tester implements both with one method.
        new ICameraServiceUi CameraFromStagePosition(StagePosition stagePosition);
        new void MoveZ(double zPos);
        new void PerformAction(Action action, CancellationToken cancellationToken);
    }
}
