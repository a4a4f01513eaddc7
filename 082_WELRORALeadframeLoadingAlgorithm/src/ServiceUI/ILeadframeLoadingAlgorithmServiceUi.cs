using System.Collections.Generic;
using WELRORA.CoreCondorSigma;
using WELRORA.MoveApi;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.LeadframeLoadingAlgorithmService.ServiceUI
{
    /// <summary>
    /// The leadframe loading algorithm as the main window resolves it (ServiceIds) and hands it to
    /// the tester and the leadframe loaders. Initialize must run before any other member.
    /// </summary>
    public interface ILeadframeLoadingAlgorithmServiceUi : ILeadframeLoadingAlgorithm
    {
        void Initialize(ILeadframeLoader leadframeLoader, IWorkholderForLeadframes workholder,
            IMoveApi moveApi, IBarcodeScanner barcodeScanner, IBarcodeHost barcodeHost,
            IRemoteHost remoteHost, IMainLoggerInterceptor logger, IHasRightEdgeLeadframePositions positions,
            PositionWithEnabledAxes absPositionRobotLoadUnload, List<BaseAxisLinear> linearAxes,
            ISecsGemUsingFablinkServiceUI secsGemUsingFablink, IWrapAroundJoystick wrapAroundJoystick,
            IRemotelyControllableBondTester remotelyControllableBondTester, ITester tester);
    }
}
