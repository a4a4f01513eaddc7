/*
 * Central state model for one loadport connection, shared by the UI facade and the service. It
 * holds connection and readiness flags, message ids and times, the communicator to the device, and
 * one object per compartment or group that the JSON parsers update. Bool and double properties
 * raise PropertyChanged only when their value changes, so bound views refresh only on real
 * transitions. Belt, Load, Unload, Decenter, Center and PC are created with the model. PLC, Cycle,
 * E84 and StressTest start null and must be assigned before use.
 */
using System;
using System.Windows;
using System.Threading;

using WELRORA.Loadport_OHT_AGV.GroupsAndParts;

using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.Communicators.Models;

namespace WELRORA.Loadport_OHT_AGV.Models
{
    
    public sealed class Loadport : BindableBase
    {
        // #################################################################################################
        // Fields
        // #################################################################################################

        #region Private fields

        internal bool _isSafetyTriggered = false;

        /// <summary>
        /// The message ids and times are public fields, not properties, so changing them raises no
        /// PropertyChanged.
        /// </summary>
        public uint _lastMessageIdReceived = 0;

        public uint _lastMessageIdSent = 0;

        /// <summary>
        /// Starts at DateTime.MinValue until a time is stored.
        /// </summary>
        public DateTime _lastTimeMessageReceived = DateTime.MinValue;

        public DateTime _lastTimeMessageSent = DateTime.MinValue;

        public double _watchDogPeriod = 0;

        /// <summary>
        /// LoadportOHTAGVServiceUI resolves a new TCP communicator only while this is null, so an
        /// instance assigned here beforehand is reused.
        /// </summary>
        public ICommunicatorServiceBase _communicatorToDevice;

        /// <summary>
        /// Internal, so only this assembly can reach it; nothing here creates it, so it is null
        /// until assigned.
        /// </summary>
        internal EventWaitHandle _isProceedWithCarrierId;

        public Window systemSafeWizardView = null;

        /// <summary>
        /// Not created here; null until a timer is assigned.
        /// </summary>
        public Timer _watchdogTimer;

        #endregion Private fields
        #region Public Fields

        #endregion Public Fields
        // #################################################################################################
        // Properties
        // #################################################################################################

        #region Field Properties

        bool _connected;

        bool _isCarrierIdValid;

        bool _isMagazineDecentered;

        bool _isLeadframeLoaderMagazinePresented;

        bool _isMagazineUnloadedFromLeadframeLoader;

        bool _readyForLoading;

        bool _readyForUnloading;

        bool _readyForLeadframeLoaderProcessing;

        double _timeSinceLastMessageReceived;

        double _timeSinceLastMessageSent;

        #endregion Field Properties

        /// <summary>
        /// Public setters let outside code change these flags; each still notifies only on an
        /// actual change.
        /// </summary>
        public bool Connected
        {
            get => _connected;
            set
            {
                if (_connected != value)
                {
                    _connected = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsCarrierIdValid
        {
            get => _isCarrierIdValid;
            set
            {
                if (_isCarrierIdValid != value)
                {
                    _isCarrierIdValid = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsMagazineDecentered
        {
            get => _isMagazineDecentered;
            set
            {
                if (_isMagazineDecentered != value)
                {
                    _isMagazineDecentered = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsLeadframeLoaderMagazinePresented
        {
            get => _isLeadframeLoaderMagazinePresented;
            set
            {
                if (_isLeadframeLoaderMagazinePresented != value)
                {
                    _isLeadframeLoaderMagazinePresented = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsMagazineUnloadedFromLeadframeLoader
        {
            get => _isMagazineUnloadedFromLeadframeLoader;
            set
            {
                if (_isMagazineUnloadedFromLeadframeLoader != value)
                {
                    _isMagazineUnloadedFromLeadframeLoader = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// This flag and the next two are what LoadportOHTAGVServiceUI exposes through its
        /// read-only Ready properties.
        /// </summary>
        public bool ReadyForLoading
        {
            get => _readyForLoading;
            set
            {
                if (_readyForLoading != value)
                {
                    _readyForLoading = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool ReadyForUnloading
        {
            get => _readyForUnloading;
            set
            {
                if (_readyForUnloading != value)
                {
                    _readyForUnloading = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool ReadyForLeadframeLoaderProcessing
        {
            get => _readyForLeadframeLoaderProcessing;
            set
            {
                if (_readyForLeadframeLoaderProcessing != value)
                {
                    _readyForLeadframeLoaderProcessing = value;
                    RaisePropertyChanged();
                }
            }
        }

        public double TimeSinceLastMessageReceived
        {
            get => _timeSinceLastMessageReceived;
            set
            {
                if (_timeSinceLastMessageReceived != value)
                {
                    _timeSinceLastMessageReceived = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Private setter: only code inside this class may change it, unlike
        /// TimeSinceLastMessageReceived.
        /// </summary>
        public double TimeSinceLastMessageSent
        {
            get => _timeSinceLastMessageSent;
            private set
            {
                if (_timeSinceLastMessageSent != value)
                {
                    _timeSinceLastMessageSent = value;
                    RaisePropertyChanged();
                }
            }
        }
        #region Other object References

        /// <summary>
        /// No initializer, so this is null until assigned.
        /// </summary>
        public GroupPLC PLC
        {
            get;
            set;
        }

        /// <summary>
        /// Created with the model; assigning a new compartment replaces the object that bound views
        /// were observing.
        /// </summary>
        public CompartmentBelt Belt { get; set; } = new CompartmentBelt();

        /// <summary>
        /// Null until assigned. CompartmentCycle has no parameterless constructor, so it cannot be
        /// created inline without its timeout and belt-off values.
        /// </summary>
        public CompartmentCycle Cycle
        {
            get;
            set;
        }

        public CompartmentLoad Load { get; set; } = new CompartmentLoad();

        public CompartmentUnload Unload { get; set; } = new CompartmentUnload();

        public CompartmentDecenter Decenter { get; set; } = new CompartmentDecenter();

        public CompartmentCenter Center { get; set; } = new CompartmentCenter();

        public GroupPC PC { get; set; } = new GroupPC();

        /// <summary>
        /// Null until assigned, like StressTest.
        /// </summary>
        public GroupE84 E84
        {
            get;
            set;
        }

        public GroupStressTest StressTest
        {
            get;
            set;
        }
        #endregion
        // #################################################################################################
        // Constructors
        // #################################################################################################

        #region Constructors

        #endregion Constructors
        // #################################################################################################
        // Methods
        // #################################################################################################

        #region Public methods

        #endregion Public Methods
    }
}
