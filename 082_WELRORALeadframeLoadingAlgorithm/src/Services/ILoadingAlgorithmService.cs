using System.Collections.Generic;
using WELRORA.CoreCondorSigma;
using WELRORA.MoveApi;
using WELRORA.NuGet.DialogService.ServiceUI;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.LeadframeLoadingAlgorithmService.Services
{
    /// <summary>
    /// The strip-loading sequence for one kind of workholder; the facade resolves the one the
    /// container picked for its workholder and forwards every call to it.
    /// </summary>
    public interface ILoadingAlgorithmService : ILeadframeLoadingAlgorithm
    {
        void Initialize(ILeadframeLoader leadframeLoader, IWorkholderForLeadframes workholder, IMoveApi moveApi,
            IBarcodeScanner barcodeScanner, IBarcodeHost barcodeHost, IRemoteHost remoteHost,
            IMainLoggerInterceptor logger, IHasRightEdgeLeadframePositions positions, PositionWithEnabledAxes absPositionRobotLoadUnload, List<BaseAxisLinear> linearAxes,
            ISecsGemUsingFablinkServiceUI secsGemUsingFablink, IDialogServiceUi dialogService, IWrapAroundJoystick wrapAroundJoystick,
            IRemotelyControllableBondTester remotelyControllableBondTester, ITester tester);
    }
}
