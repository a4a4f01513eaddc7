/*
 * Holds the shared state of the tester's machine controller: references to attached hardware
 * components and services, named stage positions, option flags, process-memory figures and options
 * backed by application settings. Nearly every public property follows one pattern. The setter
 * compares the new value with the stored one, returns early when they are equal, and otherwise
 * stores it and raises PropertyChanged through OnPropertyChanged, so bound views refresh only on
 * real changes. Properties backed by Properties.Settings.Default read and write the settings
 * object directly, and all of their setters but one call Save, so those values survive a restart.
 * Some status views are created once and cached, while others are rebuilt on every read. MEF
 * import attributes let a composition container fill in the fiducial recognition implementations
 * and the optional focus API.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace WELRORA.CoreCondorSigma
{
    public sealed partial class CoreCondorSigma : Motherboard, WELRORA.SharedClasses.ITester, WELRORA.SharedClasses.IServicesForAutomation, WELRORA.MoveApi.IMoveApi, WELRORA.SigmaInterfaces.ITesterSupportForFindingFiducial, WELRORA.SigmaInterfaces.ICameraControl, WELRORA.SigmaInterfaces.ICameraControlBasic, WELRORA.SigmaInterfaces.IMoveXY, WELRORA.SigmaInterfaces.IMove, WELRORA.SigmaInterfaces.IPerformActionAroundJoystick, WELRORA.SigmaInterfaces.IResetRelativePositions, WELRORA.SigmaInterfaces.IAbortable, WELRORA.SigmaInterfaces.IMoveZ, WELRORA.MoveApi.ILinearMoveApi, WELRORA.MoveApi.ISimpleMoveApi, WELRORA.MoveApi.ISimplePositionApi, WELRORA.SigmaInterfaces.IWrapAroundJoystick, WELRORA.MoveApi.IRotationalMoveApi, WELRORA.SigmaInterfaces.IMoveZWithTDDetection, WELRORA.SigmaInterfaces.IMoveApiWaferMap, WELRORA.SharedClasses.ITesterSupportForEditingMethods, WELRORA.SharedClasses.IFindFiducialApi, WELRORA.SharedClasses.IForceMeasurements, WELRORA.SigmaInterfaces.IForceReaderExtended, WELRORA.SigmaInterfaces.IForceReader, WELRORA.SigmaInterfaces.IRawForceCountReader, WELRORA.SharedClasses.IGeneralControlApi, WELRORA.SigmaInterfaces.IWrapAroundMachineBusy, WELRORA.SigmaInterfaces.IRemotelyControllableBondTester, WELRORA.SigmaInterfaces.ISensorController, WELRORA.SigmaInterfaces.IWaferTableHost, WELRORA.SharedClasses.ITouchdownExecution, WELRORA.SharedClasses.IAtomicStepsApi, WELRORA.SharedClasses.ITesterSupportForWaferLoader, WELRORA.SharedClasses.ITesterEvents, WELRORA.UtilsManaged.IAbortRequestProvider, WELRORA.SigmaInterfaces.ISupportsReportConfiguration, WELRORA.SigmaInterfaces.ISupportsSanityCheck, WELRORA.SigmaInterfaces.ISupportsGetOverView, System.ComponentModel.INotifyPropertyChanged, WELRORA.SigmaInterfaces.ISystemStateManager, WELRORA.SharedClasses.IAnalogOutputProvider, WELRORA.SigmaInterfaces.IProgressIndicator, WELRORA.CondorSigma.ISafetyOverrideWithSlowSpeedMode, WELRORA.SigmaInterfaces.IStageMover, WELRORA.SigmaInterfaces.IHasRightEdgeLeadframePositions, WELRORA.SigmaInterfaces.IBarcodeHost, WELRORA.BaseClasses.IHasMaintenanceTasks, WELRORA.SigmaInterfaces.IApplyLoadProvider, WELRORA.EasyJoysticks.IJoystickPropertyProvider, WELRORA.SigmaInterfaces.ILightController, WELRORA.SigmaInterfaces.IMasterLightProvider, IFiducialSink, System.IEquatable<CoreCondorSigma>, WELRORA.SigmaInterfaces.IVirtualAxesProvider, WELRORA.SigmaInterfaces.IExternalMotionPlatformEventHandler, WELRORA.SigmaInterfaces.ITouchdownDetectedEventHandler, WELRORA.SigmaInterfaces.IJoystickEventHandler, WELRORA.SigmaInterfaces.IPositionEventHandler, WELRORA.SigmaInterfaces.IPositionEventHandler2, WELRORA.SigmaInterfaces.ISafetyIssuesEventHandler, WELRORA.SigmaInterfaces.IExceptionEventHandler, WELRORA.SigmaInterfaces.IGetStagePosition, WELRORA.SigmaInterfaces.IDigitalIOProvider, WELRORA.SigmaInterfaces.IIOProvider
    {
        // A System.Threading.Timer runs its callback on a thread-pool thread, not the UI thread,
        // so anything that callback touches, including the property setters here, runs off the
        // dispatcher.
        private System.Threading.Timer _memoryMonitorTimer;
        private  WELRORA.SigmaInterfaces.IExternalProgressIndicator _externalProgressIndicator;
        // Internal so other types in the assembly can reach the state manager directly, even
        // though this class also implements ISystemStateManager itself.
        internal WELRORA.SigmaInterfaces.ISystemStateManager SystemStateManager;
        internal WELRORA.MoveApi.Position LastKnownToolOrMuCameraPosition;
        // AllowDefault makes MEF leave this field null instead of failing composition when no
        // IFocusApi export exists, so every use must tolerate null.
        [System.ComponentModel.Composition.Import(AllowDefault = true)]
        internal WELRORA.SigmaInterfaces.IFocusApi FocusApi;
        // Backing list for FiducialRecognitionApis; it stays null until composition or a caller
        // assigns it.
        private List<WELRORA.BridgeInterfaces.IFiducialRecognitionApi> _fiducialRecognitionApis;
        // Backing field for PreferredFiducialRecognitionApi; null means no implementation is
        // chosen, and in that case nothing is written to the settings.
        private WELRORA.BridgeInterfaces.IFiducialRecognitionApi _preferredFiducialRecognitionApi;
        private WELRORA.MoveApi.NamedSpecialPosition _specialPositionRobotLoadUnload;
        private WELRORA.MoveApi.NamedSpecialPosition _specialPositionPark;
        private WELRORA.MoveApi.NamedSpecialPosition _specialPositionRotateRmu;
        // This is a public field, unlike the neighbouring special positions, so assigning it
        // raises no PropertyChanged and bindings to it do not refresh.
        public WELRORA.MoveApi.NamedSpecialPosition SpecialPositionWaferPush;
        private WELRORA.MoveApi.NamedSpecialPosition _specialPositionWaferTableCleanStart;
        private WELRORA.MoveApi.NamedSpecialPosition _specialPositionWaferTableCleanEnd;
        internal System.ComponentModel.Composition.Hosting.CompositionContainer CompositionContainer;
        private IList<WELRORA.SigmaInterfaces.IPeripheral> _peripherals;
        private IList<WELRORA.SigmaInterfaces.ITweezer> _tweezers;
        private WELRORA.SigmaInterfaces.IRemoteOnline _remoteOnline;
        private WELRORA.SigmaInterfaces.ISimpleInlineMachine _simpleInlineMachine;
        private IList<WELRORA.SigmaInterfaces.IHasUIElementForStatusbar> _componentsWithStatusBar;
        private WELRORA.SigmaInterfaces.ILeadframeLoader _leadframeLoader;
        private WELRORA.SigmaInterfaces.ILoadport _loadport;
        private WELRORA.SigmaInterfaces.IWaferLoader _waferLoader;
        private WELRORA.SigmaInterfaces.ISafetyControl _safetyControl;
        private WELRORA.SigmaInterfaces.IExternalInputTrigger _externalInputTrigger;
        private WELRORA.SecsGemUsingFabLink.ServiceUI.ISecsGemUsingFablinkServiceUI _secsGemUsingFablinkServiceUi;
        private WELRORA.SigmaInterfaces.IBarcodeScanner _barcodeScanner;
        private bool _pausePending;
        // Public field with no notifying property, so replacing it is invisible to bound views.
        public WELRORA.SigmaInterfaces.IKnownModuleEPTStatus KnowModuleEptStatus;
        private double _positionRightEdgeLeadframeAfterLoading;
        // Backing field for LastPositionRightEdgeLeadframe; a change to it also raises
        // LastPositionRightEdgeLeadframeUpdated.
        private double _lastPositionRightEdgeLeadframe;
        private UserControl _userControlStatusInputs;
        private UserControl _userControlStatusOutputs;
        private bool _arrowKeysActive;
        private List<WELRORA.MoveApi.NamedSpecialPosition> _namedSpecialPositions;
        private bool _giveControlToRemoteHostAutomatically;
        // Option flags kept as plain private fields, with no properties or notification. Two of
        // them have the same names as the strings in constWaferMark1 and constWaferMarkII.
        private bool EnableVacuum1;
        private bool EnableVacuum2;
        private bool EnableWaferTableMarkI;
        private bool EnableWaferTableMarkII;
        private bool EnableToolCleaner;
        private bool EnableContactlessCavityCleaner;
        private bool EnableLeadframeHandlingModule;
        private bool EnableWaferTableCleaner;
        private bool EnableWaferPusher;
        private bool EnableWaferPusherMultiplePushers;
        private bool _currentForceShearFullloadTestDone;
        private bool _productionCheckVacuumPerformed;
        private bool _currentForcePullFullloadTestDone;
        private bool _waferMustBePushed;
        private bool _waferTableMustBeCleanedAfterUnloading;
        private bool _waferMustBeCleanedBeforeUnloading;
        // Backing fields for the memory figures. WorkingSetInMByte and TotalMemoryInMByte can only
        // be set from inside this class, while the other three have public setters.
        private double _workingSetInMByte;
        private double _totalMemoryInMByte;
        private double _memUsageInMByte;
        private double _privateBytesInMByte;
        private double _privateBytesPeakInMByte;
        private List<CameraToStagePositionMapping> _cameraToStagePositionMappings;
        private WELRORA.SigmaInterfaces.StagePosition _stagePositionForPicturesAfterMeasurement;
        private WELRORA.SigmaInterfaces.StagePosition _stagePositionForPicturesOfDie;
        private string _resourceDirectoryForInPackNotationEmbeddedPictures;
        private bool _disableTesting;
        private System.Windows.UIElement _temperatureCorrectionContentControl;
        private bool _isLoadportUsed;
        private bool _isOnline;
        private bool _loaderAccessManualMode;
        private bool _secsGemConnectionEnable;
        // Volatile, so every thread reads the latest written value without caching. It does not
        // make read-then-write sequences on this flag atomic.
        private volatile bool _onlineRemote;
        private bool _onlineRemoteIsLocked;
        private bool _disposed;
        private UserControl _userControlJoySticks;
        private System.Windows.UIElement _uiElementBasicControl;
        private IApplyLoadParameters applyLoadParameters;
        private bool busyParking;
        // Constant in milliseconds: 5000 is five seconds, taken as the upper limit the name
        // describes.
        private const int MaxWaitTimeFrameRateCalculationMilliseconds = 5000;
        // Each string key maps to a list, so several outputs can share one key; an empty list and
        // a missing key are different states for lookups.
        private Dictionary<string, List<WELRORA.SigmaInterfaces.IDigitalOutput>> digitalOutputDictionary;
        private Dictionary<string, List<WELRORA.SigmaInterfaces.IDigitalInput>> digitalInputDictionary;
        private bool reEnableJoysticksAfterDoorClosed;
        private bool sendResumeRequestAFterAxesPowered;
        // Internal, so other types in the assembly can add or enumerate the digital IO providers
        // that this class itself also acts as.
        internal List<WELRORA.SigmaInterfaces.IDigitalIOProvider> digitalIOProviders;
        internal IEnumerable<WELRORA.SigmaInterfaces.IAnalogOutputConsumer> analogOutputConsumers;
        private WELRORA.SigmaInterfaces.IAirValve _airValveImpl;
        private WELRORA.SigmaInterfaces.IWaferTable _waferTable;
        private WELRORA.SigmaInterfaces.IStacklight _stacklight;
        private WELRORA.SigmaInterfaces.ICleanDebris _toolCleaner;
        private WELRORA.SigmaInterfaces.IHeatedCleaner _heatedCleaner;
        private WELRORA.SigmaInterfaces.IWaferTableCleaner _waferTableCleaner;
        private WELRORA.SigmaInterfaces.IWaferPusher _waferPusher;
        private WELRORA.LightCurtain.ServiceUI.ILightCurtainServiceUi _lightCurtain;
        private WELRORA.SigmaInterfaces.IWorkholderForLeadframes _workholderForLeadframes;
        private WELRORA.SigmaInterfaces.IClampableChuck _clampableChuck;
        // Lists of digital output and input function names, kept separately from the dictionaries
        // that map those names to the actual IO objects.
        private List<string> _allDigitalOutputFunctions;
        private List<string> _allDigitalInputFunctions;
        // String constants whose text equals the names of the EnableWaferTableMarkI and
        // EnableWaferTableMarkII flags, so code can refer to those options by string.
        private const string constWaferMark1 = "WaferTableMarkI";
        private const string constWaferMarkII = "WaferTableMarkII";
        // Fixed name string for the auto-adjustable leadframe workholder service UI; comparisons
        // against it are exact and case-sensitive.
        private const string ConstAutoAdjustableLeadFrameWorkHolderName = "WorkholderForLeadframesAutoAdjustableServiceUi";
        private WELRORA.SharedClasses.IRecipeExecutionEngine _automationExecutionEngine;

        // ImportMany lets MEF supply every exported IFiducialRecognitionApi. The setter compares
        // list references, so adding to or removing from the existing list in place raises no
        // PropertyChanged.
        [System.ComponentModel.Composition.ImportMany]
        public List<WELRORA.BridgeInterfaces.IFiducialRecognitionApi> FiducialRecognitionApis
        {
            get => _fiducialRecognitionApis;

            set
            {
                // Reference comparison: assigning a different list with the same contents still
                // counts as a change and notifies.
                if (_fiducialRecognitionApis == value)
                    return;

                _fiducialRecognitionApis = value;
                OnPropertyChanged(nameof(FiducialRecognitionApis));
            }
        }

        public WELRORA.BridgeInterfaces.IFiducialRecognitionApi PreferredFiducialRecognitionApi
        {
            get => _preferredFiducialRecognitionApi;

            set
            {
                if (_preferredFiducialRecognitionApi == value)
                    return;

                _preferredFiducialRecognitionApi = value;
                // Listeners are notified before the choice is persisted. Assigning null still
                // notifies, but the return just below leaves the stored setting unchanged.
                OnPropertyChanged(nameof(PreferredFiducialRecognitionApi));

                // The setting is written only when it differs from the new API's TypeName.
                // Example: stored "A" with new TypeName "A" returns without saving; new TypeName
                // "B" writes "B" and saves.
                if (_preferredFiducialRecognitionApi == null || Properties.Settings.Default.PreferredFiducialRecognitionImplementation == _preferredFiducialRecognitionApi.TypeName)
                    return;

                Properties.Settings.Default.PreferredFiducialRecognitionImplementation = _preferredFiducialRecognitionApi.TypeName;
                Properties.Settings.Default.Save();
            }
        }

        public bool EnableDeepAccessTest
        {
            get => Properties.Settings.Default.EnableDeepAccessTest;
            set
            {
                // The early return avoids a needless settings write. Save runs before
                // OnPropertyChanged, so handlers already see the persisted value.
                if (Properties.Settings.Default.EnableDeepAccessTest == value)
                    return;

                Properties.Settings.Default.EnableDeepAccessTest = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(nameof(EnableDeepAccessTest));
            }
        }

        public WELRORA.MoveApi.NamedSpecialPosition SpecialPositionRotationTableSafe { get; set; }

        public WELRORA.MoveApi.NamedSpecialPosition SpecialPositionRobotLoadUnload
        {
            get => _specialPositionRobotLoadUnload;
            set
            {
                // Compares using the == defined for NamedSpecialPosition; re-assigning the same
                // instance does nothing.
                if (_specialPositionRobotLoadUnload == value)
                    return;

                _specialPositionRobotLoadUnload = value;
                OnPropertyChanged(nameof(SpecialPositionRobotLoadUnload));
            }
        }

        public WELRORA.SigmaInterfaces.IRemoteOnline RemoteOnline
        {
            get => _remoteOnline;
            set
            {
                if (_remoteOnline == value)
                    return;

                _remoteOnline = value;
                OnPropertyChanged(nameof(RemoteOnline));
            }
        }

        public WELRORA.SigmaInterfaces.ISimpleInlineMachine SimpleInlineMachine
        {
            get => _simpleInlineMachine;
            set
            {
                if (_simpleInlineMachine == value)
                    return;

                _simpleInlineMachine = value;
                OnPropertyChanged(nameof(SimpleInlineMachine));
            }
        }

        public IList<WELRORA.SigmaInterfaces.IHasUIElementForStatusbar> ComponentsWithStatusBar
        {
            get => _componentsWithStatusBar;

            // Private setter: only this class replaces the status-bar component list, and changes
            // made inside the list raise no notification.
            private set
            {
                if (_componentsWithStatusBar == value)
                    return;

                _componentsWithStatusBar = value;
                OnPropertyChanged(nameof(ComponentsWithStatusBar));
            }
        }

        public WELRORA.SigmaInterfaces.ILeadframeLoader LeadframeLoader
        {
            get => _leadframeLoader;
            set
            {
                if (_leadframeLoader == value)
                    return;

                _leadframeLoader = value;
                OnPropertyChanged(nameof(LeadframeLoader));
            }
        }

        public System.Windows.UIElement LeadframeLoaderStatusBar
        {
            get
            {
                // Returns null when no loader is attached, so a binding to this property shows
                // nothing.
                if (LeadframeLoader == null)
                    return null;

                // The MEF-capable check comes first, so a loader that implements both interfaces
                // returns its own status-bar control and not the mock view.
                WELRORA.SigmaInterfaces.ILeadframeLoaderMef leadframeLoaderMef = LeadframeLoader as WELRORA.SigmaInterfaces.ILeadframeLoaderMef;
                if (leadframeLoaderMef != null)
                {
                    return leadframeLoaderMef.UserControlStatusBar;
                }

                WELRORA.Mock.LeadframeLoader.Interfaces.IMockLeadframeLoader mock = LeadframeLoader as WELRORA.Mock.LeadframeLoader.Interfaces.IMockLeadframeLoader;
                if (mock != null)
                {
                    // A new view model and view are built on every read, so each access produces a
                    // separate control bound to the same mock model; callers that need one
                    // instance must keep the result.
                    WELRORA.Mock.LeadframeLoader.UI.MockLeadframeLoaderStatusBarViewModel vm = new WELRORA.Mock.LeadframeLoader.UI.MockLeadframeLoaderStatusBarViewModel(mock.Model);
                    WELRORA.Mock.LeadframeLoader.UI.MockLeadframeLoaderStatusBarView result = new WELRORA.Mock.LeadframeLoader.UI.MockLeadframeLoaderStatusBarView();
                    result.DataContext = vm;
                    return result;
                }

                // Any loader of another type gets no status bar.
                return null;
            }
        }

        public WELRORA.SigmaInterfaces.ILoadport Loadport
        {
            get => _loadport;
            set
            {
                if (_loadport == value)
                    return;

                _loadport = value;
                OnPropertyChanged(nameof(Loadport));
            }
        }

        public WELRORA.SigmaInterfaces.IWaferLoader WaferLoader
        {
            get => _waferLoader;

            // Private setter: only this class assigns the wafer loader, and it still notifies
            // bound views.
            private set
            {
                if (_waferLoader == value)
                    return;

                _waferLoader = value;
                OnPropertyChanged(nameof(WaferLoader));
            }
        }

        public WELRORA.SigmaInterfaces.ISafetyControl SafetyControl
        {
            get => _safetyControl;
            set
            {
                if (_safetyControl == value)
                    return;

                _safetyControl = value;
                OnPropertyChanged(nameof(SafetyControl));
            }
        }

        public WELRORA.SigmaInterfaces.IExternalInputTrigger ExternalInputTrigger
        {
            get => _externalInputTrigger;
            set
            {
                if (_externalInputTrigger == value)
                    return;

                _externalInputTrigger = value;
                OnPropertyChanged(nameof(ExternalInputTrigger));
            }
        }

        public event EventHandler<EventArgs> MeasurementFinished;
        public event EventHandler LastPositionRightEdgeLeadframeUpdated;

        public WELRORA.CameraManagementService.ServiceUI.ICameraManagementServiceUi CameraManagementService { get; set; }

        public WELRORA.AutoFocusService.ServiceUI.ICameraFocusServiceUi CameraFocusService { get; set; }

        public WELRORA.CameraService.VideoRecorder.ServiceUI.IVideoRecordingServiceUi VideoRecorder { get; set; }

        public WELRORA.HalconScriptRunner.ServiceUI.IHalconScriptRunnerServiceUi HalconScriptRunner { get; set; }

        public WELRORA.SigmaInterfaces.ILeadframeLoadingAlgorithm LeadframeLoadingAlgorithm { get; set; }

        // Reads MachineParameters on every access and raises no PropertyChanged, so bindings do
        // not refresh when the selected algorithm changes there.
        public WELRORA.SigmaInterfaces.IDetermineConcentricityCorrectionParameters SelectedAlgorithmToDetermineConcentricityCorrectionParameters => MachineParameters.SelectedAlgorithmToDetermineConcentricityCorrectionParameters;

        public double PositionRightEdgeLeadframeAfterLoading
        {
            get => _positionRightEdgeLeadframeAfterLoading;
            set
            {
                // The double comparison is exact, and NaN never equals NaN. Assigning NaN
                // therefore always stores the value and notifies, even when NaN is already stored.
                if (_positionRightEdgeLeadframeAfterLoading == value)
                    return;

                _positionRightEdgeLeadframeAfterLoading = value;
                OnPropertyChanged(nameof(PositionRightEdgeLeadframeAfterLoading));
            }
        }

        public double LastPositionRightEdgeLeadframe
        {
            get => _lastPositionRightEdgeLeadframe;
            set
            {
                if (_lastPositionRightEdgeLeadframe == value)
                    return;

                _lastPositionRightEdgeLeadframe = value;
                // PropertyChanged fires before LastPositionRightEdgeLeadframeUpdated. The event is
                // raised with null EventArgs, so handlers must not dereference the event argument.
                OnPropertyChanged(nameof(LastPositionRightEdgeLeadframe));
                LastPositionRightEdgeLeadframeUpdated?.Invoke(this, null);
            }
        }

        public WELRORA.SigmaInterfaces.ILoader Loader { get; set; }

        // Private setters: only this class assigns the buzzer and the rotating table, and
        // assigning them raises no notification.
        public WELRORA.SigmaInterfaces.IBuzzer Buzzer { get; private set; }

        public WELRORA.SigmaInterfaces.IRotatingTable RotatingTable { get; private set; }

        public WELRORA.SharedClasses.ICanSaveCameraPictures CameraPicturesControl { get; set; }

        public UserControl UserControlStatusInputs
        {
            get
            {
                // Created on first access and cached afterwards, with this object as DataContext,
                // so every later caller gets the same control instance.
                if (_userControlStatusInputs == null)
                {
                    _userControlStatusInputs = new UserControlStatusInputs { DataContext = this };
                }

                return _userControlStatusInputs;
            }
        }

        // Unlike the status controls, a new configuration control is created on every read. Each
        // caller gets its own instance, and nothing is cached.
        public UserControl UserControlConfigurationItems { get => new UserControlConfigurationItems { DataContext = this }; }

        public UserControl UserControlStatusOutputs
        {
            get
            {
                if (_userControlStatusOutputs == null)
                {
                    _userControlStatusOutputs = new UserControlStatusOutputs { DataContext = this };
                }

                return _userControlStatusOutputs;
            }
        }

        public bool ArrowKeysActive
        {
            get => _arrowKeysActive;
            set
            {
                if (_arrowKeysActive == value)
                    return;

                _arrowKeysActive = value;
                OnPropertyChanged(nameof(ArrowKeysActive));
            }
        }

        public double JogMoveStepXY
        {
            get => _jogMoveStepXy;
            set
            {
                // Exact double comparison, so assigning NaN always counts as a change.
                if (_jogMoveStepXy == value)
                    return;

                _jogMoveStepXy = value;
                // Traces the step multiplied by 1,000,000 and rounded to whole digits with
                // invariant formatting. Example: 0.0005 traces "JogMoveStepXY: 500", and 0.0000004
                // traces "JogMoveStepXY: 0".
                System.Diagnostics.Trace.WriteLine(FormattableString.Invariant($"{nameof(JogMoveStepXY)}: {1000000 * JogMoveStepXY:F0}"));
                OnPropertyChanged(nameof(JogMoveStepXY));
            }
        }

        public List<WELRORA.MoveApi.NamedSpecialPosition> NamedSpecialPositions
        {
            get => _namedSpecialPositions;
            set
            {
                // Reference comparison: editing the existing list in place raises no notification;
                // only assigning a different list does.
                if (_namedSpecialPositions == value)
                    return;

                _namedSpecialPositions = value;
                OnPropertyChanged(nameof(NamedSpecialPositions));
            }
        }

        public bool GiveControlToRemoteHostAutomatically
        {
            get => _giveControlToRemoteHostAutomatically;
            set
            {
                if (_giveControlToRemoteHostAutomatically == value)
                    return;

                _giveControlToRemoteHostAutomatically = value;
                OnPropertyChanged(nameof(GiveControlToRemoteHostAutomatically));
            }
        }

        // The public name spells FullLoad while its backing field spells Fullload; bindings must
        // use the property name.
        public bool CurrentForceShearFullLoadTestDone
        {
            get => _currentForceShearFullloadTestDone;
            set
            {
                if (_currentForceShearFullloadTestDone == value)
                    return;

                _currentForceShearFullloadTestDone = value;
                OnPropertyChanged(nameof(CurrentForceShearFullLoadTestDone));
            }
        }

        public bool ProductionCheckVacuumPerformed
        {
            get => _productionCheckVacuumPerformed;
            set
            {
                if (_productionCheckVacuumPerformed == value)
                    return;

                _productionCheckVacuumPerformed = value;
                OnPropertyChanged(nameof(ProductionCheckVacuumPerformed));
            }
        }

        public bool CurrentForcePullFullLoadTestDone
        {
            get => _currentForcePullFullloadTestDone;
            set
            {
                if (_currentForcePullFullloadTestDone == value)
                    return;

                _currentForcePullFullloadTestDone = value;
                OnPropertyChanged(nameof(CurrentForcePullFullLoadTestDone));
            }
        }

        public bool WaferMustBePushed
        {
            get => _waferMustBePushed;

            set
            {
                if (_waferMustBePushed == value)
                    return;

                _waferMustBePushed = value;
                OnPropertyChanged(nameof(WaferMustBePushed));
            }
        }

        public bool WaferTableMustBeCleanedAfterUnloading
        {
            get => _waferTableMustBeCleanedAfterUnloading;

            set
            {
                if (_waferTableMustBeCleanedAfterUnloading == value)
                    return;

                _waferTableMustBeCleanedAfterUnloading = value;
                OnPropertyChanged(nameof(WaferTableMustBeCleanedAfterUnloading));
            }
        }

        public bool WaferMustBeCleanedBeforeUnloading
        {
            get => _waferMustBeCleanedBeforeUnloading;

            set
            {
                if (_waferMustBeCleanedBeforeUnloading == value)
                    return;

                _waferMustBeCleanedBeforeUnloading = value;
                OnPropertyChanged(nameof(WaferMustBeCleanedBeforeUnloading));
            }
        }

        // Private read-only alias that simply mirrors WaferMustBeCleanedBeforeUnloading; it has no
        // notification of its own.
        private bool WaferWillBeCleaned => WaferMustBeCleanedBeforeUnloading;

        public double WaferTableCleaningSpeed
        {
            get => _waferTableCleaningSpeed;
            set
            {
                if (_waferTableCleaningSpeed == value)
                    return;

                _waferTableCleaningSpeed = value;
                OnPropertyChanged(nameof(WaferTableCleaningSpeed));
            }
        }

        public double WorkingSetInMByte
        {
            get => _workingSetInMByte;
            // Private setter: only this class updates the working-set figure, and a repeated equal
            // value raises nothing.
            private set
            {
                if (_workingSetInMByte == value)
                    return;

                _workingSetInMByte = value;
                OnPropertyChanged(nameof(WorkingSetInMByte));
            }
        }

        public double TotalMemoryInMByte
        {
            get => _totalMemoryInMByte;
            // Private setter, like WorkingSetInMByte; outside code can read but not assign this
            // figure.
            private set
            {
                if (_totalMemoryInMByte == value)
                    return;

                _totalMemoryInMByte = value;
                OnPropertyChanged(nameof(TotalMemoryInMByte));
            }
        }

        public double MemUsageInMByte
        {
            get => _memUsageInMByte;
            // Public setter, unlike the two figures above, so any caller can push a new
            // memory-usage value and trigger a notification.
            set
            {
                if (_memUsageInMByte == value)
                    return;

                _memUsageInMByte = value;
                OnPropertyChanged(nameof(MemUsageInMByte));
            }
        }

        public double PrivateBytesInMByte
        {
            get => _privateBytesInMByte;
            set
            {
                if (_privateBytesInMByte == value)
                    return;

                _privateBytesInMByte = value;
                OnPropertyChanged(nameof(PrivateBytesInMByte));
            }
        }

        public double PrivateBytesPeakInMByte
        {
            get => _privateBytesPeakInMByte;
            set
            {
                if (_privateBytesPeakInMByte == value)
                    return;

                _privateBytesPeakInMByte = value;
                OnPropertyChanged(nameof(PrivateBytesPeakInMByte));
            }
        }

        public double PrivateBytesLowerlimitCriticalInMByte
        {
            // Passes straight through to the application setting. The setter saves before
            // notifying, so the threshold survives a restart.
            get => Properties.Settings.Default.PrivateBytesLowerlimitCriticalInMByte;
            set
            {
                if (Properties.Settings.Default.PrivateBytesLowerlimitCriticalInMByte == value)
                    return;

                Properties.Settings.Default.PrivateBytesLowerlimitCriticalInMByte = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(nameof(PrivateBytesLowerlimitCriticalInMByte));
            }
        }

        public double PrivateBytesLowerlimitWarningInMByte
        {
            // Same pattern as the critical threshold: compare, write the setting, Save, then
            // notify.
            get => Properties.Settings.Default.PrivateBytesLowerlimitWarningInMByte;
            set
            {
                if (Properties.Settings.Default.PrivateBytesLowerlimitWarningInMByte == value)
                    return;

                Properties.Settings.Default.PrivateBytesLowerlimitWarningInMByte = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(nameof(PrivateBytesLowerlimitWarningInMByte));
            }
        }

        public double PrivateBytesLowerlimitIncreasingInMByte
        {
            // Same settings-backed pattern; the early return avoids a disk write when the value is
            // unchanged.
            get => Properties.Settings.Default.PrivateBytesLowerlimitIncreasingInMByte;
            set
            {
                if (Properties.Settings.Default.PrivateBytesLowerlimitIncreasingInMByte == value)
                    return;

                Properties.Settings.Default.PrivateBytesLowerlimitIncreasingInMByte = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(nameof(PrivateBytesLowerlimitIncreasingInMByte));
            }
        }

        public bool ResetRelativePositionsBeforeEachTest
        {
            get => Properties.Settings.Default.ResetRelativePositionsBeforeEachTest;
            set
            {
                // Unlike the other settings-backed setters here, this one does not call Save, so
                // the new value persists only if the settings object is saved later.
                if (Properties.Settings.Default.ResetRelativePositionsBeforeEachTest == value)
                    return;

                Properties.Settings.Default.ResetRelativePositionsBeforeEachTest = value;
                OnPropertyChanged(nameof(ResetRelativePositionsBeforeEachTest));
            }
        }

        public double SafeZHeight
        {
            // The property name differs from the underlying setting, SafeZHeightForRelativeMoves;
            // code that edits the settings directly must use the setting's name.
            get => Properties.Settings.Default.SafeZHeightForRelativeMoves;
            set
            {
                if (Properties.Settings.Default.SafeZHeightForRelativeMoves == value)
                    return;

                Properties.Settings.Default.SafeZHeightForRelativeMoves = value;
                // Saved before notifying, so listeners reading the settings see the new height.
                Properties.Settings.Default.Save();
                OnPropertyChanged(nameof(SafeZHeight));
            }
        }

        // Read-only passthroughs to settings. They have no setter and raise no notification, so a
        // change to the underlying setting is not pushed to bindings.
        public bool FactoryMode => Properties.Settings.Default.FactoryMode;

        public bool TestHexagonWithoutHeadAttachedSignal => Properties.Settings.Default.TestHexagonWithoutHeadAttachedSignal;

        public bool ProgramAll3ImagesWhenRunningFromBootloaderLocation => Properties.Settings.Default.ProgramAll3ImagesWhenRunningFromBootloaderLocation;

        /// <summary>Indicate if the MU is at the position required for accessing the tool</summary>
        public bool IsAtToolPosition
        {
            get => _isAtToolPosition;
            private set
            {
                if (_isAtToolPosition == value)
                    return;

                _isAtToolPosition = value;
                OnPropertyChanged(nameof(IsAtToolPosition));
            }
        }

        // Private setter with no notification; replacing the list is invisible to bindings, and so
        // are changes made inside it.
        public List<MachineSpecificStagePositionWithCamera> MachineSpecificStagePositionsWithCamera { get; private set; }


        public WELRORA.SigmaInterfaces.StagePosition StagePositionForPicturesAfterMeasurement
        {
            get => _stagePositionForPicturesAfterMeasurement;
            set
            {
                // Compares using the == available for StagePosition; assigning an equal value is
                // ignored.
                if (_stagePositionForPicturesAfterMeasurement == value)
                    return;

                _stagePositionForPicturesAfterMeasurement = value;
                OnPropertyChanged(nameof(StagePositionForPicturesAfterMeasurement));
            }
        }

        public WELRORA.SigmaInterfaces.StagePosition StagePositionForPicturesOfDie
        {
            get => _stagePositionForPicturesOfDie;
            set
            {
                if (_stagePositionForPicturesOfDie == value)
                    return;

                _stagePositionForPicturesOfDie = value;
                OnPropertyChanged(nameof(StagePositionForPicturesOfDie));
            }
        }

        // Stored only as a flag here; changing it notifies bound views.
        public bool MoveUpAutomaticallyWhenTweezerOrSensorTooHot
        {
            get => _moveUpAutomaticallyWhenTweezerOrSensorTooHot;
            set
            {
                if (_moveUpAutomaticallyWhenTweezerOrSensorTooHot == value)
                    return;

                _moveUpAutomaticallyWhenTweezerOrSensorTooHot = value;
                OnPropertyChanged(nameof(MoveUpAutomaticallyWhenTweezerOrSensorTooHot));
            }
        }

        public bool BlockMovingDownWhenTweezerOrSensorTooHot
        {
            get => _blockMovingDownWhenTweezerOrSensorTooHot;
            set
            {
                if (_blockMovingDownWhenTweezerOrSensorTooHot == value)
                    return;

                _blockMovingDownWhenTweezerOrSensorTooHot = value;
                OnPropertyChanged(nameof(BlockMovingDownWhenTweezerOrSensorTooHot));
            }
        }

        // Plain auto-property: assigning it raises no PropertyChanged.
        public bool SingleStepMethod { get; set; }

        private string resourceDirectoryForInPackNotationEmbeddedPictures
        {
            get
            {
                // Computed once from the runtime type and cached. If the utility returns null, the
                // check repeats and the value is recomputed on every read.
                if (_resourceDirectoryForInPackNotationEmbeddedPictures == null)
                {
                    // GetType returns CoreCondorSigma itself, because the class is sealed and
                    // cannot be subclassed.
                    _resourceDirectoryForInPackNotationEmbeddedPictures = WELRORA.UtilsManaged.Utils.TypeToResourceDirectoryInPackNotation(this.GetType());
                }

                return _resourceDirectoryForInPackNotationEmbeddedPictures;
            }
        }

        // Expose the internal lockdown and functionality objects directly; they raise no
        // notification and return whatever those fields hold, including null before assignment.
        public WELRORA.SigmaInterfaces.ILockdown Lockdown { get => lockdownImpl; }
        public WELRORA.SigmaInterfaces.IFunctionality Functionality { get => functionalitySwImpl; }

        public bool DisableTesting
        {
            get => _disableTesting;
            set
            {
                // The early return means re-setting the same value does not notify; only a real
                // toggle reaches bound views.
                if (_disableTesting == value)
                    return;

                _disableTesting = value;
                OnPropertyChanged(nameof(DisableTesting));
            }
        }
    }
}
