/*
 * Builds a GT2PositionSensor model from the touchdown sensor settings, hands it with a
 * cancellation token and the container builder to the sensor service, and registers
 * OnPositionSensorStateChanged for state updates. Each update copies the reported sensor's fields
 * into bindable properties, which raise PropertyChanged only when a value actually changes.
 * Commands forward to the service; the two set commands send the current values of the bound
 * CurrentTouchdownPosition and MaxTouchdownPosition. The initializer must run before any command,
 * since the commands and the service stay null until then.
 */
using System.Windows.Input;
using WELRORA.CondorSigma.Helper;
using WELRORA.Keyence.TouchdownPositionSensor.Models;
using WELRORA.Keyence.TouchdownPositionSensor.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;
using WELRORA.NuGet.GenericIocContainer;
using System.Threading;
using WELRORA.ApplicationService.Models;

namespace WELRORA.CondorSigma.ViewModels.Maintenance
{
    public class ViewModelTouchdownPositionSensorModule : ViewModelModuleBase
    {
        #region Private fields

        private ITouchdownPositionSensorServiceUI _positionSensorServiceUI;
        /// <summary>
        /// Model built by the initializer; the service receives this same reference, while state
        /// updates read the sensor carried by each request.
        /// </summary>
        private GT2PositionSensor _gT2PositionSensor; //Model
        /// <summary>
        /// Backing field of the CancellationTokenSource property.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        #endregion
        #region Commands
        public ICommand ConnectCommand { get; private set; }
        public ICommand GetTouchdownLevelCommand { get; private set; }
        public ICommand SetTouchdownLevelCommand { get; private set; }
        public ICommand GetPositionCommand { get; set; }
        public ICommand NullTouchdownSensorCommand { get; private set; }
        public ICommand GetVersionInfoCommand { get; set; }
        public ICommand SetMaxTouchdownLevelCommand { get; set; }
        public ICommand EnableTouchdownCommand { get; set; }
        public ICommand DisableTouchdownCommand { get; set; }

        public void InitCommands() //not very good to initialize commands in Constructor so I externalized it as a function call
        {
            // Labels come out as "ViewModelBarcodeScannerModule.Connect" and so on, because this
            // string is used as it stands.
            string className = "ViewModelBarcodeScannerModule";
            ConnectCommand = new RelayCommand(Connect, string.Format("{0}.Connect", className));
            GetTouchdownLevelCommand = new RelayCommand(GetTouchdownLevel, string.Format("{0}.GetTouchdownLevel", className));
            SetTouchdownLevelCommand = new RelayCommand(SetTouchdownLevel, string.Format("{0}.SetTouchdownLevel", className));
            GetPositionCommand = new RelayCommand(GetPosition, string.Format("{0}.GetPosition", className));
            NullTouchdownSensorCommand = new RelayCommand(NullTouchdownSensor, string.Format("{0}.NullTouchdownSensor", className));
            GetVersionInfoCommand = new RelayCommand(GetVersionInfo, string.Format("{0}.GetVersionInfo", className));
            SetMaxTouchdownLevelCommand = new RelayCommand(SetMaxTouchdownLevel, string.Format("{0}.SetMaxTouchdownLevel", className));
            EnableTouchdownCommand = new RelayCommand(EnableTouchdown, string.Format("{0}.EnableTouchdown", className));
            DisableTouchdownCommand = new RelayCommand(DisableTouchdown, string.Format("{0}.DisableTouchdown", className));
        }
        #region Constructor

        public virtual void InitializeViewModelTouchdownPositionSensorModule(ITouchdownPositionSensorServiceUI positionSensorServiceUI, TouchdownPositionSensorServiceSettings touchdownPositionSensorServiceSettingsConfigModel,
            GenericContainerBuilder sigmaMainNugetPackageModuleContainer,
            IUserRightsEvaluator userRightsEvaluator)
        {
            // Only these six values come from the settings; connection state, positions, unit info
            // and error fields keep the model's defaults until the service reports.
            _gT2PositionSensor = new GT2PositionSensor()
            {
                ModuleName = touchdownPositionSensorServiceSettingsConfigModel.ModuleName,
                CommandPort = touchdownPositionSensorServiceSettingsConfigModel.CommandPort,
                IPAddressAsString = touchdownPositionSensorServiceSettingsConfigModel.IPAddressAsString,
                InBufferSize = touchdownPositionSensorServiceSettingsConfigModel.InBufferSize,
                ConnectTimeoutInSeconds = touchdownPositionSensorServiceSettingsConfigModel.ConnectTimeoutInSeconds,
                MaxResponseTimeLimitInSeconds = touchdownPositionSensorServiceSettingsConfigModel.MaxResponseTimeLimitInSeconds
            };

            // Set through the property, so PropertyChanged fires for the new source; its token
            // goes to the service below and later to Connect.
            CancellationTokenSource = new CancellationTokenSource();
            UserRightsEvaluator = userRightsEvaluator;
            _positionSensorServiceUI = positionSensorServiceUI;
            _positionSensorServiceUI.InitializePositionSensor(_gT2PositionSensor, sigmaMainNugetPackageModuleContainer, CancellationTokenSource.Token);
            // From here on, state changes reported by the service reach
            // OnPositionSensorStateChanged.
            _positionSensorServiceUI.RegisterStateChange(OnPositionSensorStateChanged);
            // Fills the bound properties once from the new model so the view shows the configured
            // port, address and timeouts before any report arrives.
            RefreshSensorProperties(_gT2PositionSensor);

            InitCommands(); //calls initCommands outside of the contructor
        }

        #endregion

        #region Command delegates Assigned in Constructor
        protected virtual void Connect()
        {
          _positionSensorServiceUI.Connect(CancellationTokenSource.Token);
        }

        protected virtual void GetTouchdownLevel()
        {
            _positionSensorServiceUI.GetTouchdownPosition();
        }

        protected virtual void SetTouchdownLevel()
        {
            // Sends whatever the bound property holds: a value entered in the view or the last one
            // copied from a sensor report.
            _positionSensorServiceUI.SetTouchdownPosition(CurrentTouchdownPosition);
        }

        protected virtual void GetPosition()
        {
            _positionSensorServiceUI.GetCurrentPosition();
        }

        protected virtual void GetVersionInfo()
        {
            _positionSensorServiceUI.GetVersionInfo();
        }

        protected virtual void NullTouchdownSensor()
        {
            _positionSensorServiceUI.NullTouchdownSensor();
        }

        protected virtual void SetMaxTouchdownLevel()
        {
            _positionSensorServiceUI.SetMaxTouchdownLevel(MaxTouchdownPosition);
        }

        protected virtual void EnableTouchdown()
        {
            // Enable and disable share one service call and differ only in the flag.
            _positionSensorServiceUI.EnableTouchdownDetection(true);
        }

        protected virtual void DisableTouchdown()
        {
            _positionSensorServiceUI.EnableTouchdownDetection(false);
        }

        /// <summary>
        /// CommandPort is a plain auto-property, so unlike the others it raises no PropertyChanged
        /// and a binding picks up later changes to it only when something else makes it re-read. A
        /// null gT2PositionSensor throws NullReferenceException on the first line.
        /// </summary>
        private void RefreshSensorProperties(GT2PositionSensor gT2PositionSensor)
        {
            CommandPort = gT2PositionSensor.CommandPort;
            Connected = gT2PositionSensor.Connected;
            MaxResponseTimeLimitInSeconds = gT2PositionSensor.MaxResponseTimeLimitInSeconds;
            ConnectTimeoutInSeconds = gT2PositionSensor.ConnectTimeoutInSeconds;
            UnitVersion = gT2PositionSensor.UnitVersion;
            UnitType = gT2PositionSensor.UnitType;
            CurrentPosition = gT2PositionSensor.CurrentPosition;
            CurrentTouchdownPosition = gT2PositionSensor.CurrentTouchdownPosition;
            MaxTouchdownPosition = gT2PositionSensor.MaxTouchdownPosition;
            IPAddressAsString = gT2PositionSensor.IPAddressAsString;
            LastErrorCode = gT2PositionSensor.LastErrorCode;
            LastError = gT2PositionSensor.LastError;
        }

        /// <summary>
        /// Answers every request with IsHandled set to true after copying the request's sensor into
        /// the bound properties.
        /// </summary>
        internal StateResponse OnPositionSensorStateChanged(StateRequest stateRequest)
        {
            RefreshSensorProperties(stateRequest.GT2PositionSensor);

            return new StateResponse()
            {
                IsHandled = true,
            };         
        }

        #endregion
        #region Command IsCheckParametersValid
        #endregion Command IsCheckParametersValid
        #endregion

        #region public properties needed for one way databinding to view

        public int CommandPort { get; set; }
        private bool _connected;
        public bool Connected
        {
            get
            {
                return _connected;
            }
            set
            {
                // Repeated reports with identical values raise nothing: a report with Connected
                // still true leaves the view untouched.
                if (_connected != value)
                {
                    _connected = value;
                    RaisePropertyChanged("Connected");
                }
            }
        }

        private int _maxResponseTimeLimitInSeconds;
        public int MaxResponseTimeLimitInSeconds
        {
            get
            {
                return _maxResponseTimeLimitInSeconds;
            }
            set
            {
                if (_maxResponseTimeLimitInSeconds != value)
                {
                    _maxResponseTimeLimitInSeconds = value;
                    RaisePropertyChanged("MaxResponseTimeLimitInSeconds");
                }
            }
        }

        private int _connectTimeoutInSeconds;
        public int ConnectTimeoutInSeconds
        {
            get
            {
                return _connectTimeoutInSeconds;
            }
            set
            {
                if (_connectTimeoutInSeconds != value)
                {
                    _connectTimeoutInSeconds = value;
                    RaisePropertyChanged("ConnectTimeoutInSeconds");
                }
            }
        }

        private string _unitType;
        public string UnitType
        {
            get
            {
                return _unitType;
            }
            set
            {
                // Strings compare by content, so the same text in a new string instance raises
                // nothing.
                if (_unitType != value)
                {
                    _unitType = value;
                    RaisePropertyChanged("UnitType");
                }
            }
        }

        private string _unitVersion;
        public string UnitVersion
        {
            get
            {
                return _unitVersion;
            }
            set
            {
                if (_unitVersion != value)
                {
                    _unitVersion = value;
                    RaisePropertyChanged("UnitVersion");
                }
            }
        }

        private double _currentPosition;
        public double CurrentPosition
        {
            get
            {
                return _currentPosition;
            }
            set
            {
                // The double comparison is exact: replacing 1.5 with 1.5 raises nothing, while NaN
                // never equals itself, so assigning NaN raises every time.
                if (_currentPosition != value)
                {
                    _currentPosition = value;
                    RaisePropertyChanged("CurrentPosition");
                }
            }
        }

        private double _currentTouchdownPosition;
        public double CurrentTouchdownPosition
        {
            get
            {
                return _currentTouchdownPosition;
            }
            set
            {
                if (_currentTouchdownPosition != value)
                {
                    _currentTouchdownPosition = value;
                    RaisePropertyChanged("CurrentTouchdownPosition");
                }
            }
        }

        private double _maxTouchdownPosition;

        public double MaxTouchdownPosition
        {
            get
            {
                return _maxTouchdownPosition;
            }
            set
            {
                if (_maxTouchdownPosition != value)
                {
                    _maxTouchdownPosition = value;
                    RaisePropertyChanged("MaxTouchdownPosition");
                }
            }
        }

        private string _ipAddressAsString;

        public string IPAddressAsString
        {
            get
            {
                return _ipAddressAsString;
            }
            set
            {
                if (_ipAddressAsString != value)
                {
                    _ipAddressAsString = value;
                    RaisePropertyChanged("IPAddressAsString");
                }
            }
        }

        private KeyenceCommandErrorCode _lastErrorCode;
        public KeyenceCommandErrorCode LastErrorCode
        {
            get
            {
                return _lastErrorCode;
            }
            set
            {
                if (_lastErrorCode != value)
                {
                    _lastErrorCode = value;
                    RaisePropertyChanged("LastErrorCode");
                }
            }
        }

        private string _lastError;
        public string LastError
        {
            get
            {
                return _lastError;
            }
            set
            {
                if (_lastError != value)
                {
                    _lastError = value;
                    RaisePropertyChanged("LastError");
                }
            }
        }

        /// <summary>
        /// Display name and template key overriding the module base; the template is given as a
        /// plain string.
        /// </summary>
        public override string ModuleName { get; set; } = "Touchdown position sensor module";
        public override object ModuleTemplate { get; } = "ViewTouchdownPositionSensorModuleTemplate";

        public CancellationTokenSource CancellationTokenSource
        {
            get
            {
                return _cancellationTokenSource;
            }
            set
            {
                // Replacing the source here does not affect tokens already given to the service;
                // they stay tied to the previous source.
                if(_cancellationTokenSource != value)
                {
                    _cancellationTokenSource = value;
                    RaisePropertyChanged("CancellationTokenSource");
                }
            }
    }
        #endregion

    }
}
