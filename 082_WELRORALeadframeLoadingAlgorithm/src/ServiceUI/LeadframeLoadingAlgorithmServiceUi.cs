/*
 * Gives the UI layer one entry point to the leadframe loading algorithm. Initialize bootstraps and
 * builds an IoC container from the workholder, then resolves a dialog service and an
 * ILoadingAlgorithmService from it. It hands all hardware, host and logging dependencies to that
 * service. Every other member forwards its arguments unchanged to the resolved service and returns
 * its result. Initialize must therefore run first; before it, _loadingAlgorithm is null and any
 * other call throws NullReferenceException.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using WELRORA.CoreCondorSigma;
using WELRORA.LeadframeLoadingAlgorithmService.Bootstrapper;
using WELRORA.LeadframeLoadingAlgorithmService.Services;
using WELRORA.MoveApi;
using WELRORA.NuGet.DialogService.ServiceUI;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.GenericIocContainer.Services;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.LeadframeLoadingAlgorithmService.ServiceUI
{
    public class LeadframeLoadingAlgorithmServiceUi : ILeadframeLoadingAlgorithmServiceUi
    {
        #region Private variables

        /// <summary>
        /// Set only by Initialize and the only state this class holds, so every forwarding member
        /// depends on it.
        /// </summary>
        private ILoadingAlgorithmService _loadingAlgorithm;

        #endregion Private variables

        #region Public methods

        public bool LeadframeLoaded
        {
            // Reads through to the service on each access, so it reflects the service's current
            // state rather than a cached value.
            get { return _loadingAlgorithm.LeadframeLoaded; }
        }

        public void Initialize(ILeadframeLoader leadframeLoader, IWorkholderForLeadframes workholder,

            IMoveApi moveApi, IBarcodeScanner barcodeScanner, IBarcodeHost barcodeHost, 
            IRemoteHost remoteHost,IMainLoggerInterceptor logger, IHasRightEdgeLeadframePositions positions, 
            PositionWithEnabledAxes absPositionRobotLoadUnload, List<BaseAxisLinear> linearAxes,
            ISecsGemUsingFablinkServiceUI secsGemUsingFablink, IWrapAroundJoystick wrapAroundJoystick, 
            IRemotelyControllableBondTester remotelyControllableBondTester, ITester tester)
        {
            // The container is bootstrapped with the workholder and must be built before any
            // Resolve call. A new container is created on each Initialize call, so calling
            // Initialize again replaces both the service and its dialog factory.
            var container = new LeadframeLoadingAlgorithmContainer().Bootstrap(workholder);
            container.Build();

            var dialogFactory = container.Resolve<IDialogServiceUi>();
            // The dialog service is initialized here with two fixed strings before it is passed
            // on, so the loading algorithm receives an already initialized instance.
            dialogFactory.Initialize("Condor Sigma", "WELRORA");

            _loadingAlgorithm = container.Resolve<ILoadingAlgorithmService>();
            // The dialog factory resolved above is the only argument not supplied by the caller;
            // every other dependency is passed through in the order it was received.
            _loadingAlgorithm.Initialize(leadframeLoader, workholder, moveApi, barcodeScanner, barcodeHost, remoteHost, logger, positions, absPositionRobotLoadUnload, linearAxes,secsGemUsingFablink, dialogFactory, wrapAroundJoystick, remotelyControllableBondTester, tester);
        }

        public string Load(int slotNr, ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, 
            IParametersForHandlingLeadframes parametersForHandlingLeadframes, bool stripIdRequired, CancellationToken cancellationToken)
        {
            return _loadingAlgorithm.Load(slotNr, leadframeParameters, magazineParameters, parametersForHandlingLeadframes, stripIdRequired, cancellationToken);
        }

        public bool Unload(ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes, CancellationToken cancellationToken)
        {
            return _loadingAlgorithm.Unload(leadframeParameters, parametersForHandlingLeadframes, cancellationToken);
        }

        public void MoveMaskOverElementWithIndex(double positionRightEdgeLeadframe, int index, ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes, CancellationToken cancellationToken)
        {
            _loadingAlgorithm.MoveMaskOverElementWithIndex(positionRightEdgeLeadframe, index, leadframeParameters, parametersForHandlingLeadframes, cancellationToken);
        }
        
        /// <summary>
        /// Overload without leadframe or handling parameters; which values it uses instead is
        /// decided inside the service.
        /// </summary>
        public void MoveMaskOverElementWithIndex(int index, CancellationToken cancellationToken) 
        {
            _loadingAlgorithm.MoveMaskOverElementWithIndex(index, cancellationToken);
        }
        
        public double DetectPositionOfRightEdgeOfLeadframe(ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes,
            CancellationToken cancellationToken, bool skipUnclamping = false)
        {
            return _loadingAlgorithm.DetectPositionOfRightEdgeOfLeadframe(leadframeParameters, parametersForHandlingLeadframes, cancellationToken, skipUnclamping);
        }
        
        public double DetectPositionOfRightEdgeOfLeadframe(CancellationToken cancellationToken)
        {
            return _loadingAlgorithm.DetectPositionOfRightEdgeOfLeadframe(cancellationToken);
        }
        
        /// <summary>
        /// When the resolved service is LoadingAlgorithmForAdjustableWorkholder, passing true skips
        /// its strip-size check and forces the adjustment prompt for the handling module.
        /// </summary>
        public void PrepareEquipmentForLeadframe(string nameLeadFrame, bool shouldFeedCarrier, bool workHolderNeedsToBeAdjusted = false)
        {
            _loadingAlgorithm.PrepareEquipmentForLeadframe(nameLeadFrame, shouldFeedCarrier, workHolderNeedsToBeAdjusted);
        }
        
        public void MoveIndexToTargetPosition(double targetXPosForIndex0, int index, CancellationToken cancellationToken) 
        {
            _loadingAlgorithm.MoveIndexToTargetPosition(targetXPosForIndex0, index, cancellationToken);
        }

        #endregion Public methods
    }
}
