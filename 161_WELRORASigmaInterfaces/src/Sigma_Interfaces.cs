/*
 * Declares the contracts through which the machine's sensor, motion, loading, remote-host,
 * stacklight, statistics and UI parts talk to each other; it holds only interfaces and one enum,
 * with no logic of its own. Several groups pair a command interface with a callback interface.
 * ISafetyControl is handed an ISafetyIssuesEventHandler. The position and touchdown handler
 * interfaces receive per-axis notifications. IMuCommandParser is handed an ISensorController and
 * an IMoveZWithTDDetection when it builds its manual-control UI. Interfaces marked InheritedExport
 * make every implementing class a MEF export under that contract, so adding or removing an
 * implementation changes what a composition container discovers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using WELRORA.AutoFocus.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SigmaModels;
using WELRORA.UtilsManaged;
using WELRORA.NuGet.MainExceptionHandler.Helper;

namespace WELRORA.SigmaInterfaces
{
	/// <summary>
	/// Extends INotifyPropertyChanged, so bindings see changes to CurrentForce and the other
	/// read-only properties only when implementations raise PropertyChanged;
	/// NullingOrCalibrationChanged is a plain EventHandler carrying nothing beyond the sender.
	/// </summary>
	public interface ISensorController : System.ComponentModel.INotifyPropertyChanged
	{
		event EventHandler NullingOrCalibrationChanged;
		double CurrentForce { get; }
		double CurrentForceCount { get; }
		/// <summary>
		/// Returns a double, unlike NullSensorTimed and UndoNullSensor, which return nothing, so a
		/// caller that needs a value back from nulling must call this method.
		/// </summary>
		double NullSensor();
		/// <summary>
		/// The period is passed as a plain double rather than a TimeSpan, so its unit is fixed only
		/// by the implementation; maxPeakFraction is a separate double passed after it.
		/// </summary>
		void NullSensorTimed(double timespan, double maxPeakFraction);
		void UndoNullSensor();
		void SetCalibrationParameters(ICalibrationData calibrationData);
		void DisableToolProtection();
		void ClampTool(bool clamp);
		/// <summary>
		/// Takes the owner Window and returns a Window, leaving to the caller whether and how to
		/// show it.
		/// </summary>
		Window GetResolveSensorOverloadWindow(Window owner);
		UIElement GetUiElementManualControlADC();
		void EnableGRRMode(bool enable);
		/// <summary>
		/// performNulling defaults to true, and C# compiles that default into each calling site, so
		/// changing it here does not affect already built callers until they are recompiled.
		/// </summary>
		void EnableCalibrationMode(bool enable, bool performNulling = true);
		void DisableSensorOverloadProtection(bool enable);
		bool CalibrationModeActive { get; }
		void ApplySensorFilter(bool calibrationFilter);
	}

	/// <summary>
	/// Value can be read and written, Consumer and Function are settable strings, while Description
	/// and DescriptionOfAssociatedFunction are read-only.
	/// </summary>
	public interface IOPin
	{
		bool Value { get; set; }
		string Description { get; }
		string Consumer { get; set; }
		string Function { get; set; }
		string DescriptionOfAssociatedFunction { get; }
	}

	/// <summary>
	/// The current count sits next to MaxADCount and MinADCount so a caller can relate a reading to
	/// its integer bounds; the count itself is typed double while the bounds are int.
	/// </summary>
	public interface IRawForceCountReader
	{
		double CurrentForceCount { get; }
		int MaxADCount { get; }
		int MinADCount { get; }
	}

	/// <summary>
	/// Callback contract: both methods take the axis and an on flag, one for joystick state and one
	/// for the axis itself.
	/// </summary>
	public interface IServoControllerStatusEventHandler
	{
		void AxisJoystickStatusChanged(ExternalMotionPlatformMotionAxes motionAxis, bool on);
		void AxisOnStatusChanged(ExternalMotionPlatformMotionAxes motionAxis, bool on);
	}

	public interface ISafetyIssuesEventHandler
	{
		void HandleEventRequestDoorOpen();
		void HandleEventDoorClosed();
		void HandleEventUnsafe(bool @unsafe);
		void HandleEventTouchdownUnsafe(bool @unsafe);
		void HandleEventEmergencyActive(bool emergencySet);
		bool HandleEventSlowSpeedModeActive(bool slowSpeedModeEnable);
	}

	public interface IPositionEventHandler
	{
		void HandleEventActualPosition(ExternalMotionPlatformMotionAxes motionAxis, double position);
	}

	public interface ITouchdownDetectedEventHandler
	{
		void HandleEventTouchdownDetected(ExternalMotionPlatformMotionAxes motionAxis, bool tdIsActive);
	}
	/// <summary>
	/// Kept apart from IPositionEventHandler, so an implementer can receive actual positions
	/// without also handling in-position, referenced, latched and blocked-direction notifications,
	/// or it can implement both.
	/// </summary>
	public interface IPositionEventHandler2
	{
		void HandleEventInPosition(ExternalMotionPlatformMotionAxes motionAxis);
		void HandleEventIsReferenced(ExternalMotionPlatformMotionAxes motionAxis);
		void HandleEventPositionLatched(ExternalMotionPlatformMotionAxes motionAxis);
		void HandleEventAxisBlockedInDirection(ExternalMotionPlatformMotionAxes motionAxis, ExternalMotionPlatformMotionDirection blockedDirection);
	} 

	public interface IMotionPart
	{
		void BlockAxisInDirection(ExternalMotionPlatformMotionAxes motionAxis, ExternalMotionPlatformMotionDirection motionDirection);
		void BlockAxisInLastDirection(ExternalMotionPlatformMotionAxes motionAxis);
		void SetAxisWorkAreaLimits(ExternalMotionPlatformMotionAxes motionAxis, double workAreaMin, double workAreaMax);
		void StartHoming(ExternalMotionPlatformMotionAxes motionAxis);
		/// <summary>
		/// Only prepares the relative move; ExecuteMoveRelPosition takes just the axis, so this
		/// call for the same axis is the only place the distance and speed are supplied.
		/// </summary>
		void PrepareMoveRelPosition(ExternalMotionPlatformMotionAxes motionAxis, double distanceInMeter, double speedInMeterPerSec);
		void ExecuteMoveRelPosition(ExternalMotionPlatformMotionAxes motionAxis);
		/// <summary>
		/// Linear and rotational absolute moves have separate prepare methods but share
		/// ExecuteMoveAbsPosition, which also takes only the axis, so the target and speed reach it
		/// solely through one of these prepare calls.
		/// </summary>
		void PrepareMoveAbsPositionLinear(ExternalMotionPlatformMotionAxes motionAxis, double targetPosInMeter, double speedInMeterPerSec);
		void PrepareMoveAbsPositionRotational(ExternalMotionPlatformMotionAxes motionAxis, double targetPosInDeg, double speedInDegPerSec);
		void ExecuteMoveAbsPosition(ExternalMotionPlatformMotionAxes motionAxis);
		void Stop(ExternalMotionPlatformMotionAxes motionAxis);
		void SetHomePositionOffset(ExternalMotionPlatformMotionAxes motionAxis, double homePosOffset);
		/// <summary>
		/// One method with an enable flag both switches the axis controller on and off.
		/// </summary>
		void EnableServoController(ExternalMotionPlatformMotionAxes motionAxis, bool enable);
	}

	/// <summary>
	/// MustBeHomed lets a caller decide whether to call Home at all, and Home takes a
	/// CancellationToken so the homing run can be asked to stop.
	/// </summary>
	public interface IMustBeHomed
	{
		string Name { get; }
		bool MustBeHomed { get; }
		void Home(CancellationToken cancellationToken);
	}

	/// <summary>
	/// Both properties are set-only, so callers push the maximum and current index but cannot read
	/// them back through this interface.
	/// </summary>
	public interface IProgressIndicator
	{
		int MaxProgressIndex { set; }
		int CurrentProgressIndex { set; }
	}

	/// <summary>
	/// Has no access modifier, so this interface is internal to its assembly, unlike the public
	/// ones around it.
	/// </summary>
	interface ITrendGraph
	{
		System.ComponentModel.ICollectionView CollectionViewTrend { get; }
	}

	/// <summary>
	/// INameProvider and INameProviderFrontEnd declare the same DeletePattern and SuggestFilename
	/// members but are unrelated types; a class implementing both can satisfy the shared members
	/// with one public implementation each, and only the front-end contract adds
	/// FileFilterFrontEnd.
	/// </summary>
	public interface INameProvider
	{
		string DeletePattern { get; }
		string SuggestFilename();
	}

	public interface INameProviderFrontEnd
	{
		string DeletePattern { get; }
		string SuggestFilename();
		string FileFilterFrontEnd { get; }
	}

	/// <summary>
	/// InheritedExport with this type makes any class implementing IReportGenerator a MEF export
	/// under the IReportGenerator contract; implementers must also provide every member of
	/// ICalibrationReportGenerator.
	/// </summary>
	[InheritedExport(typeof(IReportGenerator))]
	public interface IReportGenerator : ICalibrationReportGenerator
	{
		void ShowReport(string title, string pathToImage);
		void ExportImageAsPdf(string title, string pathToImage, string pathToExportedPdf);
	}

	public interface INeedsDialogService
	{
		/// <summary>
		/// The in modifier passes the reference read-only, so the implementation cannot reassign
		/// the caller's variable, though it can still call into the service object.
		/// </summary>
		void SetDialogService(in IDialogService dialogService);
	}

	public interface IRemoteErrorDisplay
	{
		void ClearError();
	}

	/// <summary>
	/// NrOfSlots is unsigned, so a slot count cannot be negative; the dimensions are plain doubles.
	/// </summary>
	public interface IMagazineParameters
	{
		string Name { get; }
		uint NrOfSlots { get; }
		double StackedMagazineHeight { get; }
		double DistanceOuterSlots { get; }
		double OffsetBottomMostSlot { get; }
		double MagazineLength { get; }
		double MagazineWidth { get; }
	}

	public interface ILoader
	{
		bool IsOnline { get; }
		void LoadCarrier(CancellationToken cancellationToken);
		/// <summary>
		/// Unlike the other ILoader members, this one carries the SkipExceptionHandlingInterception
		/// attribute and returns a string, while UnloadSubstrate returns a bool and the carrier
		/// methods return nothing.
		/// </summary>
		[SkipExceptionHandlingInterception]
		string LoadSubstrate(int slotNr, bool stripIdRequired, CancellationToken cancellationToken);
		void UnloadCarrier(CancellationToken cancellationToken);
		bool UnloadSubstrate(CancellationToken cancellationToken);
	}

	public interface ILoadport
	{
		/// <summary>
		/// Three read-only readiness flags sit beside Load and Unload, which take a
		/// CancellationToken and return nothing.
		/// </summary>
		bool ReadyForLoading { get; }
		bool ReadyForUnloading { get; }
		bool ReadyForLeadframeLoaderProcessing { get; }
		void Load(CancellationToken cancellationToken);
		void Unload(CancellationToken cancellationToken);
	}

	public interface ILoadportOHTAGV : ILoadport
	{
		/// <summary>
		/// communicatorToDevice is typed object, so any value compiles here and the implementation
		/// alone decides what it accepts; the six doubles are positional, so callers must pass them
		/// in the declared order.
		/// </summary>
		void InitializeLoadport(object communicatorToDevice, double watchDogPeriod, double maxWaitTimeLoading, double maxWaitTimeUnloading, double maxWaitTimeMoveToLoad, double loadCycleBeltOffDelay, double loadCycleBeltOffTimeout);
	}

	public interface IMasterLightProvider
	{
		double MasterlightIntensity { get; }
	}

	/// <summary>
	/// Mixes read-only geometry values with settable ones and two calculation methods;
	/// CalculateExpectedPositionRightEdgeLeadframe takes the leadframe length as its only input.
	/// </summary>
	public interface IParametersForHandlingLeadframes
	{
		double WidthBasePlate { get; }
		double OffsetEncoderToHeartOfMask { get; }
		double XPositionLeftSideLeadframeAfterLoading { get; set; }
		double DistanceFromSensorToHeartOfMask { get; set; }
		double MaskWidth { get; set; }
		double DistanceToMoveToTheRightBeforePushing { get; set; }
		double WaitTimeBetweenLoadingLeadframeAndEdgeDetection { get; set; }
		double MovingSpeedWithLeadframeInGrippers { get; set; }
		double PushSpeedToBelt { get; set; }
		double SearchLeadFrameSlowSpeed { get; set; }
		double SearchLeadFrameFastSpeed { get; set; }
		double MaxDistanceMoveLeft { get; set; }
		double PushLeadframeBackMargin1 { get; set; }
		double PushLeadframeBackMargin2 { get; set; }
		double SensorDetectionWidthMargin { get; set; }
		double MarginWhenPullingLeadframeIn { get; set; }
		bool MaskBiggerThanStage { get; set; }
		bool TwoGrippers { get; set; }
		bool PushLeadframeIntoLoaderWithoutGripping { get; set; }
		bool ExecuteLeadframeDetectSensorCheck { get; set; }
		double CalculateExpectedPositionRightEdgeLeadframe(double leadframeLength);
		double CalculateOffsetSensorToCurrentPosition();
	}

	public interface IRecipeSelector
	{
		string SelectedRecipe { get; set; }
	}

	/// <summary>
	/// Exposes a settable bool, an async change method returning Task&lt;bool&gt; and an event
	/// carrying plain EventArgs, so listeners learn only that the mode changed and must read the
	/// property for the new value.
	/// </summary>
	public interface IRemoteConnectionEnableMode
	{
		event System.EventHandler<System.EventArgs> SecsGemConnectionEnabledChanged;
		bool IsSecsGemConnectionEnabled { get; set; }
		System.Threading.Tasks.Task<bool> ChangeSecsGemConnectionEnableMode(bool isConnectionEnabled);
	}

	/// <summary>
	/// Same shape as IRemoteConnectionEnableMode: a settable flag, an async change returning
	/// Task&lt;bool&gt; and a plain change event.
	/// </summary>
	public interface IRemoteHostLoaderAccessMode
	{
		event System.EventHandler<System.EventArgs> LoaderAccessModeChanged;
		bool LoaderAccessMode { get; set; }
		System.Threading.Tasks.Task<bool> ChangeLoaderAccessMode(bool isManualMode);
	}

	public interface IRemoteOnline
	{
		bool Online { get; }
	}

	public interface IRemoteOnlineLock
	{
		bool IsRemoteLocked { get; }
	}

	/// <summary>
	/// InheritedExport registers every implementation as an IRemoteHost MEF export; ClearError,
	/// Online and IsRemoteLocked come from the three inherited interfaces rather than being
	/// declared here.
	/// </summary>
	[InheritedExport(typeof(IRemoteHost))]
	public interface IRemoteHost : IRemoteErrorDisplay, IRemoteOnline, IRemoteOnlineLock
	{
		event System.EventHandler<System.EventArgs> OnlineStateChanged;
		event System.EventHandler<System.EventArgs> OnlineRemoteIsLocked;
		bool RecipeStartRequiresApprovalFromHost { get; }
		bool WhenProcessFinishedUnloadAutomatically { get; }
		bool MoveToUnloadAutomatically { get; }
		string LastMessageFromHost { get; }

		/// <summary>
		/// Every Report method returns void, so no result comes back to the caller from any of
		/// them.
		/// </summary>
		void ReportBarcode(string barcode);
		void ReportException(Exception ex);
		void ReportMaterialReceived();
		void ReportMaterialRemoved();
		void ReportMethodParameters(IMethodExport methodExport);
		void ReportOnlineState(bool onlineRemote);
		void ReportProcessingCompleted();
		void ReportProcessingStopped();
		void ReportProcessStarted();
		void ReportRecipeDeleted(string recipeName);
		void ReportRecipeInserted(string recipeName);
		void ReportRecipeUpdated(string recipeName);
		void ReportSelectedRecipe(string recipeName);
		void ReportStripIdFail();
		void ReportStripUnloaded();
		void RequestApprovalToStartRecipeFromHost(string recipeName);
		void SetMaterialDesignType(string materialDesignType);
		void UnselectRecipe();
	}

	/// <summary>
	/// Combines recipe management with substrate handling; through IAbortable, IWrapAroundJoystick
	/// and IWrapAroundMachineBusy it also carries the PerformAction and
	/// PerformActionMachinePublicApi wrappers.
	/// </summary>
	public interface IRemotelyControllableBondTester: IAbortable, IWrapAroundJoystick, IWrapAroundMachineBusy
	{
		IWaferTable WaferTable { get; }

		bool WaferTableCleaningEnabledAndMustBeCleanedAfterUnloading { get; }

		bool OnlineRemote { get; }

		List<AutomationRecipe> GetAutomationRecipes();

		void StoreRecipe(string fileName, string recipeName);

		/// <summary>
		/// Recipes travel as byte arrays: GetRecipeByName returns one, and UploadRecipeToImport
		/// accepts one with a name and returns Task&lt;bool&gt;.
		/// </summary>
		byte[] GetRecipeByName(string recipeName);

		System.Threading.Tasks.Task<bool> UploadRecipeToImport(string recipeName, byte[] recipe);

		void DeleteRecipeByName(string recipeName);

		void ClearAllRecipes();

		List<IMethodExport> GetKeyParameters(string recipeName);

		void SelectRecipeForExecution(SelectAutomationRecipyBy selectAutomationRecipyBy, string selectionCriterium);

		void ExchangeRemoteOnline(IRemoteOnline remoteOnline);

		/// <summary>
		/// Each recipe execution method takes an IRemoteOnline argument; execution is offered both
		/// as a void call and as a Task&lt;bool&gt; form.
		/// </summary>
		void ExecuteSelectedRecipe(IRemoteOnline remoteOnline, IDictionary<string, string> optionalStartParameters);
		System.Threading.Tasks.Task<bool> ExecuteSelectedRecipeAsync(IRemoteOnline remoteOnline, IDictionary<string, string> optionalStartParameters);

		void PauseSelectedRecipe(IRemoteOnline remoteOnline);

		void ResumeSelectedRecipe(IRemoteOnline remoteOnline);

		System.Threading.Tasks.Task<bool> StopSelectedRecipe(IRemoteOnline remoteOnline, string message);

		System.Threading.Tasks.Task<string> ExportSelectedRecipe();

		string GetRecipeExecutionResult { get; }

		/// <summary>
		/// The token defaults to default(CancellationToken), which is CancellationToken.None and
		/// can never be cancelled, so callers that omit it cannot stop the preparation through the
		/// token.
		/// </summary>
		void PrepareToReceiveWafer(bool liftWafer, bool applyVacuumToPinsBeforeReceivingWafer, CancellationToken cancellationToken = default(CancellationToken));

		void UnloadSubstrate(bool recovery, bool explicitCommandToRecoverFromWaferLoader = false);

		void WaferHasBeenRemoved();

		/// <summary>
		/// Both out parameters must be assigned by any implementation before it returns, so the
		/// caller always receives values for machineBusy and waferPresent.
		/// </summary>
		void GetMachineStatus(out bool machineBusy, out bool waferPresent);

		void CheckConditionsForAcceptingAWafer();

		void CleanWaferOrWaferTable();
	}

	/// <summary>
	/// Inherits Online from IRemoteOnline; the three Sigma flags are read-only here and can be
	/// changed only through the matching Set methods, and the two events carry their own EventArgs
	/// types.
	/// </summary>
	public interface ISimpleInlineMachine : IRemoteOnline
	{
		bool SigmaIsReady { get; }
		bool SigmaHasBoardAvailable { get; }
		bool SigmaHasFailedBoardAvailable { get; }
		event EventHandler<BoardAvailableEventArgs> UplineMachineHasBoardAvailableEvent;
		event EventHandler<InlineMachineReadyEventArgs> DownlineMachineIsReadyEvent;

		void SetSigmaIsReady(bool ready);
		void SetSigmaHasBoardAvailable(bool available);
		void SetSigmaHasFailedBoardAvailable(bool available);
	}

	/// <summary>
	/// InheritedExport without a type uses ISPCDataExport itself as the MEF contract, so every
	/// implementing class is discovered as an ISPCDataExport.
	/// </summary>
	[InheritedExport]
	public interface ISPCDataExport
	{

		string ExportTypeName { get; }
		string ExportDescription { get; }
		bool EnableExport { get; }
		bool ToClipBoard { get; }

		bool AlwaysEnabled { get; }

		void Init();

		void InjectEvaluator(IEvaluator evaluator);

		ENExportModes ExportMode { get; }

		UIElement GetUserControlExportSettings();

		UIElement GetUserControlFormatSettings(IDictionary<string, object> dataSource);

		/// <summary>
		/// Both picture arguments default to null, so a data-only export can pass just the list;
		/// each dictionary maps string keys to object values.
		/// </summary>
		bool RunExport(IList<Dictionary<string, object>> datadictlist, string samplepicturefilename = null, IEnumerable<string> measpictfilenamelist = null);

		/// <summary>
		/// Returns another ISPCDataExport built from a single data dictionary.
		/// </summary>
		ISPCDataExport GetSampleExport(IDictionary<string, object> datadictionary);

	}

	/// <summary>
	/// Segments is a mutable List, and IStacklightSegment offers Clone, so a caller can copy
	/// segments instead of sharing the instances held by one state.
	/// </summary>
	public interface IStacklightState
	{
		bool BuzzerOn { get; }
		int BuzzerTime { get; }
		int BuzzerVolume { get; }
		tBalluffBuzzerType BuzzerType { get; }
		tBalluffMode Mode { get; }
		int RunningSpeed { get; }
		bool DirTopDown { get; }
		tBalluffBlinkFrequency BlinkFrequency { get; }
		List<IStacklightSegment> Segments { get; }
	}

	public interface IStacklight
	{
		void SetState(IStacklightState stacklightState);
		void Clear();
	}

	/// <summary>
	/// InheritedExport registers every implementation under IStacklightMef, which takes SetState
	/// and Clear from IStacklight and adds a status-bar element.
	/// </summary>
	[InheritedExport(typeof(IStacklightMef))]
	public interface IStacklightMef : IStacklight
	{
		UIElement UIElementStatusBar();
	}

	public interface IStacklightSegment
	{
		int SegmentId { get; }
		SegmentColors SegmentColor { get; }
		bool Blink { get; }

		IStacklightSegment Clone();
	}

	public interface ISupportsBackup
	{
		void BackupConfigToDirectory(String directory);
	}

	/// <summary>
	/// Inherits SetConfiguration from IRestore and the members of IBackup;
	/// SaveConfigurationRequested carries SaveConfigurationRequestEventArgs.
	/// </summary>
	public interface ISavesConfigurationExternally : IBackup, IRestore
	{
		string Name { get; }

		event EventHandler<SaveConfigurationRequestEventArgs> SaveConfigurationRequested;
	}

	public interface IRestore
	{
		void SetConfiguration(byte[] configuration);
	}

	/// <summary>
	/// Byte arrays are written and read back under a string key.
	/// </summary>
	public interface IStoreFiles
	{
		void WriteAllBytes(String key, byte[] bytes);
		byte[] ReadAllBytes(String key);
	}

	public interface ISelfStorable
	{
		void Store();
	}

	/// <summary>
	/// One setter per state class, each taking its own sub-state enum type.
	/// </summary>
	public interface ISystemStateManager
	{
		void SetSystemStateUnscheduledDownTime(SystemStateSubStateUnscheduledDownTime substate);
		void SetSystemStateScheduledDownTime(SystemStateSubStateScheduledDownTime substate);
		void SetSystemStateEngineeringTime(SystemStateSubStateEngineeringTime substate);
		void SetSystemStateStandByTime(SystemStateSubStateStandbyTime substate);
		void SetSystemStateProductiveTime(SystemStateSubStateProductiveTime substate);

	}
	/// <summary>
	/// The five overloads differ only by parameter type, so the compiler picks one from the static
	/// type of the argument; for example, passing a SystemStateSubStateStandbyTime value calls the
	/// StandbyTime overload.
	/// </summary>
	public interface ISemiE10ToStacklightStateMapper
	{
		object ViewModel { get; }
		IStacklightState StacklightStateFromSubState(SystemStateSubStateUnscheduledDownTime subState);
		IStacklightState StacklightStateFromSubState(SystemStateSubStateScheduledDownTime subState);
		IStacklightState StacklightStateFromSubState(SystemStateSubStateEngineeringTime subState);
		IStacklightState StacklightStateFromSubState(SystemStateSubStateStandbyTime subState);
		IStacklightState StacklightStateFromSubState(SystemStateSubStateProductiveTime subState); 
	}


	/// <summary>
	/// InheritedExport registers implementations under ITouchdownProvider; the clamping provider is
	/// passed with in, as a read-only reference.
	/// </summary>
	[InheritedExport(typeof(ITouchdownProvider))]
	public interface ITouchdownProvider
	{
		bool ToolClamped { get; }
		void SetClampingProvider(in IClampingProvider clampingProvider);
		void ClampTool(bool clamp);
		void SetTouchdownForceLimit(double landingForce);
		void EnableTouchdownDetection(bool enable);
		void EnableToolProtection(bool enable);
		double GetClampDistanceCorrection();
		double GetCurrentClampDistance();
		void NullTouchdownSensor();
		/// <summary>
		/// Four doubles named f0 to f3 are passed positionally, so argument order matters.
		/// </summary>
		void SetTouchdownCalibrationData(double f0, double f1, double f2, double f3);
	}

	/// <summary>
	/// Combines Z motion with IMove's blocking methods, the joystick action wrappers,
	/// ResetRelativePositions and IAbortable.
	/// </summary>
	public interface IMoveZ : IMove, IPerformActionAroundJoystick, IResetRelativePositions, IAbortable
	{
		/// <summary>
		/// With one argument the speed is left to the implementation, and with two the caller
		/// supplies it; SendMoveCommand takes the same two doubles under a different name.
		/// </summary>
		void MoveZ(double zPos);
		void MoveZ(double zPos, double speed);
		void SendMoveCommand(double zPos, double speed);
		/// <summary>
		/// The timeout is a TimeSpan, unlike the double periods used elsewhere in these contracts.
		/// </summary>
		void WaitReadyPositioning(TimeSpan timeout);
		/// <summary>
		/// updateAndWait defaults to false, a compile-time default baked into each caller.
		/// </summary>
		double GetZPosition(bool updateAndWait = false);
		void StopAllMotion();
	}

	public interface IMoveXY : IMove, IPerformActionAroundJoystick, IResetRelativePositions, IAbortable
	{
		void MoveXY(double xPos, double yPos);
	}

	/// <summary>
	/// Adds touchdown detection on top of IMoveZ; the surface move takes landing force, landing
	/// speed, a maximum distance and a token that has no default.
	/// </summary>
	public interface IMoveZWithTDDetection : IMoveZ
	{
		bool HasTouchdownOccurred();
		void MoveToStartPositionTouchdownTest();
		void MoveToSurfaceWithTDDetection(
			double landingForce,
			double landingSpeed,
			double maxDistance,
			CancellationToken cancellationToken);

	}

	/// <summary>
	/// Has the same two signatures as IWrapAroundJoystick, so a class implementing both satisfies
	/// them with a single public PerformAction and PerformActionAsync pair.
	/// </summary>
	public interface IPerformActionAroundJoystick
	{
		void PerformAction(Action action, CancellationToken cancellationToken); 
		/// <summary>
		/// Takes a Func returning a Task rather than a Task itself, so the work starts only when
		/// the implementation invokes the delegate.
		/// </summary>
		System.Threading.Tasks.Task PerformActionAsync(Func<System.Threading.Tasks.Task> action, 
		                                               CancellationToken cancellationToken);
	}

	public interface IResetRelativePositions
	{
		void ResetRelativePositions();
	}

	/// <summary>
	/// Three Visibility values let the UI show or hide the general area, the FD area and the FT
	/// area independently.
	/// </summary>
	public interface IMeasurementAreaOfInterest
	{
		double ValueStart { get; }
		double ValueWidth { get; }
		Visibility ShowArea { get; }
		Visibility ShowFDArea { get; }
		Visibility ShowFTArea { get; }

	}

	/// <summary>
	/// The touchdown, fallback and clean-surface values are nullable, so a consumer must check
	/// HasValue before use, while TestDistance, TestSpeed and ForceCorrelation always carry a
	/// value.
	/// </summary>
	public interface IMethodExport
	{
		double TestDistance { get; }
		double TestSpeed { get; }
		double? TouchdownForce { get; }
		double? TouchdownDistance { get; }
		double? TouchdownSpeed { get; }
		double? FallbackForce { get; }
		double? CleanSurfaceSpeed { get; }
		double? CleanSurfaceDistance { get; }
		bool Destructive { get; }
		double ForceCorrelation { get; }
	}

	/// <summary>
	/// The pull, shear and pinch extras are separate interfaces, so a consumer checks for each by
	/// type next to IMethodExport.
	/// </summary>
	public interface IMethodExportPull
	{
		double PullHeightOffset { get; }
	}

	public interface IMethodExportShear
	{
		double ShearHeightDistance { get; }
	}

	public interface IMethodExportPinch
	{
		double? PinchForce { get; }
	}

	public interface IMachineParametersResourceDir
	{
		string ResourceDir { get; }
	}

	public interface IMachineParametersSensors
	{
		string SensorDir { get; }
	}

	/// <summary>
	/// AD counts are ushort, covering 0 to 65535, so DegreesCelsiusToADCounts cannot return a value
	/// outside that range.
	/// </summary>
	public interface ITemperatureConverter
	{
		double ADCountsToDegreesCelsius(ushort regValue);
		ushort DegreesCelsiusToADCounts(double value);
	}

	public interface IWithErrorHandling
	{
		void ReportMotorError(bool error);
		void ReportMotorTimeout(bool timeout);
		void ReportMotorNotInStartPosition();
	}

	/// <summary>
	/// EvaluateTemperature maps one reading to a TemperatureState; SetMonitoree names what is
	/// watched and whether it supports temperature measuring.
	/// </summary>
	public interface IMonitorTemperature
	{
		event EventHandler<TemperatureStateChangedEventArgs> TemperatureStateChanged;
		double Interval { get; }
		UIElement UserControl { get; }
		TemperatureState EvaluateTemperature(double temperature);
		String GetTemperatureCourse();
		void SetMonitoree(String monitoree, bool monitoreeSupportsTemperatureMeasuring);
	}

	/// <summary>
	/// The overload is chosen by argument type: SanityCheckTemperature(512) resolves to the int
	/// AD-count form, SanityCheckTemperature(25.0) to the degrees form, and a ushort reading
	/// converts implicitly to int and also lands on the AD-count form.
	/// </summary>
	public interface ISanityCheckTemperature
	{
		void SanityCheckTemperature(int temperatureInAdCounts);
		void SanityCheckTemperature(double temperatureInDegreesCelsius);
	}

	/// <summary>
	/// InheritedExport registers implementations under IRotatingTable.
	/// </summary>
	[InheritedExport(typeof(IRotatingTable))]
	public interface IRotatingTable
	{
		void MoveTo(double positionInDegrees);
		UIElement GetStatusbarElement();
	}

	public interface IWaferTableInitializer
	{
		int MaintenanceCycles { get; set; }
		void InitializeWaferTableAfterParametersHaveBeenSet();
	}

	/// <summary>
	/// Shares settable TiltAngleRadians and RotationAngleDegrees, and read-only WaferTableHeight
	/// and AdjustedHeight, with IWaferTableParameters, using the same types.
	/// </summary>
	public interface IWaferTableRecipe
	{
		double TiltAngleRadians { get; set; }
		double RotationAngleDegrees { get; set; }
		double WaferTableHeight { get; }
		double AdjustedHeight { get; }
		string Chuck { get; set; }
	}

	public interface IWaferTableParameters
	{
		string Name { get; set; }
		double WaferTableHeight { get; }
		double WaferTableThickness { get; }
		double AdjustedHeight { get; }
		double DefaultWaferTableHeightWhenStarting { get; set; }
		double ClampingDistance { get; }
		double VacuumPressureDuringLeadframeOperation { get; }
		double TimeDelayAfterUsingVacuumBeforePerformingMotions { get; }
		double WaferReceiveWaitTime { get; set; }
		bool UsesAutomaticEdgeDetection { get; }
		bool LowDisplacementTestMode { get; }	//CR 78825
		/// <summary>
		/// X0 to Y1 each have a matching ResetHeight property, giving eight read-only values.
		/// </summary>
		double X0 { get; }
		double X1 { get; }
		double Y0 { get; }
		double Y1 { get; }
		double X0ResetHeight { get; }
		double X1ResetHeight { get; }
		double Y0ResetHeight { get; }
		double Y1ResetHeight { get; }
		double RotationAngleDegrees { get; set; }
		double TiltAngleRadians { get; set; }
		double SensorOffset { get; }
		bool MachineHasVisionSystem { get; }
		double DefaultAreaSizeXForWaferAlignment { get; }
		double DefaultAreaSizeYForWaferAlignment { get; }
		double CleaningSpeedArmsInMetersPerSecond { get; set; }
		double DefaultCleaningCyclesPerWafer { get; set; }
		double DefaultCleaningCyclesPerWaferTableWaferTablesWithTiltAndRotation { get; }
		double DefaultCleaningCyclesPerWaferTableWaferTablesWithoutTiltAndRotation { get; }
		double UnloadDistanceZEpoxyWafers { get; }
		double UnloadDistanceZNonEpoxyWafers { get; }
		double UnloadSpeedZInMeterPerSec { get; }
		double WaferRemovalThresholdWaferReceive { get; }
		double WaferReceiveSpeedThreshold { get; }
		double WaferReceiveDelay { get; set; }// time delay in msec introduced between prepare and execute of used motions
		double DefaultAreaSizeForWaferAlignment { get; }
		double MaxTimeoutWaferLevel { get; }
		double UnloadSpeedZInMeterPerSecDefault { get; }		//CR 83423
		double MaxMoveTime { get; }		//CR 83423
	}

	public interface ISupportsViewModelToModel
	{
		object ViewModelToModel();
	}

	/// <summary>
	/// InheritedExport registers implementations under ISafetyControl; the safety handler is
	/// supplied through SetSafetyIssuesEventHandler.
	/// </summary>
	[InheritedExport(typeof(ISafetyControl))]
	public interface ISafetyControl
	{
		void SetSafetyIssuesEventHandler(ISafetyIssuesEventHandler safetyIssuesEventHandler);
		void OpenDoorRequestGranted();
	}

	public interface IMoveApiWaferMap
	{
		void MoveToPositionSafeZHeight(Point point);
	}

	public interface IStagePositionWithCamera
	{
		ICameraServiceUi Camera { get; }
		StagePosition StagePosition { get; }
	}

	public interface ISupportsGetOverView
	{
		UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator);
	}

	/// <summary>
	/// Each method takes the RotationalAxis enum; GotoAbsPositionRotational passes position and
	/// speed in one call, unlike IMotionPart's prepare-then-execute pair.
	/// </summary>
	public interface IRotatingAxisControl
	{
		double GetPositionRotational(RotationalAxis rotationalAxis, bool updateNowAndWait);
		double GetMaxRotationalAxisSpeed(RotationalAxis rotationalAxis);
		void GotoAbsPositionRotational(RotationalAxis rotationalAxis, double positionInDegrees, double speedInDegreesPerSec);
	}

	public interface ISupportsReportConfiguration
	{
		void ReportConfiguration(XmlWriter writer);
	}

	public interface ISupportsSanityCheck
	{
		void SanityCheck();
	}

	public interface IDataExportProvider
	{
		void SwitchPageTransferNowOnly();
		void SwitchPageAdvancedSetting();
	}

	public interface ISupportsConfigFromFunction
	{
		void ReconstructConfigFromFunction(String consumer, String function);
	}

	public interface ISupportsGettingDefaultConfig
	{
		byte[] GetDefaultConfig();
	}

	/// <summary>
	/// Each Limit method takes a requested velocity and returns the one to use, so callers must
	/// take the return value.
	/// </summary>
	[InheritedExport(typeof(ISlowSpeedModeProvider))]
	public interface ISlowSpeedModeProvider
	{
		bool SlowSpeedModeEnabled { get; set; }
		double RotationTimeExtraMargin { get; }
		double LimitRotationalVelocityIfSlowSpeedMode(double rotationalVelocity);
		double LimitLinearVelocityIfSlowSpeedMode(double velocity);
	}

	public interface IOutputConsumer
	{
		IList<String> GetNamesOfOutputs();
	}

	/// <summary>
	/// Index is unsigned while Counter is signed.
	/// </summary>
	public interface IMeasurementGraphData
	{
		int Counter { get; }
		uint Index { get; }
		Double XTimeValue { get; }
		Double YValue { get; }
		Double XDistValue { get; }
	}
	public interface IMeasurementCollectionGraphData
	{
		int SampleNr { get; }
		int MeasurementNr { get; }
		String MeasurementFileName { get; }
		String FDGraphTitleBar { get; }
		String FTGraphTitleBar { get; }
		AsyncObservableCollection<IMeasurementGraphData> GraphData { get; }
	}

	/// <summary>
	/// Exposes the graph data, axis headers and formats, and six ICommand members for chart
	/// actions.
	/// </summary>
	public interface IMeasurementGraphViewModel
	{
		ExtendedObservableCollection<IMeasurementCollectionGraphData> GraphDataCollection { get; }
		string PrimaryAxisDistHeader { get; }
		string PrimaryAxisTimeHeader { get; }
		string SecondAxisHeader { get; }
		string PrimaryAxisDistFormat { get; }
		string SecondAxisFormat { get; }
		string FTGraphTitleBar { get; }
		string FDGraphTitleBar { get; }
		ICommand ZoomResetChartCommand { get; }
		ICommand ViewFTChartInWindowCommand { get; }
		ICommand ViewFDChartInWindowCommand { get; }
		ICommand PrintChartOnReportCommand { get; }
		ICommand EditChartOnReportCommand { get; }
		ICommand SaveChartAsImageCommand { get; }
	}

	public interface ISPCExporter
	{
		void Export(string measurementSummary);
	}

	public interface ISPCFormatter
	{
		/// <summary>
		/// The five values are positional and the result is a single string.
		/// </summary>
		string Format(int measurementNr, int gradingResult, double force, double nominalValueSensor, bool isPullMethod);
	}

	public interface ITrendLineGraphViewModel : IBaseStatisticsViewModel
	{
		string CategoryProperty { get; }
		string ValueProperty { get; }
		string CategoryLabel { get; }
		string ValueLabel { get; }
		string ValueFormat { get; }
		double ValueMinimum { get; }
		double ValueMaximum { get; }
		Visibility ShowControlLimits { get; }
		double ValueLCL { get; }
		double ValueUCLToLCL { get; }
		double ValueAGL { get; }
		double ValueAGLWidth { get; }
	}

	public interface IParetogramViewModel: IBaseStatisticsViewModel
	{
		string PassProperty { get; }
		string FailProperty { get; }
		string DisabledProperty { get; }
		string CategoryProperty { get; }
	}

	/// <summary>
	/// Brings in ReportConfiguration and SanityCheck; allowEditing defaults to true in
	/// GetUIElementToolInfo.
	/// </summary>
	public interface ITool: ISupportsReportConfiguration, ISupportsSanityCheck
	{
		UIElement GetUIElementToolInfo(IUserRightsEvaluator userRightsEvaluator, int displayLevel, bool allowEditing = true);
		UIElement UserControlToolEditProperties { get; }
		string Name { get; }
		double Width { get; }
		double Depth { get; }
		double MaxValue { get; }
		double CollisionDetectForce { get; set; }
	}

	public interface IMuCommandParser
	{
		String MuType { get; }
		/// <summary>
		/// Takes the minor command byte, the data buffer and an int i, and returns an int.
		/// </summary>
		int ParseMUEvent(byte minorCommand, byte[] data, int i);
		event EventHandler AppearanceHasChanged;
		/// <summary>
		/// The UI factory methods receive the sensor controller, resource dir, Z mover and axes
		/// provider as parameters rather than through properties.
		/// </summary>
		UIElement GetUserControlManualControl(IUserRightsEvaluator userRightsEvaluator, ISensorController sensorController, IMachineParametersResourceDir machineParametersResourceDir, IMoveZWithTDDetection moveZWithTDDetection);
		UIElement GetUIElementStatus(IUserRightsEvaluator UserRightsEvaluator, IVirtualAxesProvider virtualAxisProvider);
	}

	/// <summary>
	/// Publishes events to the caller, informing the caller about changes in the 
	/// module/device status to EEquipment Processing TimeTerminologies
	/// See also E40  for these terminologies they appear between quotes.
	/// </summary>
	public interface IPublishesModuleStatusChangedEvents
	{
		/// <summary>
		/// Event published to inform interested parties of status changes.
		/// </summary>
		event EventHandler<ModuleStatusChangedEventArgs> EquipmentStatusChanged;

		/// <summary>
		/// Get and set the "EEquipment Processing TimeStates"
		/// </summary>
		EPTState CurrentEPTState { get; set; }

		/// <summary>
		/// Get and set the TimeOfStartCurrentEPTState in DateTimeFormat. This is used to calculate the Duration
		/// See also E40  for these terminologies they appear between quotes.
		/// </summary>
		DateTime? TimeOfStartCurrentEPTState { get; set; }

		/// <summary>
		/// Get the module status name.
		/// See also E40  for these terminologies they appear between quotes.
		/// </summary>
		String Name { get; }

		/// <summary>
		/// Get and set Current Task
		/// </summary>
		String CurrentTaskName { get; set; }

		/// <summary>
		/// Get and set CurrentTaskType
		/// </summary>
		TaskType CurrentTaskType { get; set; }

		/// <summary>
		/// Default idle state for the module. "system idle"
		/// </summary>
		void SetStateIdle();
	}

	public interface IMockLightCurtain : ILightCurtain
	{
		void ToggleSignalBreak();
	}

	public partial interface IVirtualAxesProvider
	{
		/// <summary>
		/// Each axis has an Append method taking a string and a Report method returning one.
		/// </summary>
		void AppendXVirtualAxisDefinition(string s);
		void AppendYVirtualAxisDefinition(string s);
		void AppendZVirtualAxisDefinition(string s);
		void AppendRotationalVirtualAxisDefinition(string s);
		void AppendTiltVirtualAxisDefinition(string s);
		string ReportXVirtualAxisDefinition();
		string ReportYVirtualAxisDefinition();
		string ReportZVirtualAxisDefinition();
		string ReportRotationalVirtualAxisDefinition();
		string ReportTiltVirtualAxisDefinition();
	}

	public interface ILockdown
	{
		DateTime DueDate { get; }
		bool LockdownEffective { get; }
		bool HasExpired { get; }
		bool IndicateDueDateInTitle { get; }
		bool NagAddError { get; }
		bool IndicateDueDateWithPopupEachTimePCStarts { get; }
		bool NagWithPopupEachMeasurement { get; }
		bool NagWithMarksOnReports { get; }
		bool InhibitTesting { get; }
		string LockdownMessage { get; }
		/// <summary>
		/// onlyIfExpired defaults to false, so omitting it shows the box regardless of expiry as
		/// far as this signature states.
		/// </summary>
		void ShowMessageBox(Window owner, bool onlyIfExpired = false);
	}

	public interface ICheckEMO
	{
		void CheckEMO();
	}

	public interface ISubstrateMapData
	{
		String ObjectId { get; set; }
		byte OriginLocation { get; set; }
		int SubstrateMapSizeX { get; set; }
		int SubstrateMapSizeY { get; set; }
		/// <summary>
		/// BincodeMatrix is a two-dimensional array, and Clone returns ISubstrateMapData so a copy
		/// can be taken.
		/// </summary>
		IBincodeData[,] BincodeMatrix { get; set; }
		ISubstrateMapData Clone();
	}

	public interface IStatistics
	{
		double Min { get; }
		double Avg { get; }
		double Max { get; }
		double Range { get; }
		// N.B. This can be null
		Nullable<double> StandardDev { get; }
		int N { get; }	//Number of data points
	}

	public interface ILookupNameService
	{
		string LookupNameBySampleIdAndTesterId(string sampleId, string testerId);
	}

	/// <summary>
	/// Registered under ILookupRecipeNameService, and inherits LookupNameBySampleIdAndTesterId from
	/// ILookupNameService.
	/// </summary>
	[InheritedExport(typeof(ILookupRecipeNameService))]
	public interface ILookupRecipeNameService : ILookupNameService
	{
		string FormNameForLotIdWaferId { get; }
	}

	[InheritedExport(typeof(ILookupMethodNameService))]
	public interface ILookupMethodNameService
	{
		List<string> GetMethodNamesFromCarrierId(string testerId, string searchString);
		string ConvertErrorMessage(string msg);
	}

	/// <summary>
	/// Receives the service, which returns an int-to-string dictionary for a given group number.
	/// </summary>
	public interface INeedsToLookupResultCodes
	{
		void SetLookupResultCodeService(ILookupResultCodesService lookupResultCodesService);
	}

	public interface ILookupResultCodesService
	{
		IDictionary<int, string> GetDictionaryResultCodes(int resultCodeGroupNr);
	}

	/// <summary>
	/// Move is the base interface for the movements available in Sigma. MoveXY moves the XY stage. MoveZ moves the Z axis. MoveT moves the tilt axis. 
	/// </summary>
	public interface IMove
	{
		/// <summary>
		/// Blocks movement in a direction.
		/// This can be used if for instance there is a mechanical stop
		/// </summary>
		/// <param name="motDir">Direction that's blocked</param>
		void BlockMoving(ExternalMotionPlatformMotionDirection motDir);

		/// <summary>
		/// Used bye XYAxesController to reflect hardware stops for X and Y axis.
		/// </summary>
		void BlockAxisInLastDirection();
	}

	/// <summary>
	/// Defines what each rotation axes is encoded to in hardware.
	/// </summary>
	public enum RotationalAxis
	{
		/// <summary>
		/// Theta has the underlying value 0 and Phi 1 by C# default numbering, so reordering the
		/// members changes their numeric values.
		/// </summary>
		Theta,
		Phi
	}

	/// <summary>
	/// InheritedExport registers implementations under IRetractableVacuumCleaner.
	/// </summary>
	[InheritedExport(typeof(IRetractableVacuumCleaner))]
	public interface IRetractableVacuumCleaner
	{
		void Blow();
		void Suck();
		void RetractArm();
		void MoveArmBack();
	}

	public interface IWrapAroundJoystick
	{
		void PerformAction(Action action, CancellationToken cancellationToken);
		System.Threading.Tasks.Task PerformActionAsync(Func<System.Threading.Tasks.Task> action, CancellationToken cancellationToken);
	}

	public interface IWrapAroundMachineBusy
	{
		// for Engineering Bond Test Window
		void PerformActionMachinePublicApi(Action toPerform, CancellationToken cancellationToken = default(CancellationToken));
		System.Threading.Tasks.Task PerformActionMachinePublicApiAsync(Func<System.Threading.Tasks.Task> taskToPerform, CancellationToken cancellationToken = default(CancellationToken));
	}

	/// <summary>
	/// Generic forms of the public API wrapper that hand back the T produced by the delegate; the
	/// token defaults to CancellationToken.None.
	/// </summary>
	public interface IWrapAroundMachineBusy2
	{
		T PerformActionMachinePublicApi<T>(Func<T> toPerform, CancellationToken cancellationToken = default(CancellationToken));
		System.Threading.Tasks.Task<T> PerformActionMachinePublicApiAsync<T>(Func<System.Threading.Tasks.Task<T>> taskToPerform, CancellationToken cancellationToken = default(CancellationToken));
	}

	public interface IVisionAreaOfInterestHandler
	{
		IVisionSystem VisionSystem { get; }

		void SelectNothing();
		void SelectLeadframeConfiguration(LeadframeConfiguration leadframeConfiguration);
		void SelectFailureTolerance();
	}

	public interface IHandleErrorFromPublicApi
	{
		void ReportMotorErrorToPublicApi(bool isError);
		void ReportMotorTimeoutToPublicApi(bool isTimeout);
	}

	/// <summary>
	/// IRemoteService contains the public API to be called by remote operators
	/// </summary>
	public interface IRemoteService
	{
		/// <summary>
		/// All five events use plain EventArgs, so subscribers read the matching property for the
		/// new state.
		/// </summary>
		event System.EventHandler<System.EventArgs> LoadportManualAccessModeChanged;
		event System.EventHandler<System.EventArgs> OnlineStateChanged;
		event System.EventHandler<System.EventArgs> OnlineRemoteStateChanged;
		event System.EventHandler<System.EventArgs> OnlineRemoteIsLockedStateChanged;
		event System.EventHandler<System.EventArgs> SecsGemConnectionEnabledChanged;

		bool IsLoadportUsed { get;}
		bool IsSecsGemConnectionEnabled { get;}
		bool IsOnline { get; }
		bool LoadportManualAccessMode { get; }
		bool OnlineRemote { get;}
		bool OnlineRemoteIsLocked { get; }
		IRemoteHost RemoteHost { get; }
		void InitializeRemoteServiceUI(IRemoteHost remoteHost);
		/// <summary>
		/// Each state change is asynchronous and returns Task&lt;bool&gt;.
		/// </summary>
		System.Threading.Tasks.Task<bool> GoOnlineLocalAsync();
		System.Threading.Tasks.Task<bool> GoOnlineRemoteAsync(bool onlineRemote);
		System.Threading.Tasks.Task<bool> LockOnlineRemoteAsync(bool isLocked);
		System.Threading.Tasks.Task<bool> ChangeLoaderAccessModeAsync(bool isManualMode);
		System.Threading.Tasks.Task<bool> ChangeSecsGemConnectionEnableModeAsync(bool isConnectionEnabled);
	}
}
