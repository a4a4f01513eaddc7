using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WELRORA.ApplicationService.Models;
using Microsoft.Win32;
using WELRORA.AutoClamper.ServiceUI;
using WELRORA.AutoFocus.Models;
using WELRORA.Autograding.ServiceUI;
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.AutomationRunOrEditService.ServiceUI;
using WELRORA.BarCodeDataCodeService;
using WELRORA.CameraManagementService.ServiceUI;
using WELRORA.CondorSigma.Helper;
using WELRORA.CondorSigma.Properties;
using Settings = WELRORA.CondorSigma.Properties.Settings;
using WELRORA.DatabaseFunctionality;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.ImageProcessing.ServiceUI;
using WELRORA.LeadframeLoadingAlgorithmService.ServiceUI;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.OCR;
using WELRORA.PluggableDeviceFactory;
using WELRORA.QueryModel.Service;
using WELRORA.RecipeExecutionEngine.ServiceUI;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.SubstrateMapService.ServiceUI;
using WELRORA.ToolInspection;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.CondorSigma.Bootstrapper;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The main window of the Condor SiGMA machine software
    /// </summary>
    public sealed partial class MainWindow : Window, IDisposable, IUserRightsEvaluator, IMefCompositionRoot, IUserControlWithAuthorisations, ICalibrationPropertiesProvider, IKnownModuleEPTStatus, IWindowWithRemoteControlIndication, System.ComponentModel.INotifyPropertyChanged
    {
        public ISigmaApplicationResolver SigmaApplicationResolver;

        #region private constants

        /// <summary>
        /// Control name
        /// </summary>
        private const string ControlName = "UCMainWindow";

        private const string CameraManagementSettingsFileName = "management.json";
        private const string CamerasSettingsFileName = "settings.json";
        private const string MockCamerasSettingsFileName = "mockSpecificSettings.json";
        private const string CameraExtensionSettingsFileName = "ExtensionSettings.json";
        private const string AutoFocusSettingsFile = "settings.json";
        private const string FocusAlgorithmSettingsFile = "algorithm_settings.json";
        private const string ConfigurationFolderName = "Application";
        private const string ConfigurationFileName = "ApplicationConfiguration.json";

        private bool _softwareAuthorizationShouldBeReloadedBecauseOfCultureChange;
        private bool _skipConfirmClose;
        private int _nrOfTimesInUnloaded;
        private int _indexPreviousSubTabAutomation;
        private WELRORA.PluggableDeviceFactory.PluggableDeviceFactory _pluggableDeviceFactory;
        private static IDictionary<string, ErrorOverrides> _lookupTableErrorOverrides;
        private IAutogradingServiceUI _autogradingServiceUi;
        private IAutomationModelServices _automationModelServices;
        private IAutomationRunOrEditServiceUI _automationRunOrEditService;
        private IAutomationDataServiceUI _automationDataService;
        private ICameraManagementServiceUi _cameraManagementService;
        private readonly IDialogService _dialogService;
        private IRecipeExecutionServiceUI _recipeExecutionService;
        private ISubstrateMapServiceUI _substrateMapServiceUi;
        private IImageProcessingServiceUI _imageProcessingServiceUi;
        private ISecsGemUsingFablinkServiceUI _secsGemFablinkServiceUi;

        public ISpcQueryModelService SpcQueryModelService;
        private IMapVariableNameToFieldNameServiceUI _mapVariableNameToFieldNameServiceUi;
        private ILeadframeLoadingAlgorithmServiceUi _leadframeLoadingAlgorithm;
        private IAutoClamperServiceUi _autoClamper;
        private ISystemStateManager _systemStateManager;
        private ITesterRepository _repository;
        private List<ITweezer> _tweezers;
        private IWorkholderForLeadframes _workholderForLeadframes;
        public static SolidColorBrush WELRORA_Red_Color;
        private CondorSigmaObjectFactory4MEFWithDeserializationSupport _objectFactory;

        private readonly ThreadStatsLogger _threadStatsLogger;
        private Timer _textualStateTimer;
        private Window _windowSystemMessages;

        [ImportMany]
        public List<IPeripheral> Peripherals
        {
            get { return _peripherals; }
            private set
            {
                if (_peripherals != value)
                {
                    _peripherals = value;
                    OnPropertyChanged("Peripherals");
                }
            }
        }

        [ImportMany]
        public List<IWorkholderForLeadframes> Workholders
        {
            get { return _workholders; }
            private set
            {
                if (_workholders != value)
                {
                    _workholders = value;
                    OnPropertyChanged("Workholders");
                }
            }
        }

        [ImportMany]
        public List<IHasUIElementForStatusbar> ComponentsWithStatusBar
        {
            get { return _componentsWithStatusBar; }
            private set
            {
                if (_componentsWithStatusBar != value)
                {
                    _componentsWithStatusBar = value;
                    OnPropertyChanged("ComponentsWithStatusBar");
                }
            }
        }

        private List<IPeripheral> _peripherals;
        private List<IWorkholderForLeadframes> _workholders;
        private List<IHasUIElementForStatusbar> _componentsWithStatusBar;
        private IBuzzer _buzzer;

        [Import(AllowDefault = true)]
        public IBuzzer Buzzer
        {
            get { return _buzzer; }
            private set
            {
                if (_buzzer != value)
                {
                    _buzzer = value;
                    OnPropertyChanged("Buzzer");
                }
            }
        }

        /// <summary>
        /// The WaferTable interface to the machine
        /// </summary>
        [Import(AllowDefault = true)]
        private IWaferTable _waferTable;

        /// <summary>
        /// Indicates whether the machine has a wafer-transfer cleaning device
        /// </summary>
        [Import(AllowDefault = true)]
        private ICleanDebris _cleanDebris;

        /// <summary>
        /// The heated cleaner interface
        /// </summary>
        [Import(AllowDefault = true)]
        private IHeatedCleaner _heatedCleaner;
        /// <summary>
        /// The interface of the waferTablecleaner
        /// </summary>
        [Import(AllowDefault = true)]
        private IWaferTableCleaner _waferTableCleaner;
        /// <summary>
        /// Pusher to ease the entry of the wafer in the waferholder
        /// </summary>
        [Import(AllowDefault = true)]
        private IWaferPusher _waferPusher;
        /// <summary>
        /// The vacuum controller for the push/center and chuck
        /// </summary>
        [Import(AllowDefault = true)]
        private IAirValve _airValves;

        /// <summary>
        /// Communication with the stacklight
        /// </summary>
        [Import(AllowDefault = true)]
        private IStacklightMef _stackLight;

        private IStacklight _mockStacklight;

        [Import(AllowDefault = true)]
        public IDynamicCalibrationEvaluator DynamicCalibrationEvaluator
        {
            get { return _dynamicCalibrationEvaluator; }
            private set
            {
                if (_dynamicCalibrationEvaluator != value)
                {
                    _dynamicCalibrationEvaluator = value;
                    OnPropertyChanged("DynamicCalibrationEvaluator");
                }
            }
        }

        [Import(AllowDefault = true)]
        public IGraphEngine GraphEngine
        {
            get { return _graphEngine; }
            private set
            {
                if (_graphEngine != value)
                {
                    _graphEngine = value;
                    OnPropertyChanged("GraphEngine");
                }
            }
        }
        private IDynamicCalibrationEvaluator _dynamicCalibrationEvaluator;
        private IGraphEngine _graphEngine;
        private ILookupMethodNameService _lookupMethodNameService;

        /// <summary>
        /// Function Method name Service
        /// </summary>
        [Import(AllowDefault = true)]
        public ILookupMethodNameService LookupMethodNameService
        {
            get { return _lookupMethodNameService; }
            private set
            {
                if (_lookupMethodNameService != value)
                {
                    _lookupMethodNameService = value;
                    OnPropertyChanged("LookupMethodNameService");
                }
            }
        }

        /// <summary>
        /// Barcode scanner
        /// </summary>
        [Import(AllowDefault = true)]
        private IBarcodeScanner _barcodeScanner;

        /// <summary>
        /// Devices used in automation                               
        /// </summary>
        [Import(AllowDefault = true)]
        private IControlMockWorkholderLeadframes _controlMockLeadframeHandlingModule;

        /// <summary>
        /// Reference to the simple inline machine
        /// </summary>
        [Import(AllowDefault = true)]
        private ISimpleInlineMachineMef _simpleInlineMachine;

        /// <summary>
        /// Lookup recipe name service
        /// </summary>
        [Import(AllowDefault = true)]
        private ILookupRecipeNameService _lookupRecipeNameService;

        /// <summary>
        /// Handler for loading and unloading the wafer
        /// </summary>
        [Import(AllowDefault = true)]
        private IWaferLoader _waferLoader;

        [Import(AllowDefault = true)]
        private IRemoteHost _remoteHost;

        [Import(AllowDefault = true)]
        private ILeadframeLoaderMef _leadframeLoader;

        [ImportMany]
        public List<ILaunchableAssembly> LaunchableAssemblies
        {
            get { return _launchableAssemblies; }
            private set
            {
                if (_launchableAssemblies != value)
                {
                    _launchableAssemblies = value;
                    OnPropertyChanged("LaunchableAssemblies");
                }
            }
        }
        private List<ILaunchableAssembly> _launchableAssemblies;

        private ILoadport _loadport;

        [Import(AllowDefault = true)]
        public IFocusAlgoritmTester FocusAlgorithmTester;

        /// <summary>
        /// The motion platform for moving towards an external safety area
        /// </summary>
        [Import(AllowDefault = true)]
        private IExternalMotionPlatform _externalMotionPlatform;

        /// <summary>
        /// The generic external touchdown provider
        /// </summary>
        [Import(AllowDefault = true)]
        private IExternalTouchdownProvider _externalTouchdownProvider;

        /// <summary>
        /// The safety control to achieve CE
        /// </summary>
        [Import(AllowDefault = true)]
        private ISafetyControl _safetyControl;

        [Import(AllowDefault = true)]
        private ISlowSpeedModeProvider _slowSpeedModeProvider;

        #region MEF data for custom / externally defined triggering and output

        [ImportMany]
        private List<IDigitalIOProvider> _digitalIoExtensions;

        /// <summary>
        /// The external progress indicator
        /// </summary>
        [Import(AllowDefault = true)]
        private IExternalProgressIndicator _externalProgressIndicator;

        /// <summary>
        /// The do trigger devices
        /// </summary>
        [ImportMany]
        private List<IDoTrigger> _doTriggers;

        #endregion

        /// <summary>
        /// The rotating table
        /// </summary>
        [Import(AllowDefault = true)]
        private IRotatingTable _rotatingTable;

        /// <summary>
        /// the tweezer container
        /// </summary>
        [Import(AllowDefault = true)]
        private ITweezerContainer _tweezerContainer;

        /// <summary>
        /// The report generator
        /// </summary>
        [Import(AllowDefault = true)]
        private IReportGenerator _reportGenerator;

        [ImportMany]
        public List<IWaferMapFormat> WaferMapFormatTypesList
        {
            get { return _waferMapFormatTypesList; }
            private set
            {
                if (_waferMapFormatTypesList != value)
                {
                    _waferMapFormatTypesList = value;
                    OnPropertyChanged("WaferMapFormatTypesList");
                }
            }
        }
        private List<IWaferMapFormat> _waferMapFormatTypesList;

        [ImportMany]
        public List<IMethod> MethodTypesList { get; private set; }

        [ImportMany]
        public List<ISPCDataExport> ExportTypesList { get; private set; }

        [Import(AllowDefault = true)]
        public IEvaluator Evaluator { get; private set; }

        [Import(AllowDefault = true)]
        public IExternalInputTrigger ExternalInputTrigger { get; private set; }

        [Import(AllowDefault = true)]
        public IPostMeasurementAction PostMeasurementAction { get; private set; }

        [ImportMany]
        public List<IAnalogOutputConsumer> AnalogOutputConsumers { get; private set; }
        #endregion

        #region private members

        private int _onAutomationScreenCounter;

        // Run from a build output folder (bin\Debug, ...): InitializeMEF then uses the developer machine's plug-in lists.
        private bool _runningFromDevelopmentEnvironment = LocalMefUtils.RunningFromDevelopmentEnvironment();
        private bool _waferMapWindowOpen;
        private bool _isTopToBottomLanguage;
        private bool _isTopToBottomLanguageAndText;
        private string _sideBarText;
        private bool _displayMenu;
        private bool _showErrorInfoIcon;
        private string _textualState;
        private int _nrOfErrors;
        private int _nrOfErrorsLastViewed;
        private int _nrOfNewErrors;
        private int _nrOfResolvableErrors;
        private string _firmwareDir;
        private ITester _tester;
        private TextualStateType _textualStateType = TextualStateType.Message;
        private IUser _user;
        private MachineParameters _machineParameters;
        private ObservableDictionary<IPublishesModuleStatusChangedEvents, ModuleStatus> _equipmentStatusses;
        private ObservableCollection<ViewModelModuleBase> _availableSoftwareModuleList;

        private static bool _errorOverridesReadAttemptedOnce;
        #endregion

        #region public properties

        public bool OnAutomationScreen
        {
            get { return _onAutomationScreenCounter > 0; }
            set
            {
                var old = _onAutomationScreenCounter > 0;
                if (value)
                {
                    _onAutomationScreenCounter++;
                }
                else if (_onAutomationScreenCounter > 0)
                {
                    _onAutomationScreenCounter--;
                }
                if (old != _onAutomationScreenCounter > 0)
                {
                    OnPropertyChanged("OnAutomationScreen");
                }
            }
        }

        public bool RunningFromDevelopmentEnvironment
        {
            get { return _runningFromDevelopmentEnvironment; }
            set
            {
                if (_runningFromDevelopmentEnvironment != value)
                {
                    _runningFromDevelopmentEnvironment = value;
                    OnPropertyChanged("RunningFromDevelopmentEnvironment");
                }
            }
        }

        /// <summary>
        /// In case of True a window with wafer map info can be opened
        /// </summary>
        public bool WaferMapWindowOpen
        {
            get { return _waferMapWindowOpen; }
            set
            {
                if (_waferMapWindowOpen != value)
                {
                    _waferMapWindowOpen = value;
                    OnPropertyChanged("WaferMapWindowOpen");
                }
            }
        }

        public bool IsTopToBottomLanguage
        {
            get { return _isTopToBottomLanguage; }
            private set
            {
                if (_isTopToBottomLanguage != value)
                {
                    _isTopToBottomLanguage = value;
                    OnPropertyChanged("IsTopToBottomLanguage");
                    IsTopToBottomLanguageAndText = IsTopToBottomLanguage && CultureInfoHelper.IsTopToBottomText(SideBarText);
                }
            }
        }

        public bool IsTopToBottomLanguageAndText
        {
            get { return _isTopToBottomLanguageAndText; }
            private set
            {
                if (_isTopToBottomLanguageAndText != value)
                {
                    _isTopToBottomLanguageAndText = value;
                    OnPropertyChanged("IsTopToBottomLanguageAndText");
                }
            }
        }

        public string SideBarText
        {
            get { return _sideBarText; }
            private set
            {
                if (_sideBarText != value)
                {
                    _sideBarText = value;
                    OnPropertyChanged("SideBarText");
                    IsTopToBottomLanguageAndText = IsTopToBottomLanguage && CultureInfoHelper.IsTopToBottomText(SideBarText);
                }
            }
        }

        public bool DisplayMenu
        {
            get { return _displayMenu; }
            private set
            {
                if (_displayMenu != value)
                {
                    _displayMenu = value;
                    OnPropertyChanged("DisplayMenu");
                }
            }
        }

        public bool ShowErrorInfoIcon
        {
            get { return _showErrorInfoIcon; }
            private set
            {
                if (_showErrorInfoIcon != value)
                {
                    _showErrorInfoIcon = value;
                    OnPropertyChanged("ShowErrorInfoIcon");
                }
            }
        }

        public string TextualState
        {
            get { return _textualState; }
            private set
            {
                if (_textualState != value)
                {
                    _textualState = value;
                    OnPropertyChanged("TextualState");
                }
            }
        }

        public int NrOfErrors
        {
            get { return _nrOfErrors; }
            private set
            {
                if (_nrOfErrors != value)
                {
                    _nrOfErrors = value;
                    OnPropertyChanged("NrOfErrors");
                    if (NrOfErrorsLastViewed > _nrOfErrors)
                    {
                        NrOfErrorsLastViewed = _nrOfErrors;
                    }
                    NrOfNewErrors = _nrOfErrors - NrOfErrorsLastViewed;
                }
            }
        }

        public int NrOfErrorsLastViewed
        {
            get { return _nrOfErrorsLastViewed; }
            private set
            {
                if (_nrOfErrorsLastViewed != value)
                {
                    _nrOfErrorsLastViewed = value;
                    OnPropertyChanged("NrOfErrorsLastViewed");
                    NrOfNewErrors = _nrOfErrors - _nrOfErrorsLastViewed;
                }
            }
        }

        public int NrOfNewErrors
        {
            get { return _nrOfNewErrors; }
            private set
            {
                if (_nrOfNewErrors != value)
                {
                    _nrOfNewErrors = value;
                    OnPropertyChanged("NrOfNewErrors");
                    ShowErrorInfoIcon = EvaluateShowErrorInfoIcon(_nrOfNewErrors, _isWELRORAUser);
                }
            }
        }

        public int NrOfResolvableErrors
        {
            get { return _nrOfResolvableErrors; }
            private set
            {
                if (_nrOfResolvableErrors != value)
                {
                    _nrOfResolvableErrors = value;
                    OnPropertyChanged("NrOfResolvableErrors");
                }
            }
        }

        public string FirmwareDir
        {
            get
            {
                if (_firmwareDir == null)
                {
                    _firmwareDir = System.IO.Path.Combine(MachineParameters.ResourceDir, "Firmware");
                }
                return _firmwareDir;
            }
        }

        public bool WhileRunningAutomationUpdateGraphs
        {
            get { return Settings.Default.WhileRunningAutomationUpdateGraphs; }
            set
            {
                if (Settings.Default.WhileRunningAutomationUpdateGraphs != value)
                {
                    Settings.Default.WhileRunningAutomationUpdateGraphs = value;
                    Trace.WriteLine(String.Format("{0}: {1}", "WhileRunningAutomationUpdateGraphs", Settings.Default.WhileRunningAutomationUpdateGraphs));
                    Settings.Default.Save();
                    OnPropertyChanged("WhileRunningAutomationUpdateGraphs");
                }
            }
        }

        public bool WhileRunningAutomationMonitorFiducialRecognition
        {
            get { return Settings.Default.WhileRunningAutomationMonitorFiducialRecognition; }
            set
            {
                if (Settings.Default.WhileRunningAutomationMonitorFiducialRecognition != value)
                {
                    Settings.Default.WhileRunningAutomationMonitorFiducialRecognition = value;
                    Trace.WriteLine(String.Format("{0}: {1}", "WhileRunningAutomationMonitorFiducialRecognition", Settings.Default.WhileRunningAutomationMonitorFiducialRecognition));
                    Settings.Default.Save();
                    OnPropertyChanged("WhileRunningAutomationMonitorFiducialRecognition");
                }
            }
        }

        public ITester Tester
        {
            get { return _tester; }
            private set
            {
                if (_tester != value)
                {
                    _tester = value;
                    OnPropertyChanged("Tester");
                }
            }
        }

        public TextualStateType TextualStateType
        {
            get { return _textualStateType; }
            private set
            {
                if (_textualStateType != value)
                {
                    _textualStateType = value;
                    OnPropertyChanged("TextualStateType");
                }
            }
        }

        public IUser User
        {
            get { return _user; }
            private set
            {
                if (_user != value)
                {
                    _user = value;
                    OnPropertyChanged("User");
                }
            }
        }

        public MachineParameters MachineParameters
        {
            get { return _machineParameters; }
            private set
            {
                if (_machineParameters != value)
                {
                    _machineParameters = value;
                    OnPropertyChanged("MachineParameters");
                }
            }
        }

        public ObservableDictionary<IPublishesModuleStatusChangedEvents, ModuleStatus> EquipmentStatusses { get => _equipmentStatusses; 
            set
            {
                if (value != _equipmentStatusses)
                {
                    _equipmentStatusses = value;
                    OnPropertyChanged("EquipmentStatusses");
                }
            }
        }

        public ObservableCollection<ViewModelModuleBase> AvailableSoftwareModuleList
        {
            get => _availableSoftwareModuleList; 
            private set
            {
                if (_availableSoftwareModuleList != value)
                {
                    _availableSoftwareModuleList = value;
                    OnPropertyChanged("AvailableSoftwareModuleList");
                }
            }
        }

        public IDialogService DialogService { get => _dialogService; }
        #endregion
        
        public ApplicationServiceBaseModel ImageProcessingConfiguration
        {
            get
            {
                if (ApplicationConfigModel == null)
                {
                    return null;
                }
                if (!ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.ImageProcessingEditor.ToString(), out var imageProcessing))
                {
                    return null;
                }
                return imageProcessing;
            }
        }
        public bool ShouldShowImageProcessingButton
        {
            get
            {
                return _imageProcessingServiceUi?.VerifyIfHalconAvailableAndHalconLicenseValid() == true;
            }
        }

        public Window ParentWindow => this;

        public ApplicationServiceConfigurationModel ApplicationConfigModel { get; set; }

        public bool IsDebug

        {
            get
            {
#if DEBUG

                return true;
#else

                return false;
#endif
            }
        }

        private bool _isDeveloper, _isWELRORAUser, _isEngineer, _isSupervisor, _isOperator;
        public bool IsDeveloper
        {
            get { return _isDeveloper; }
            private set
            {
                if (_isDeveloper != value)
                {
                    _isDeveloper = value;
                    OnPropertyChanged("IsDeveloper");
                }
            }
        }

        public bool IsWELRORAUser
        {
            get { return _isWELRORAUser; }
            private set
            {
                if (_isWELRORAUser != value)
                {
                    _isWELRORAUser = value;
                    OnPropertyChanged("IsWELRORAUser");
                    ShowErrorInfoIcon = EvaluateShowErrorInfoIcon(NrOfNewErrors, IsWELRORAUser);
                }
            }
        }

        public bool IsEngineer
        {
            get { return _isEngineer; }
            private set
            {
                if (_isEngineer != value)
                {
                    _isEngineer = value;
                    OnPropertyChanged("IsEngineer");
                }
            }
        }

        public bool IsSupervisor
        {
            get { return _isSupervisor; }
            private set
            {
                if (_isSupervisor != value)
                {
                    _isSupervisor = value;
                    OnPropertyChanged("IsSupervisor");
                }
            }
        }

        public bool IsOperator
        {
            get { return _isOperator; }
            private set
            {
                if (_isOperator != value)
                {
                    _isOperator = value;
                    OnPropertyChanged("IsOperator");
                }
            }
        }

        public string SoftwareVersion
        {
            get
            {
                return Assembly.GetEntryAssembly()?.GetName().Version.ToString();
            }
        }

        public string UserName
        {
            get { return "Sigma user '" + User?.Name + "'"; }
        }

        public string TesterName
        {
            get { return _tester?.Name; }
        }

        public string TesterSerialNumber
        {
            get { return _tester?.SerialNumber; }
        }

        public string CustomerName
        {
            get { return "xxx"; }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
