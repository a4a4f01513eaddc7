/*
 * Holds the shared skeleton of the leadframe loading algorithms. Initialize stores the
 * collaborators. Load and Unload each run three abstract steps in a fixed order and track
 * LeadframeLoaded. Derived classes supply those steps, edge detection, mask moves and equipment
 * preparation. LoadingPositionsData is a mutable record of the figures behind a pull-in
 * calculation, and each template instance owns one. The logging helpers put a timestamp and a
 * category before each message so the log can be followed phase by phase.
 */
using System.Collections.Generic;
using System.Threading;
using WELRORA.CoreCondorSigma;
using WELRORA.MoveApi;
using WELRORA.NuGet.DialogService.ServiceUI;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.LeadframeLoadingAlgorithmService.Services
{
    /// <summary>
    /// The figures the pull-in after loading is worked out from (see CalculatePositionData).
    /// </summary>
    internal class LoadingPositionsData
    {
        /// <summary>
        /// Plain public fields with no validation or reset; the template creates one instance and
        /// never replaces it, so values stay from one load to the next until they are overwritten.
        /// </summary>
        public double expectedPositionRightEdgeLeadframe;
        public double offsetSensorToCurrentPosition;
        public double suggestedXPositionLeftSideLeadframeAfterLoading;
        public double distanceBetweenMiddleOfFirstIndexAndRightEdgeOfLeadframe;
        public double distanceCenterOfFirstIndexToCurrentPosition;
        public double maxPositionCenterLeft;
        public double pullInDistance;
        public string pullInCalculation;
    }

    /// <summary>
    /// Template of the strip-loading sequence: Load prepares, moves to the load position and brings
    /// the strip from the loader onto the workholder; Unload does the reverse. Each workholder kind
    /// fills in the steps.
    /// </summary>
    internal abstract class LoadingAlgorithmTemplate : ILoadingAlgorithmService
    {
        /// <summary>
        /// Each collaborator is set only by Initialize (the setters are private), so every other
        /// member depends on Initialize having run first; before that they hold their default
        /// values.
        /// </summary>
        protected ILeadframeLoader LeadframeLoader { get; private set; }
        protected IWorkholderForLeadframes WorkholderForLeadframes { get; private set; }
        protected IMoveApi MoveApi { get; private set; }
        protected IBarcodeScanner BarcodeScanner { get; private set; }
        protected IBarcodeHost BarcodeHost { get; private set; }
        protected IRemoteHost RemoteHost { get; private set; }
        protected IMainLoggerInterceptor Logger { get; private set; }
        protected IHasRightEdgeLeadframePositions Positions { get; private set; }
        protected PositionWithEnabledAxes AbsPositionRobotLoadUnload { get; private set; }
        protected List<BaseAxisLinear> LinearAxes { get; private set; }
        protected ISecsGemUsingFablinkServiceUI SecsGemUsingFablink { get; private set; }
        protected IDialogServiceUi DialogService { get; private set; }
        protected IWrapAroundJoystick WrapAroundJoystick { get; private set; }
        protected IRemotelyControllableBondTester RemotelyControllableBondTester { get; private set; }
        protected ITester Tester { get; private set; }
        /// <summary>
        /// Created once with the instance and get-only, so callers update its fields rather than
        /// replacing the object.
        /// </summary>
        internal LoadingPositionsData PositionsData { get; } = new LoadingPositionsData();

        /// <summary>
        /// The template sets this true at the end of Load and false at the end of Unload; if a step
        /// throws, including on cancellation, the flag keeps its previous value.
        /// </summary>
        public bool LeadframeLoaded { get; protected set; }

        /// <summary>
        /// Virtual so a derived algorithm can add its own setup; an override that skips this base
        /// call leaves every protected property unset. No argument is checked for null.
        /// </summary>
        public virtual void Initialize(ILeadframeLoader leadframeLoader, IWorkholderForLeadframes workholder, IMoveApi moveApi,
            IBarcodeScanner barcodeScanner, IBarcodeHost barcodeHost, IRemoteHost remoteHost,
            IMainLoggerInterceptor logger, IHasRightEdgeLeadframePositions positions, PositionWithEnabledAxes absPositionRobotLoadUnload, List<BaseAxisLinear> linearAxes,
            ISecsGemUsingFablinkServiceUI secsGemUsingFablink, IDialogServiceUi dialogService, IWrapAroundJoystick wrapAroundJoystick,
            IRemotelyControllableBondTester remotelyControllableBondTester, ITester tester)
        {
            LeadframeLoader = leadframeLoader;
            WorkholderForLeadframes = workholder;
            MoveApi = moveApi;
            BarcodeScanner = barcodeScanner;
            BarcodeHost = barcodeHost;
            RemoteHost = remoteHost;
            Logger = logger;
            Positions = positions;
            AbsPositionRobotLoadUnload = absPositionRobotLoadUnload;
            LinearAxes = linearAxes;
            SecsGemUsingFablink = secsGemUsingFablink;
            DialogService = dialogService;
            WrapAroundJoystick = wrapAroundJoystick;
            RemotelyControllableBondTester = remotelyControllableBondTester;
            Tester = tester;
        }

        /// <summary>
        /// Brings the strip of the slot onto the workholder; returns the strip id read on the way
        /// (null when none is read).
        /// </summary>
        public string Load(int slotNr, ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters,
            IParametersForHandlingLeadframes parametersForHandlingLeadframes, bool stripIdRequired, CancellationToken cancellationToken)
        {
            // Stays null unless LoadLeadframeToWorkholder writes through its ref parameter.
            string stripId = null;
            // The three steps run strictly in this order with no rollback: an exception in any
            // step leaves Load at once and leaves LeadframeLoaded unchanged.
            PrepareForLoading(leadframeParameters, cancellationToken);
            MoveToLoadPosition(leadframeParameters, cancellationToken);
            // stripIdRequired is only passed through; the derived step decides what a missing id
            // means.
            LoadLeadframeToWorkholder(leadframeParameters, magazineParameters, parametersForHandlingLeadframes, slotNr, stripIdRequired, ref stripId, cancellationToken);
            LeadframeLoaded = true;
            return stripId;
        }

        /// <summary>
        /// Brings the strip on the workholder back into the loader.
        /// </summary>
        public bool Unload(ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes, CancellationToken cancellationToken)
        {
            // Same three-step order as Load, on the way out.
            PrepareForUnloading(leadframeParameters, cancellationToken);
            MoveToUnloadPosition(leadframeParameters, cancellationToken);
            UnloadLeadframeFromWorkholder(leadframeParameters, parametersForHandlingLeadframes, cancellationToken);
            LeadframeLoaded = false;
            // Returns true whenever the steps return; a failure shows only as an exception from a
            // step.
            return true;
        }

        /// <summary>
        /// Moves x so that the element with the index is where element 0 would be at
        /// targetXPosForIndex0 (elements further right on the strip need a smaller x).
        /// </summary>
        public virtual void MoveIndexToTargetPosition(double targetXPosForIndex0, int index, CancellationToken cancellationToken)
        {
            // Offset of the element at the given index from the leftmost element of its row, taken
            // from the leadframe parameters the loader is currently set up for, not from any
            // parameters passed in.
            double offset = LeadframeLoader.LeadframeParametersMachineIsSetupFor.CalculateOffsetToLeftMostElementInARow(index);
            // Subtracting the offset puts the indexed element where element 0 would be; for
            // example, a target of 100 and an offset of 12.5 give an absolute x move to 87.5.
            MoveApi.LinearAxisMoveAbsoluteMaxSpeed(LinearAxis.X, targetXPosForIndex0 - offset);
            // The token is not given to the move; it is checked only after the move returns, so
            // cancellation takes effect between moves.
            cancellationToken.ThrowIfCancellationRequested();
        }

        public abstract void PrepareForLoading(ILeadframeParameters leadframeParameters, CancellationToken cancellationToken);
        public abstract void MoveToLoadPosition(ILeadframeParameters leadframeParameters, CancellationToken cancellationToken);
        /// <summary>
        /// The ref stripId lets this step hand an id back to Load, which returns it.
        /// </summary>
        public abstract void LoadLeadframeToWorkholder(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters,
            IParametersForHandlingLeadframes parametersForHandlingLeadframes, int slotNr, bool stripIdRequired, ref string stripId, CancellationToken cancellationToken);
        public abstract void PrepareForUnloading(ILeadframeParameters leadframeParameters, CancellationToken cancellationToken);
        public abstract void MoveToUnloadPosition(ILeadframeParameters leadframeParameters, CancellationToken cancellationToken);
        public abstract void UnloadLeadframeFromWorkholder(ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes, CancellationToken cancellationToken);
        /// <summary>
        /// Two overloads: this one takes the parameters explicitly and can skip unclamping, while
        /// the other takes only the token and leaves the values it uses to the derived class.
        /// </summary>
        public abstract double DetectPositionOfRightEdgeOfLeadframe(ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes,
            CancellationToken cancellationToken, bool skipUnclamping = false);
        public abstract double DetectPositionOfRightEdgeOfLeadframe(CancellationToken cancellationToken);
        public abstract void PrepareEquipmentForLeadframe(string nameLeadFrame, bool shouldFeedCarrier, bool workHolderNeedsToBeAdjusted = false);
        public abstract void MoveMaskOverElementWithIndex(double positionRightEdgeLeadframe, int index, ILeadframeParameters leadframeParameters,
            IParametersForHandlingLeadframes parametersForHandlingLeadframes, CancellationToken cancellationToken);
        public abstract void MoveMaskOverElementWithIndex(int index, CancellationToken cancellationToken);

        /// <summary>
        /// All four log helpers write at Information level through the interceptor's Logger, with a
        /// Utils.Timestamp in front; they differ only in the category text.
        /// </summary>
        protected void LogAlgorithmStep(string step, string function)
        {
            Logger.Logger.Information($"{Utils.Timestamp} Leadframe loading algorithm => {function}: {step}");
        }

        protected void LogSendLeadframeLoaderPositioning(string message)
        {
            Logger.Logger.Information($"{Utils.Timestamp} Leadframe loader positioning: {message}");
        }

        protected void LogRightEdgeDetectionMessage(string message)
        {
            Logger.Logger.Information($"{Utils.Timestamp} Right edge detection: {message}");
        }

        protected void LogMoveToLoadPositionMessage(string message)
        {
            Logger.Logger.Information($"{Utils.Timestamp} Move to load position: {message}");
        }
    }
}
