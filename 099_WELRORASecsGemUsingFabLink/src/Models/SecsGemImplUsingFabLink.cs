/*
 * Holds the shared state of the equipment's SECS/GEM link over FabLink as bindable properties.
 * This covers settings copied from Settings.Default at construction, connection and control state,
 * load port and carrier data, recipe and slot lists, errors and module states. Most setters store
 * a new value only when it differs and then raise PropertyChanged; some also raise a dedicated
 * event. The two carrier state setters also update a reused request object and call an optional
 * handler delegate. Internal fields and lock objects are exposed for other code in the assembly,
 * and nothing in this class takes a lock.
 */
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.CarrierManagement;
using PRIDALIN.FabLink.VFLCommunication;
using WELRORA.SecsGemDataStructures;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCTokenExportFormatter;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.SecsGemUsingFabLink.Properties;
using ComponentModel = System.ComponentModel;

namespace WELRORA.SecsGemUsingFabLink.Models
{
    public class SecsGemImplUsingFabLink :  SimpleINotifyPropertyChangedImplementation
    {

        /// <summary>
        /// Internal lock objects for other code in this assembly to lock on. Each is a distinct
        /// LockClass instance, and a lock only excludes code that locks that same object.
        /// </summary>
        internal readonly object _syncObjectLastMessageFromHost = new LockClass();
        internal readonly object _syncObjectErrors = new LockClass();
        /// <summary>
        /// These paths are fixed once at construction from Utils.BaseDir. For a base directory B
        /// they are B\SecsGem, B\Recipes\Downloaded and B\Recipes\Uploaded, and a later change to
        /// BaseDir does not move them.
        /// </summary>
        readonly string _secsGemDir = Path.Combine(Utils.BaseDir, "SecsGem");
        readonly string _downloadDirectory = Path.Combine(Utils.BaseDir, "Recipes", "Downloaded");
        readonly string _uploadDirectory = Path.Combine(Utils.BaseDir, "Recipes", "Uploaded");

        /// <summary>
        /// The switch name logTalranix is the key configuration uses to set its trace level; the
        /// description is empty.
        /// </summary>
        internal readonly TraceSwitch _tsTalranix = new("logTalranix", "");

        // Recipes
        internal string _recipeFileNameExtension = ".autom";

        // Carriers
        internal readonly String CarrierClampedLocation = "Clamped";
        internal readonly String CarrierProcessingLocation = "Buffer/CarrierProcessing";
        internal readonly String CarrierUnloadLocation = "Unload";


        /// <summary>
        /// Starts true and can be changed by other code in the assembly.
        /// </summary>
        internal bool _whenProcessFinishedUnloadAutomatically = true;

        #region  Settings
        /// <summary>
        /// Every initializer in this region reads Settings.Default once, when the instance is
        /// constructed. Later changes to the saved settings do not reach an existing instance
        /// unless the property is assigned again.
        /// </summary>
        public string BincodesIncomingMapData { get; set; } = Settings.Default.BincodesIncomingMapData;
        public bool IfOnlineRemoteRecipeStartRequiresApprovalFromHost { get; set; } = Settings.Default.IfOnlineRemoteRecipeStartRequiresApprovalFromHost;

        public bool UseUserUnitsForForce { get; set; } = Settings.Default.UseUserUnitsForForce;

        public bool MoveToUnloadAutomatically { get; set; } = Settings.Default.MoveToUnloadAutomatically;

        /// <summary>
        /// The stored setting is cast to ENExportModes, so the property holds the numeric value of
        /// a mode.
        /// </summary>
        public ENExportModes ExportMode { get; set; } = (ENExportModes)Settings.Default.ExportMode;

        /// <summary>
        /// Built at construction with two entries in fixed order, non-inspect first and inspect
        /// second, each bincode taken from settings. The setter is private, but callers can still
        /// change the list's contents in place.
        /// </summary>
        public List<BinDefinition> BinDefinitionsOutgoingMapData { get; private set; } = new List<BinDefinition>()
        {
            new BinDefinition()
            {
                Bincode = Settings.Default.BincodeNonInspect, Name = "Non-inspect bin", Description = "Skipped"
            },
            new BinDefinition()
            {
                Bincode = Settings.Default.BincodeInspect, Name = "Inspect bin", Description = "Tested (destructive)"
            }
        };



        #endregion Settings

        #region Events
        /// <summary>
        /// Each event is raised with EventArgs.Empty from a property setter below, synchronously on
        /// the thread that assigned the property.
        /// </summary>
        public event EventHandler<EventArgs>? IsConnectedStateChanged;
        public event EventHandler<EventArgs>? IsConnectionEnabledChanged;
        public event EventHandler<EventArgs>? LoadportAccessModeChanged;
        public event EventHandler<EventArgs>? LoadportAccessModeChangedByHost;
        public event EventHandler<EventArgs>? LoadportOnlineModeChanged;
        public event EventHandler<EventArgs>? IsStatusInformationChanged;
        #endregion Events

        #region Properties


        // Alarms
        private string? _alarmMessage;
        /// <summary>
        /// Most properties here follow this pattern: the value is stored and PropertyChanged raised
        /// only when the new value differs, so assigning the current value again is silent.
        /// </summary>
        public string? AlarmMessage
        {
            get
            {
                return this._alarmMessage;
            }
            set
            {
                if (this._alarmMessage != value)
                {
                    this._alarmMessage = value;
                    OnPropertyChanged(nameof(this.AlarmMessage));
                }
            }
        }


        // State

        private string? _controlState;
        /// <summary>
        /// Held as text rather than as the enum, so comparisons go through the names of
        /// ActualControlState, as in RecipeStartRequiresApprovalFromHost. A change raises
        /// PropertyChanged first, then IsStatusInformationChanged.
        /// </summary>
        public string? ControlState
        {
            get
            {
                return this._controlState;
            }
            set
            {
                if (this._controlState != value)
                {
                    this._controlState = value;
                    OnPropertyChanged(nameof(this.ControlState));

                        IsStatusInformationChanged?.Invoke(this, EventArgs.Empty);
                 
                }
            }
        }

        /// <summary>
        /// Computed on every read and never announced through PropertyChanged. It is true only when
        /// ControlState equals the exact text of ActualControlState.ONLINE_REMOTE and the setting
        /// is on. A null or any other control state gives false whatever the setting, and the text
        /// comparison is ordinal and case-sensitive.
        /// </summary>
        public bool RecipeStartRequiresApprovalFromHost
        {
            get
            {
                if (this.ControlState != ActualControlState.ONLINE_REMOTE.ToString())
                    return false;

                return IfOnlineRemoteRecipeStartRequiresApprovalFromHost;
            }
        }

        #region Substrate tracking and processingdata
       

        private string? _lotId;
        /// <summary>
        /// LotId, PPId, WaferId and SelectedRecipe only store and notify; none of them checks or
        /// derives another.
        /// </summary>
        public string? LotId
        {
            get { return _lotId; }
            set
            {
                if (_lotId != value)
                {
                    _lotId = value;
                    this.OnPropertyChanged(nameof(LotId));

                }
            }
        }

        private string? _ppId;
        public string? PPId
        {
            get { return _ppId; }
            set
            {
                if (_ppId != value)
                {
                    _ppId = value;
                    this.OnPropertyChanged(nameof(PPId));
                }
            }
        }

        private string? _waferId;
        public string? WaferId
        {
            get { return _waferId; }
            set
            {
                if (_waferId != value)
                {
                    _waferId = value;
                    this.OnPropertyChanged(nameof(WaferId));
                }
            }
        }




        private string? _selectedRecipe;
        public string? SelectedRecipe
        {
            get { return _selectedRecipe; }
            set
            {
                if (_selectedRecipe != value)
                {
                    _selectedRecipe = value;
                    this.OnPropertyChanged(nameof(SelectedRecipe));

                }
            }
        }



        #endregion

        private bool _isConnected;
        /// <summary>
        /// PropertyChanged is raised before IsConnectedStateChanged, so handlers of either already
        /// see the new value.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this._isConnected;
            }
            set
            {
                if (this._isConnected != value)
                {
                    this._isConnected = value;
                    OnPropertyChanged(nameof(this.IsConnected));
                    this.IsConnectedStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private bool _isConnectionEnabled;
        /// <summary>
        /// Unlike its neighbours, a change raises only IsConnectionEnabledChanged and no
        /// PropertyChanged, so the setter does not refresh a binding to this property.
        /// </summary>
        public bool IsConnectionEnabled
        {
            get
            {
                return this._isConnectionEnabled;
            }
            set
            {
                if (this._isConnectionEnabled != value)
                {
                    this._isConnectionEnabled = value;
                    this.IsConnectionEnabledChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private bool _isLoadingProcessCompleted;
        public bool IsLoadingProcessCompleted
        {
            get
            {
                return this._isLoadingProcessCompleted;
            }
            set
            {
                if (this._isLoadingProcessCompleted != value)
                {
                    this._isLoadingProcessCompleted = value;
                    OnPropertyChanged(nameof(this.IsLoadingProcessCompleted));
                }
            }
        }

        private bool _isLoadportOnline;
        /// <summary>
        /// A change raises PropertyChanged, then LoadportOnlineModeChanged.
        /// </summary>
        public bool IsLoadportOnline
        {
            get
            {
                return this._isLoadportOnline;
            }
            set
            {
                if (this._isLoadportOnline != value)
                {
                    this._isLoadportOnline = value;
                    OnPropertyChanged(nameof(this.IsLoadportOnline));
                    this.LoadportOnlineModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private bool _online;
        /// <summary>
        /// Online is independent of ControlState and IsLoadportOnline; setting one does not change
        /// the others.
        /// </summary>
        public bool Online
        {
            get
            {
                return this._online;
            }
            set
            {
                if (this._online != value)
                {
                    this._online = value;
                    OnPropertyChanged(nameof(this.Online));
                }
            }
        }

        private bool _processWaferManually;
        public bool ProcessWaferManually
        {
            get
            {
                return this._processWaferManually;
            }
            set
            {
                if (this._processWaferManually != value)
                {
                    this._processWaferManually = value;
                    OnPropertyChanged(nameof(this.ProcessWaferManually));
                }
            }
        }

        private string? _lastMessageFromHost;
        /// <summary>
        /// PropertyChanged is raised on every assignment, even when the text is unchanged, so a
        /// repeated identical message still notifies listeners.
        /// </summary>
        public string? LastMessageFromHost
        {
            get
            {
                return _lastMessageFromHost;
            }
            set
            {
                if (this._lastMessageFromHost != value)
                {
                    this._lastMessageFromHost = value;
                }
                this.OnPropertyChanged(nameof(this.LastMessageFromHost));
            }
        }

        /// <summary>
        /// Stored as a byte, so identifiers range from 0 to 255.
        /// </summary>
        public byte LoadPortIdentifier
        {
            get
            {
                return this._loadPortIdentifier;
            }
            set
            {
                if (this._loadPortIdentifier != value)
                {
                    this._loadPortIdentifier = value;
                    OnPropertyChanged(nameof(this.LoadPortIdentifier));
                }
            }
        }

        public byte UnloadPortIdentifier
        {
            get
            {
                return this._unloadPortIdentifier;
            }
            set
            {
                if (this._unloadPortIdentifier != value)
                {
                    this._unloadPortIdentifier = value;
                    OnPropertyChanged(nameof(this.UnloadPortIdentifier));
                }
            }
        }


        public string? CarrierIdentifier
        {
            get
            {
                return this._carrierIdentifier;
            }
            set
            {
                if (this._carrierIdentifier != value)
                {
                    this._carrierIdentifier = value;
                    OnPropertyChanged(nameof(this.CarrierIdentifier));

                }
            }
        }

        public string? UnloadPortCarrierIdentifier
        {
            get
            {
                return this._unloadPortCarrierIdentifier;
            }
            set
            {
                if (this._unloadPortCarrierIdentifier != value)
                {
                    this._unloadPortCarrierIdentifier = value;
                    OnPropertyChanged(nameof(this.UnloadPortCarrierIdentifier));
                }
            }
        }

        /// <summary>
        /// A plain int with no range check; zero or negative values are stored as given.
        /// </summary>
        public int MagazineSlotCount
        {
            get
            {
                return this._magazineSlotCount;
            }
            set
            {
                if (this._magazineSlotCount != value)
                {
                    this._magazineSlotCount = value;
                    OnPropertyChanged(nameof(this.MagazineSlotCount));
                }
            }
        }

        private string? _sendCustomMessageToHost;
        public string? SendCustomMessageToHost
        {
            get { return this._sendCustomMessageToHost; }
            set
            {
                if (this._sendCustomMessageToHost != value)
                {
                    this._sendCustomMessageToHost = value;
                    OnPropertyChanged(nameof(this.SendCustomMessageToHost));
                }
            }
        }


        /// <summary>
        /// Only assignments of true have any effect. Each one stores true and raises
        /// PropertyChanged and LoadportAccessModeChangedByHost, even when the value is already
        /// true. Assigning false is ignored, so through this setter the flag never returns to
        /// false.
        /// </summary>
        public bool IsLoadportAccessModeChangedByHost
        {
            get
            {
                return this._isLoadportAccessModeChangedByHost;
            }
            set
            {
                if (value)
                {
                    this._isLoadportAccessModeChangedByHost = value;
                    OnPropertyChanged(nameof(this.IsLoadportAccessModeChangedByHost));
                    this.LoadportAccessModeChangedByHost?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A change raises PropertyChanged, then LoadportAccessModeChanged; neither touches
        /// IsLoadportAccessModeChangedByHost.
        /// </summary>
        public LoadPortAccessMode LoadportAccessMode
        {
            get
            {
                return this._loadportAccessMode;
            }
            set
            {
                if (this._loadportAccessMode != value)
                {
                    this._loadportAccessMode = value;
                    OnPropertyChanged(nameof(this.LoadportAccessMode));
                    this.LoadportAccessModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }


        public ProcessState ProcessState
        {
            get
            {
                return this._processState;
            }
            set
            {
                if (this._processState != value)
                {
                    this._processState = value;
                    OnPropertyChanged(nameof(this.ProcessState));
                }
            }
        }

        /// <summary>
        /// On a change, the new state is copied into CurrentCarrierManagementStateRequest,
        /// PropertyChanged is raised, and then the handler, if set, is called with that request.
        /// For example, moving from Clamped to CarrierIdRead sets the request's State to
        /// CarrierIdRead before the call. The same request instance is passed every time, so a
        /// handler that keeps it sees later states too; assigning the current state again calls
        /// nothing.
        /// </summary>
        public CarrierManagementState CurrentCarrierManagementState
        {
            get
            {
                return this._currentCarrierManagementState;
            }
            set
            {
                if (this._currentCarrierManagementState != value)
                {
                    _currentCarrierManagementState = value;

                    CurrentCarrierManagementStateRequest.State = value;
                    OnPropertyChanged(nameof(CurrentCarrierManagementState));
                    this._currentCarrierManagementStateHandler?.Invoke(CurrentCarrierManagementStateRequest);
                }
            }
        }

        /// <summary>
        /// Reused for every handler call; replacing it changes which instance the next call
        /// receives.
        /// </summary>
        public CurrentCarrierManagementStateRequest CurrentCarrierManagementStateRequest { get; set; } = new CurrentCarrierManagementStateRequest();

        /// <summary>
        /// Optional callback run synchronously inside the state setter; when it is null, state
        /// changes only notify. Derived classes and code in this assembly can set it.
        /// </summary>
        protected internal Func<CurrentCarrierManagementStateRequest, CurrentCarrierManagementStateResponse>? _currentCarrierManagementStateHandler;

        /// <summary>
        /// Same sequence as the carrier state: store, copy into CurrentCarrierSlotMapStateRequest,
        /// notify, then call the slot map handler if one is set.
        /// </summary>
        public CarrierManagementSlotMapState CurrentCarrierSlotMapState
        {
            get
            {
                return this._currentCarrierSlotMapState;
            }
            set
            {
                if (this._currentCarrierSlotMapState != value)
                {
                    _currentCarrierSlotMapState = value;
                    CurrentCarrierSlotMapStateRequest.State = value;
                    OnPropertyChanged(nameof(CurrentCarrierSlotMapState));
                    this._currentCarrierSlotMapStateHandler?.Invoke(CurrentCarrierSlotMapStateRequest);
                }
            }
        }

        public CurrentCarrierSlotMapStateRequest CurrentCarrierSlotMapStateRequest { get; set; } = new CurrentCarrierSlotMapStateRequest();

        protected internal Func<CurrentCarrierSlotMapStateRequest, CurrentCarrierSlotMapStateResponse>? _currentCarrierSlotMapStateHandler;

        /// <summary>
        /// Stores the reference only and, unlike most properties, raises no PropertyChanged.
        /// </summary>
        public IPersistentStorage? PersistentStorage
        {
            get { return _persistentStorage; }
            set
            {
                if (this._persistentStorage != value)
                {
                    this._persistentStorage = value;
                }
            }
        }


        private List<Recipe>? _recipes;
        /// <summary>
        /// Like the other collection properties here, the setter compares references, so adding to
        /// or removing from the same list raises nothing. Assign a new list to notify.
        /// </summary>
        public List<Recipe>? Recipes
        {
            get { return _recipes; }
            set
            {
                if (this._recipes != value)
                {
                    this._recipes = value;
                    OnPropertyChanged(nameof(Recipes));
                }
            }
        }

        private List<string>? _recipeList;
        public List<string>? RecipeList
        {
            get { return _recipeList; }
            set
            {
                if (this._recipeList != value)
                {
                    this._recipeList = value;
                    OnPropertyChanged(nameof(RecipeList));
                }
            }
        }



        private List<string>? _slotList;
        public List<string>? SlotList
        {
            get { return _slotList; }
            set
            {
                if (this._slotList != value)
                {
                    this._slotList = value;
                    OnPropertyChanged(nameof(SlotList));
                }
            }
        }

        private List<int>? _slotNumberList;
        public List<int>? SlotNumberList
        {
            get { return _slotNumberList; }
            set
            {
                if (this._slotNumberList != value)
                {
                    this._slotNumberList = value;
                    OnPropertyChanged(nameof(SlotNumberList));
                }
            }
        }

        private ObservableCollection<SecsGemReportableError>? _errors;
        /// <summary>
        /// An ObservableCollection, so changes to its items notify through the collection itself;
        /// the property notifies only when a different collection is assigned. It is null until
        /// assigned.
        /// </summary>
        public ObservableCollection<SecsGemReportableError>? Errors
        {
            get { return _errors; }
            set
            {
                if (this._errors != value)
                {
                    this._errors = value;
                    OnPropertyChanged(nameof(this.Errors));
                }
            }
        }

        private Dictionary<EPTTrackerModule, EPTTrackerModuleState>? _eptTrackerModuleStateList;
        /// <summary>
        /// Null until assigned; a module missing from the dictionary simply has no state entry.
        /// </summary>
        public Dictionary<EPTTrackerModule, EPTTrackerModuleState>? EptTrackerModuleStateList
        {
            get { return _eptTrackerModuleStateList; }
            set
            {
                if (this._eptTrackerModuleStateList != value)
                {
                    this._eptTrackerModuleStateList = value;
                    OnPropertyChanged(nameof(EptTrackerModuleStateList));
                }
            }
        }


        #endregion Properties

        #region Fields

        /// <summary>
        /// Plain internal fields shared with other code in the assembly; writing them raises no
        /// notification.
        /// </summary>
        internal bool _applyVacuumToWorkholderBeforePinsAreDown;
        internal bool initialized;
        internal bool IsConnectionEnabledChangedByHost;
        internal bool _enableSecsGemLogging;
        internal SPCTokenFormatter? _formatter;
        internal bool _dropPersistence;
        internal bool _exportImagePath;
        internal string? _hostName;
        internal int _hostPortNumber;
        internal string? _ipAddress;
        internal string? _persistentStorageFolderPath;
        internal int _portNumber;
        /// <summary>
        /// Unsigned, so it cannot go below zero; at uint.MaxValue an increment in an unchecked
        /// context wraps to 0.
        /// </summary>
        internal uint _processedCount;
        internal short _terminalId;
        private string? _carrierIdentifier;
        private string? _unloadPortCarrierIdentifier;
        private bool _isLoadportAccessModeChangedByHost;
        private LoadPortAccessMode _loadportAccessMode;
        private byte _loadPortIdentifier;
        private byte _unloadPortIdentifier;
        private int _magazineSlotCount;
        private ProcessState _processState;

        /// <summary>
        /// Starts at int.MaxValue, 2147483647, the largest int.
        /// </summary>
        internal int _maxNrOfElementsToTest = int.MaxValue;
        /// <summary>
        /// Both start at their enum's first member, Empty and NotRead. Because the setters act only
        /// on change, assigning Empty or NotRead to a fresh instance neither notifies nor calls the
        /// handler.
        /// </summary>
        private CarrierManagementState _currentCarrierManagementState;
        private CarrierManagementSlotMapState _currentCarrierSlotMapState;

        private IPersistentStorage? _persistentStorage;
        /// <summary>
        /// Unnamed (int, string) pairs. Tuple element names do not affect type identity, so
        /// TupleListExtensions.TryGetValue, which takes (int Key, string Value), applies to this
        /// list directly.
        /// </summary>
        private List<(int, string)>? _hostSubstrateIdentifiersPerSlot;
        private Dictionary<string, string>? _recipeMetaData;
        internal IRemotelyControllableBondTester? _bondTester;
        internal IRemoteOnline? _remoteOnline;

        /// <summary>
        /// Empty private type whose only use is to create the lock objects; its instances are
        /// stored as object.
        /// </summary>
        private class LockClass { }
        #endregion Fields


        #region Properties

        /// <summary>
        /// The setter compares references, so editing the list in place does not notify.
        /// </summary>
        public List<(int, string)>? HostSubstrateIdentifiersPerSlot
        {
            get { return _hostSubstrateIdentifiersPerSlot; }
            set
            {
                if (_hostSubstrateIdentifiersPerSlot != value)
                {
                    _hostSubstrateIdentifiersPerSlot = value;
                    OnPropertyChanged(nameof(HostSubstrateIdentifiersPerSlot));
                }
            }
        }




        /// <summary>
        /// Null until assigned; replacing the dictionary notifies, but changing its entries in
        /// place does not.
        /// </summary>
        public Dictionary<string, string>? RecipeMetaData
        {
            get { return _recipeMetaData; }
            set
            {
                if (this._recipeMetaData != value)
                {
                    this._recipeMetaData = value;
                    OnPropertyChanged(nameof(RecipeMetaData));
                }
            }
        }

        #endregion Properties
    }
}
