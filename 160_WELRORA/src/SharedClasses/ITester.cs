/*
 * Combines the move, camera, force, IO, event-handler and service interfaces into one tester type,
 * and adds the members the rest of the program needs from the tester as a whole. Several members
 * (CurrentStagePosition and the force values here, and MoveZ and others elsewhere) are declared
 * again with new, so a call through ITester binds to one member while a call through a base
 * interface binds to that interface's member. The remaining members are grouped by region: state
 * flags and configuration, the measurement unit with its sensor events, moves and stage positions,
 * the XY table map transmission, camera pictures, and tools and peripherals. The settable flags
 * such as RunningAutomation and AbortInProgress are state that all holders of the tester read and
 * write through this interface.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.AutoFocus.Models;
using WELRORA.Methods;
using WELRORA.TesterInterface;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// The bond tester as the rest of the program sees it (implemented by CoreCondorSigma): moves
    /// and positions, force measurement, cameras and fiducials, joysticks, lights, IO, the
    /// measurement unit and its sensor assemblies, and the peripherals injected at start-up.
    /// </summary>
    public partial interface ITester :
        IMoveApi, ILinearMoveApi, ISimpleMoveApi, ISimplePositionApi, IRotationalMoveApi,
        ITesterSupportForFindingFiducial, ICameraControl, ICameraControlBasic,
        IMoveXY, IMove, IMoveZ, IMoveZWithTDDetection, IMoveApiWaferMap, IResetRelativePositions,
        IPerformActionAroundJoystick, IWrapAroundJoystick, IWrapAroundMachineBusy, IAbortable,
        ITesterSupportForEditingMethods, IFindFiducialApi, IForceMeasurements, IForceReaderExtended, IForceReader, IRawForceCountReader,
        IGeneralControlApi, IRemotelyControllableBondTester, ISensorController, IWaferTableHost,
        ITouchdownExecution, IAtomicStepsApi, ITesterSupportForWaferLoader, ITesterEvents, IServicesForAutomation,
        ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView, ISystemStateManager,
        IAnalogOutputProvider, IProgressIndicator, ISafetyOverrideWithSlowSpeedMode,
        IHasRightEdgeLeadframePositions, IBarcodeHost, IApplyLoadProvider, ILightController, IMasterLightProvider, IVirtualAxesProvider,
        IExternalMotionPlatformEventHandler, ITouchdownDetectedEventHandler, IJoystickEventHandler, IPositionEventHandler, IPositionEventHandler2,
        ISafetyIssuesEventHandler, IExceptionEventHandler, IGetStagePosition, IDigitalIOProvider, IIOProvider,
        INotifyPropertyChanged
    {
        #region Members of several base interfaces (one member for all of them)
        /// <summary>
        /// With new, CurrentStagePosition, CurrentForce and CurrentForceCount are the members a
        /// caller holding ITester sees. A caller holding one of the base interfaces still uses that
        /// interface's member.
        /// </summary>
        new StagePosition CurrentStagePosition { get; }
        new double CurrentForce { get; }
        new double CurrentForceCount { get; }
        #endregion

        #region State
        string SerialNumber { get; }
        bool IsConnected { get; }
        bool HeadMounted { get; }
        bool HeadMovesWithXAxis { get; }
        /// <summary>
        /// RunningAutomation, AbortInProgress and FallbackDetected are settable from outside the
        /// tester, so any holder of the interface can change them.
        /// </summary>
        bool RunningAutomation { get; set; }
        bool AbortInProgress { get; set; }
        bool FallbackDetected { get; set; }
        uint SampleIndexFallback { get; }
        double SampleFrequency { get; }
        double AbsPositionRmuRotationZ { get; }
        double SpeedToShearHeight { get; set; }
        bool OptimizeMuWhenMovingToCameraPosition { get; set; }
        /// <summary>
        /// ReferencePoint is also settable from outside, unlike most of the positions listed here,
        /// which are get-only.
        /// </summary>
        Position ReferencePoint { get; set; }
        List<IAxisLinear> AxesLinear { get; }
        List<NamedSpecialPosition> NamedSpecialPositions { get; }
        ObservableCollection<IOConnectionRule> IOConnectionRules { get; }
        StagePosition StagePositionForPicturesAfterMeasurement { get; }
        StagePosition StagePositionForPicturesOfDie { get; }
        IDetermineConcentricityCorrectionParameters SelectedAlgorithmToDetermineConcentricityCorrectionParameters { get; }
        ILockdown Lockdown { get; }
        #endregion

        #region Measurement unit and sensors
        IMeasurementUnit MeasurementUnit { get; }
        /// <summary>
        /// Subscribers are notified of a change of the active sensor assembly or the measurement
        /// unit, of a finished measurement and of a change of the stage position.
        /// </summary>
        event EventHandler<ActiveSensorAssemblyChangedEventArgs> ActiveSensorAssemblyChanged;
        event EventHandler<MuChangedEventArgs> MuChanged;
        event EventHandler<EventArgs> MeasurementFinished;
        event EventHandler<StagePositionChangedEventArgs> StagePositionChanged;
        void SelectSensorByPosition(int sensorPosition, bool moveToChangePosition);
        /// <summary>
        /// The same as the two-argument overload, with an added rotation height.
        /// </summary>
        void SelectSensorByPosition(int sensorPosition, bool moveToChangePosition, double rotationHeight);
        int GetSensorPositionFromMethod(Window owner, IMethod method, double? forceRange, bool showDialog, bool showSelection);
        /// <summary>
        /// The result is nullable, so the selection window can return without choosing a position.
        /// </summary>
        int? GetSelectSensorFromPositionListWindow(Window owner, IEnumerable<int> posList);
        UIElement GetUIElementNoMeasurementUnitMounted(double controlwidth, double controlheight);
        void UpdateRmuRotationHeightToCurrent();
        void EnableNullTracking(bool enable);
        void SetTriggerForce(double triggerForce);
        /// <summary>
        /// Returns whether a test may start and gives the reason through message.
        /// </summary>
        bool VerifySafeToStartTest(out string message);
        void EnableStopTestingOnExternalTrigger();
        void StoreConfiguration();
        #endregion

        #region Positions and moves
        void ToStagePosition(StagePosition stagePosition);
        /// <summary>
        /// Each longer overload adds a start position, then a fly height, and finally the
        /// tool-to-camera offset and the optimize flag. The longest overload takes that flag as an
        /// argument rather than reading OptimizeMuWhenMovingToCameraPosition.
        /// </summary>
        void ToStagePosition(Position startPosition, StagePosition stagePosition);
        void ToStagePosition(Position startPosition, StagePosition stagePosition, double flyHeight);
        void ToStagePosition(Position startPosition, StagePosition stagePosition, double flyHeight, BasePELVILIAVector programmedToolToCameraOffset, bool optimizeMuWhenMovingToCameraPosition);
        bool StagePositionHasRotatedToolToCameraOffset(StagePosition stagePosition);
        StagePosition GetDefaultCameraStagePosition();
        BaseXYZPVector GetSensorSpecificOffsetFromToolToCamera(StagePosition stagePosition);
        /// <summary>
        /// positionIsAtToolPosition states whether the given position is at the tool or at the
        /// camera. The next overload names the sensor by its serial number instead of using the
        /// current one.
        /// </summary>
        BaseXYZPVector GetSensorSpecificOffsetFromToolToCameraAccurate(StagePosition stagePosition, Position position, bool positionIsAtToolPosition);
        BaseXYZPVector GetSensorSpecificOffsetFromToolToCameraAccurate(string serialNumber, StagePosition stagePosition, Position position, bool positionIsAtToolPosition);
        /// <summary>
        /// The work area is returned as a pair of XY vectors.
        /// </summary>
        Tuple<BaseXYVector, BaseXYVector> GetWorkAreaForVisualization();
        void MoveToTestHeightWithClampDistanceCorrection(double shearHeight, double speed);
        /// <summary>
        /// Returns null when no lower limit is set. The parameterless SetLowerlimit is declared
        /// here, and the overload that takes a position is declared in another part of the
        /// interface.
        /// </summary>
        double? GetLowerLimit();
        void SetLowerlimit();
        void ClearLowerLimit();
        bool HasExternalMotionPlatform();
        void WrapAroundMachineBusy(Action action);
        /// <summary>
        /// Each wrapper takes the work as a delegate and runs it itself. The async forms take a
        /// function that returns a Task, and return a Task that the caller can await.
        /// </summary>
        Task WrapAroundMachineBusyAsync(Func<Task> asyncAction);
        void WrapAroundMachineNotBusy(Action action);
        /// <summary>
        /// Both wait flags default to true and the busy override defaults to false, so a call with
        /// only the action waits on disabling and on enabling.
        /// </summary>
        Task WrapAroundJoyStickAsync(Func<Task> asyncAction, bool waitOnDisabling = true, bool waitOnEnabling = true, bool disRegardMachineBosy = false);
        void WaitJoystickButtonPressed(JoystickButtons theJoystickButtonWeAreWaitingFor, double timeOut, CancellationToken cancellationToken);
        #endregion

        #region XY table map (stage accuracy correction)
        bool XYTableMapEnabled { get; }
        /// <summary>
        /// XYTableMapEnabled is read-only, while EnableXYTableMap and UseMultipleXYTableMapValues
        /// are settable.
        /// </summary>
        bool EnableXYTableMap { get; set; }
        bool UseMultipleXYTableMapValues { get; set; }
        void UseTableMap(bool enable);
        void SendXYTableMapValues(string pathXYTableMapData);
        void SendCommandMotionEnableXYTableMap(bool enable);
        void SendCommandMotionEnableXYTableMapEx(bool enable, StagePosition stagePositionTo);
        /// <summary>
        /// The start call takes the grid size in columns and rows. Each set call carries one cell's
        /// column and row with its X and Y position and offset, and the stop call takes no
        /// arguments. The Ex forms add a target stage position.
        /// </summary>
        void SendCommandMotionStartTransmissionOfXYTableMapValues(int columns, int rows);
        void SendCommandMotionStartTransmissionOfXYTableMapValuesEx(int columns, int rows, StagePosition stagePositionTo);
        void SendCommandMotionSetXYTableMapValue(int column, int row, double xPos, double yPos, double xOffset, double yOffset);
        void SendCommandMotionStopTransmissionOfXYTableMapValues();
        #endregion

        #region Cameras and pictures
        ICanSaveCameraPictures CameraPicturesControl { get; set; }
        List<WELRORA.BridgeInterfaces.IFiducialRecognitionApi> FiducialRecognitionApis { get; }
        IEnumerable<CameraStagePositionPair> GetAllCamerasUsedForComputerVision();
        List<UserControl> GetCameraControlsForAutomationEditor();
        /// <summary>
        /// safezheight is optional and defaults to null.
        /// </summary>
        Task TakePictureAtToolPositionAsync(StagePosition stagePosition, IList<PositionAndFilename> positionsAndFileNames, FocusFindingModel focusFindingModel, double? safezheight = null);
        #endregion

        #region Tools, cleaning, IO and peripherals
        /// <summary>
        /// A tweezer can be found either from an object that has one or by its serial number.
        /// </summary>
        ITweezer GetTweezer(IHasTweezer hasTweezer);
        ITweezer GetTweezer(string serialNr);
        void OpenTweezer();
        /// <summary>
        /// Closing takes a force, while opening takes no argument.
        /// </summary>
        void CloseTweezer(double closeForce);
        void CleanTool(CancellationToken cancellationToken);
        /// <summary>
        /// Both clean-tool overloads take the pinch settings, one together with a vector and
        /// procedure parameters, the other together with a sensor.
        /// </summary>
        void PerformCleanToolProcess(BasePELVILIAVector vector, CleanToolProcedureParameters cleanToolProcedureParameters, PinchParameters pinchParameters);
        void PerformCleanToolProcess(ISensor sensor, PinchParameters pinchParameters);
        List<IDigitalInput> GetDigitalInputs(string providerName);
        /// <summary>
        /// The result is nullable, so besides true and false it can return null.
        /// </summary>
        bool? CheckInput(string providerName, int index, bool value);
        IEnumerable<IHasUIElementForStatusbar> GetComponentsWithStatusBarForModalWindows();
        UserControl UserControlJoySticks { get; }
        void SetLightsIntensity(double lightIntensity);
        IBuzzer Buzzer { get; }
        IStacklight Stacklight { get; }
        ILoader Loader { get; set; }
        IRotatingTable RotatingTable { get; }
        IRemoteService RemoteService { get; set; }
        #endregion

        /// <summary>
        /// The sensor assembly that is active now. ActiveSensorAssemblyChanged reports when it
        /// changes.
        /// </summary>
        ISensorAssembly CurrentlyActiveSensorAssembly { get; }

        /// <summary>
        /// Shows the step of a running method in the progress line.
        /// </summary>
        void ReportProgressMethod(string msg);

        /// <summary>
        /// Force sampling frequency of the DSP in Hz.
        /// </summary>
        void SetSampleFrequency(double frequency);

        /// <summary>
        /// Temperature of the active force sensor in degrees Celsius.
        /// </summary>
        double GetTemperatureOfForceSensor();
        /// <summary>
        /// This overload also returns the raw ADC count of the temperature and the sample index of
        /// the measurement.
        /// </summary>
        double GetTemperatureOfForceSensor(out ushort temperatureInADCounts, out uint measurementSampleIndex);

        /// <summary>
        /// Scans with the tester's internal barcode scanner; null when nothing was read.
        /// </summary>
        string ScanBarcode();
        /// <summary>
        /// Returns the manual control of the internal scanner;
        /// BarcodeServices.ShowInternalBarcodeControl wraps it in a dialog.
        /// </summary>
        UIElement GetUIElementScannerManualControl();
    }
}
