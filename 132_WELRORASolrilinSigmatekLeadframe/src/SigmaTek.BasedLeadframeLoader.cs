/*
 * Drives a SigmaTek-controlled leadframe magazine loader that serves a bond tester. It loads and
 * unloads carriers and magazines, moves single leadframes between magazine slots and the tester,
 * and keeps the leadframe, magazine and handling parameter sets that it writes into the loader's
 * recipe variables. Commands reach the PLC through SendLoaderCommand, which resets alarms,
 * requires a running system and uses a CommandBusy handshake. PLC values come back through
 * RefreshListCallback and ParseIncomingmessage into mirrored controller objects, and the wait
 * loops poll those objects. When a FabLink SECS/GEM service is registered and the tester is online
 * remote, carrier and substrate steps are also reported to the host, and the slot map waits for
 * the host's verification callback. Initialize must run before any command, because it builds the
 * server and refresh lists and puts the PLC under external control.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.LeadframeDatastructures;
using WELRORA.LeadframeLoadingAlgorithmService.ServiceUI;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Solrilin.Sigmatek.LeadframeLoader.Properties;
using WELRORA.CoreCondorSigma;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    public partial class SigmaTekBasedLeadframeLoader : SigmaTekBase, ILeadframeLoaderMef, ILeadframeLoader, ILoader, IPeripheral, ISupportsSanityCheck, ISupportsReportConfiguration, ISupportsGetOverView, ILaunchableAssemblyBase, IAbortable, IXmlSerializable, IMustBeHomed, ILaunchableAssembly, ISupportsBackup, ISavesConfigurationExternally, IBackup, IRestore
    {
        /// <summary>
        /// Created fresh by ReadSlotsWithSlotSensor before each slot map is sent, and set by
        /// OnCurrentCarrierSlotMapStateChanged when the host reports VerificationOk; the reading
        /// thread waits up to 60 s on it.
        /// </summary>
        private EventWaitHandle _isSlotMapVerified;
        /// <summary>
        /// Slot map for the host, refilled on every slot read: one entry per slot from 1 to
        /// NrOfSlots. An entry holds "SlotNN" when the PLC occupancy mask names that slot and an
        /// empty string when it does not.
        /// </summary>
        private List<string> _slotList = new List<string>();
        /// <summary>
        /// Read-only and true, so Initialize runs the reset, stop, external-control and start
        /// sequence on every call.
        /// </summary>
        private readonly bool _externallyControlledOnStartup = true;
        /// <summary>
        /// Reentrancy guard for CommonPartCheckStateForLoadingUnloadingInfeedDischarge. While it is
        /// true, a second entry throws "Busy initializing" instead of pressing start again, and the
        /// method's finally block clears it.
        /// </summary>
        private bool inCommonPartCheckStateForLoadingUnloadingInfeedDischarge = false;
        /// <summary>
        /// Kept from the last LoadSubstrate call, so that UnloadSubstrate reports substrate moves
        /// to the host only for substrates loaded with an ID.
        /// </summary>
        private bool _isSubstrateIdRequired;
        private CoreCondorSigma.CoreCondorSigma _bondTester;
        private LeadframeParameters _leadframeParameters;
        /// <summary>
        /// Poll interval in milliseconds while ReadSlotsWithSlotSensor waits for the z axis to
        /// reach Ss_Ready.
        /// </summary>
        private const int TraceDelayMilliseconds = 100;
        private ILeadframeParameters _leadframeParametersMachineIsSetupFor;
        private IMagazineParameters _magazineParametersMachineIsSetupFor;
        private IParametersForHandlingLeadframes _leadframeParametersForHandling;
        private ParametersForHandlingLeadframes _parametersForHandlingLeadframes;
        private ObservableCollection<LeadframeParameters> _leadframes;
        private ObservableCollection<MagazineParameters> _magazines;
        /// <summary>
        /// Layout handed to every server's Parse and to InitializeAllServers: the name left-aligned
        /// in 41 columns, then " : " and the value.
        /// </summary>
        private const string Format = "{0,-41} : {1}";
        /// <summary>
        /// Passed to the base Initialize together with the PLC_Info server name and
        /// "LeadframeLoader".
        /// </summary>
        private const string ExpectedApplicationName = "170703_SlotMagLoader_Class";
        /// <summary>
        /// Root element name that WriteXml writes and ReadXml steps over.
        /// </summary>
        private const string elementRoot = "SigmaTekBasedLeadframeLoader";
        /// <summary>
        /// Lets Dispose run its body only once, even if it is called repeatedly.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Gets or sets the maximum time to wait for the machine to go to a particular.
        /// The slot location is determined by an index parameter
        /// </summary>
        public double MaxTimeGoToSlotNr { get; set; } = 30; // [s]
                                                            /// <summary>
                                                            /// Gets or sets the maximum ime to wait for leadframe loader to move a leadframe from the loader to the tester's stack station
                                                            /// </summary>
        public double MaxTimeLeadframeFromLoaderToTester { get; set; } = 30; // [s]
                                                                             /// <summary>
                                                                             /// Gets or sets the maximum time to wait for leadframeloader to move a leadframe from the tester's stack station to the loader
                                                                             /// </summary>
        public double MaxTimeLeadframeFromTesterToLoader { get; set; } = 30; // [s]
                                                                             /// <summary>
                                                                             /// Gets or sets the maximum time to wait for the machine to read the slots
                                                                             /// </summary>
        public double MaxTimeReadToSlots { get; set; } = 30; // [s]
                                                             /// <summary>
                                                             /// Gets or sets a flag which indicates whether or not the leadframe width is adjustable
                                                             /// </summary>
        public bool IsAdjustable { get { return UseAdjustMotors; } }
        /// <summary>
        /// Gets or sets a flag which indicates whether or not the machine is manipulatable
        /// </summary>
        public bool IsOnline { get { return Connected; } }
        /// <summary>
        /// Gets or sets a flag which indicates whether or not a leadframe has been loaded
        /// </summary>
        public bool LeadframeLoaded { get { return _leadframeLoadingAlgorithm.LeadframeLoaded; } }
        /// <summary>
        /// Gets or sets a flag which indicates whether or not the leadframe loader is ready for loading
        /// </summary>
        public bool ReadyForLoading { get { return !MagazinePresent(); } }
        /// <summary>
        /// Gets or sets the user control status bar
        /// </summary>
        public UIElement UserControlStatusBar { get { return new UserControlStatusBar(this); } }
        /// <summary>
        /// Gets or sets the leadframe parameter configurations with which the leadframe loader is currently tuned for
        /// </summary>
        public ILeadframeParameters LeadframeParametersMachineIsSetupFor
        {
            get
            {
                return _leadframeParametersMachineIsSetupFor;
            }
            private set
            {
                // The private setter is used by AddLeadframeParameter, SetLeadframeParameters,
                // EditLeadframeParameter and SendMagazineParameters. The reference comparison
                // keeps PropertyChanged from firing when the same object is assigned again. A null
                // value makes LoadCarrier, LoadSubstrate and the element and slot counters throw
                // NoLeadframeTypeSelectedException.
                if (_leadframeParametersMachineIsSetupFor != value)
                {
                    _leadframeParametersMachineIsSetupFor = value;
                    this.OnPropertyChanged(nameof(LeadframeParametersMachineIsSetupFor));
                }
            }
        }
        /// <summary>
        /// Gets or sets the magazine parameter configurations with which the leadframe loader is currently tuned for
        /// </summary>
        public IMagazineParameters MagazineParametersMachineIsSetupFor
        {
            get
            {
                return this._magazineParametersMachineIsSetupFor;
            }
            private set
            {
                // Set by AddMagazineParameter, EditMagazineParameter and SendMagazineParameters.
                // ReadSlotsWithSlotSensor takes its slot count from here, so a magazine must be
                // selected before slots are read.
                if (this._magazineParametersMachineIsSetupFor != value)
                {
                    this._magazineParametersMachineIsSetupFor = value;
                    this.OnPropertyChanged(nameof(MagazineParametersMachineIsSetupFor));
                }
            }
        }

        /// <summary>
        /// Gets or sets the leadframe parameter configurations for handling leadframes
        /// </summary>
        public IParametersForHandlingLeadframes LeadframeParametersForHandling
        {
            get
            {
                return this._leadframeParametersForHandling;
            }
            set
            {
                // InitLeadframeDataStructures and EditParametersForHandlingLeadframes assign this
                // the same object as ParametersForHandlingLeadframes, so the two properties
                // normally refer to one instance.
                if (this._leadframeParametersForHandling != value)
                {
                    this._leadframeParametersForHandling = value;
                    this.OnPropertyChanged(nameof(LeadframeParametersForHandling));
                }
            }
        }
        /// <summary>
        /// Gets or sets the parameter configurations for handling leadframes
        /// </summary>
        public ParametersForHandlingLeadframes ParametersForHandlingLeadframes
        {
            get
            {
                return this._parametersForHandlingLeadframes;
            }
            set
            {
                // The concrete handling parameters that LoadSubstrate and UnloadSubstrate pass to
                // the loading algorithm.
                if (this._parametersForHandlingLeadframes != value)
                {
                    this._parametersForHandlingLeadframes = value;
                    this.OnPropertyChanged(nameof(ParametersForHandlingLeadframes));
                }
            }
        }
        /// <summary>
        /// Gets or sets a parameter for an observable collection of leadframe parameter configurations
        /// </summary>
        public ObservableCollection<LeadframeParameters> Leadframes
        {
            get
            {
                return this._leadframes;
            }
            set
            {
                // The whole collection is replaced only by InitLeadframeDataStructures. Add,
                // remove and edit change the existing collection in place, so bound views see
                // those item changes without this setter firing.
                if (this._leadframes != value)
                {
                    this._leadframes = value;
                    this.OnPropertyChanged(nameof(Leadframes));
                }
            }
        }
        /// <summary>
        /// Gets or sets a parameter for an observable collection of magazine parameter configurations
        /// </summary>
        public ObservableCollection<MagazineParameters> Magazines
        {
            get
            {
                return this._magazines;
            }
            set
            {
                // Replaced as a whole by InitLeadframeDataStructures; the add, remove and edit
                // methods change the existing collection in place, and LookupMagazineParameters
                // throws while it is null.
                if (this._magazines != value)
                {
                    this._magazines = value;
                    this.OnPropertyChanged(nameof(Magazines));
                }
            }
        }

        /// <summary>
        /// Assigned in InitializeLeadframeLoader. It performs the per-slot Load and Unload, answers
        /// LeadframeLoaded and prepares the equipment in CheckSelectedLeadframe.
        /// </summary>
        ILeadframeLoadingAlgorithmServiceUi _leadframeLoadingAlgorithm;
        /// <summary>
        /// Taken from the bond tester. When it is null, LoadCarrier skips every loadport step and
        /// UnloadCarrier discharges the magazine directly.
        /// </summary>
        ILoadport _loadport;
        /// <summary>
        /// Null until InitializeSecsGemUsingFablinkServiceUi receives a matching object. Every host
        /// report in this class first checks it for null and also requires the tester's
        /// OnlineRemote flag.
        /// </summary>
        ISecsGemUsingFablinkServiceUI _secsGemUsingFablinkServiceUi;
        /// <summary>
        /// File name that BackupConfigToDirectory gives to the XML serialization of this loader
        /// inside the backup directory.
        /// </summary>
        internal const string DefaultFileLeadframeLoaderConfig = "leadframeloaderConfig.llc";

        /// <summary>
        /// Initialize ILeadframeLoaderMef
        /// </summary>
        /// <param name="bondTester"></param>
        /// <param name="leadframeLoadingAlgorithm"></param>
        public void InitializeLeadframeLoader(object bondTester, object leadframeLoadingAlgorithm)
        {
            // bondTester must be a CoreCondorSigma: for any other type the as-cast gives null, and
            // reading Loadport on the next line then throws.
            _bondTester = bondTester as CoreCondorSigma.CoreCondorSigma;
            // Read once here. A null Loadport selects the paths that run without a loadport in
            // LoadCarrier and UnloadCarrier.
            _loadport = _bondTester.Loadport;
            // Later calls use this field without a null check, so the object passed in must
            // implement ILeadframeLoadingAlgorithmServiceUi.
            _leadframeLoadingAlgorithm = leadframeLoadingAlgorithm as ILeadframeLoadingAlgorithmServiceUi;
        }

        /// <summary>
        /// Initialize ISecsGemUsingFablinkServiceUI
        /// </summary>
        /// <param name="secsGemUsingFablinkServiceUI"></param>
        public void InitializeSecsGemUsingFablinkServiceUi(object secsGemUsingFablinkServiceUI)
        {
            // An object of another type leaves the field null, and host reporting then stays
            // disabled for the whole class.
            _secsGemUsingFablinkServiceUi = secsGemUsingFablinkServiceUI as ISecsGemUsingFablinkServiceUI;

            // The host calls back through this registration whenever the slot map state of the
            // current carrier changes; the null-conditional skips registration when no service was
            // given.
            _secsGemUsingFablinkServiceUi?.RegisterCurrentCarrierSlotMapState(OnCurrentCarrierSlotMapStateChanged);
        }

        private CurrentCarrierSlotMapStateResponse OnCurrentCarrierSlotMapStateChanged(CurrentCarrierSlotMapStateRequest currentCarrierSlotMapStateRequest)
        {
            // Only VerificationOk releases the thread waiting in ReadSlotsWithSlotSensor. Failed,
            // skipped and not-verified states leave the handle unset, so that wait runs into its
            // 60 s timeout and throws.
            switch (currentCarrierSlotMapStateRequest.State)
            {
                case CarrierManagementSlotMapState.VerificationOk:
                    _isSlotMapVerified.Set();
                    break;
                case CarrierManagementSlotMapState.VerificationFailed:
                    break;
                case CarrierManagementSlotMapState.VerificationSkipped:
                    break;
                case CarrierManagementSlotMapState.VerificationErrorNotVerified:
                    break;
            }

            // Every state, handled or not, gets an empty response.
            return new CurrentCarrierSlotMapStateResponse();
        }

        /// <summary>
        /// Load a new carrier
        /// </summary>
        public void LoadCarrier(CancellationToken cancellationToken)
        {
            // Preconditions come before anything moves: the loadport (when present) is ready, no
            // magazine is inside the loader (ReadyForLoading is the negation of MagazinePresent),
            // and a leadframe type is selected.
            if (_loadport != null)
            {
                if (!_loadport.ReadyForLoading)
                {
                    throw new LeadframeLoaderException("Loadport is not ready for loading", ApplicationErrors.LoadportNotReadForLoading);
                }
            }

            if (!ReadyForLoading)
            {
                throw new LeadframeLoaderException("Leadframe loader is not ready for loading", ApplicationErrors.LeadframeLoaderNotReadForLoading);
            }

            if (LeadframeParametersMachineIsSetupFor == null)
            {
                throw new NoLeadframeTypeSelectedException();
            }

            // Cleared at the end, and also in the infeed catch before rethrowing. An exception
            // from the host busy report or from the loadport steps below leaves it set.
            _bondTester.MachineBusy = true;

            if ((_secsGemUsingFablinkServiceUi != null) && (_bondTester.OnlineRemote))
            {
                // A failed busy report is only shown as progress and does not stop loading.
                // GetAwaiter().GetResult() blocks this thread and rethrows the task's own
                // exception rather than an AggregateException.
                if (!_secsGemUsingFablinkServiceUi.ChangeModuleStatusBusyAsync(EPTTrackerModule.LoadingModuleEPTTracker, nameof(LoadCarrier), EPTTrackerModuleTaskType.Process, cancellationToken).GetAwaiter().GetResult())
                {
                    Utils.ReportProgress("An error occurred while changing loading module busy status !");
                }
            }

            if (_loadport != null)
            {
                // The loadport cycle runs first. Afterwards it must report
                // ReadyForLeadframeLoaderProcessing, otherwise loading stops before the magazine
                // is fed in.
                _loadport.Load(cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                if (!_loadport.ReadyForLeadframeLoaderProcessing)
                {
                    throw new LeadframeLoaderException("An error occured during the loadport life cycle !", ApplicationErrors.LoadportNotReadForLoading);
                }
            }
            try
            {
                // Infeed also reads the slots and, when online remote, runs the host slot-map
                // verification, so a rejected slot map ends up in the catch below.
                InfeedMagazine(cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                if ((_secsGemUsingFablinkServiceUi != null) && (_bondTester.OnlineRemote))
                {
                    // Only after a successful infeed does the host receive the design type, taken
                    // from the selected leadframe's name, and the material-received report.
                    _secsGemUsingFablinkServiceUi.SecsGemUsingFablinkWaferLoaderRemoteHostService.SetMaterialDesignType(LeadframeParametersMachineIsSetupFor.Name);
                    _secsGemUsingFablinkServiceUi.SecsGemUsingFablinkWaferLoaderRemoteHostService.ReportMaterialReceived();
                }
            }
            catch (Exception ex)
            {
                // UnloadCarrier clears this flag at its end, so it stays true only when the unload
                // below throws as well.
                IsErrorOccured = true;
                Utils.ReportProgress("An error occured during the leadframe loader's infeed magazine life cycle !");
                Utils.ReportError(new LeadframeLoaderException("An error occured during the leadframe loader's infeed magazine life cycle ! Error : " + ex.Message, ApplicationErrors.LeadframeSlotNumberNotValid));
                // A failed infeed is reported and rethrown, after the carrier is unloaded again so
                // that the loadport does not keep a half-loaded magazine.
                UnloadCarrier(cancellationToken);
                _bondTester.MachineBusy = false;
                throw;
            }

            _bondTester.MachineBusy = false;
        }

        /// <summary>
        /// Load a substrate from a particular slot
        /// </summary>
        /// <param name="slotNr">
        /// The slot which contains a substrate
        /// </param>
        /// <param name="stripIdRequired">
        /// Id 
        /// </param>
		public string LoadSubstrate(int slotNr, bool stripIdRequired, CancellationToken cancellationToken)
		{
            // The slot number and ID flag are logged first, so rejected calls also appear in the
            // log.
            Utils45.LogFunctionCall($"{nameof(slotNr)}: {slotNr}, {nameof(stripIdRequired)}: {stripIdRequired}", nameof(LoadSubstrate));

            // Stored before validation, so a call rejected below still decides whether the next
            // UnloadSubstrate reports substrate moves to the host.
            _isSubstrateIdRequired = stripIdRequired;

			// Slot numbers start at 1. Zero and negative values are rejected here; no upper bound
			// against the magazine's slot count is checked in this method.
			if (slotNr <= 0)
			{
				throw new LeadframeLoaderException(string.Format("slot number {0} is not a valid slot number for a leadframe in a magazine", slotNr), ApplicationErrors.LeadframeSlotNumberNotValid);
			}

			if (LeadframeParametersMachineIsSetupFor == null)
			{
				throw new NoLeadframeTypeSelectedException();
			}


			// Every substrate load, not only the first one of a carrier, tells the host that
			// carrier processing has started; a false answer aborts before any movement.
			if ((_secsGemUsingFablinkServiceUi != null) && (_bondTester.OnlineRemote))
			{
				if (!_secsGemUsingFablinkServiceUi.CarrierProcessingStartedAsync().GetAwaiter().GetResult())
				{
					throw new Exception("Carrier processing state could not change correctly!");
				}
			}

			// The magazine is found through LeadframeParametersMachineIsSetupFor, whichever way it was set.
			IMagazineParameters magazineParameters = LookupMagazineParameters(LeadframeParametersMachineIsSetupFor.NameAssociatedMagazineParameters);
			// The algorithm receives the slot, the selected leadframe and its magazine, and the
			// handling parameters, and returns the substrate ID. The returned ID is used only when
			// stripIdRequired is true.
			string substrateId = _leadframeLoadingAlgorithm.Load(slotNr, LeadframeParametersMachineIsSetupFor, magazineParameters, ParametersForHandlingLeadframes, _isSubstrateIdRequired, cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();
            
            // Substrate map data is requested from the host only when an ID was read and the host
            // connection is online remote.
            if (_isSubstrateIdRequired)
            {
                if ((_secsGemUsingFablinkServiceUi != null) && (_bondTester.OnlineRemote))
				{
					_secsGemUsingFablinkServiceUi.GetSubstrateMapData(substrateId);
				}
			}

			return substrateId;
		}


        /// <summary>
        /// Unload the carrier
        /// </summary>
		public void UnloadCarrier(CancellationToken cancellationToken)
		{
			// Logged with this instance so the unload can be traced alongside the matching load.
			Utils45.LogFunctionCall(this, nameof(UnloadCarrier));

			// Host sequence before any movement: carrier processing finished (a false answer
			// throws), unloading module busy (failure only reported), then material removed.
			if ((_secsGemUsingFablinkServiceUi != null) && (_bondTester.OnlineRemote))
			{
				if (!_secsGemUsingFablinkServiceUi.CarrierProcessingFinishedAsync().GetAwaiter().GetResult())
				{
					throw new Exception("An error occurred while proccessing carrier finished !");
				}

				if (!_secsGemUsingFablinkServiceUi.ChangeModuleStatusBusyAsync(EPTTrackerModule.UnloadingModuleEPTTracker, nameof(UnloadCarrier), EPTTrackerModuleTaskType.Process, cancellationToken).GetAwaiter().GetResult())
				{
					Utils.ReportProgress("An error occurred while changing unloading module busy status !");
				}

				_secsGemUsingFablinkServiceUi.SecsGemUsingFablinkWaferLoaderRemoteHostService?.ReportMaterialRemoved();
			}

			// Without a loadport, only the magazine is discharged. With one, the combined method
			// discharges and then unloads the loadport.
			if (_loadport == null)
			{
				DischargeMagazine(cancellationToken);
			}
			else
			{
				UnloadCarrierLeadframeLoaderAndLoadPort(cancellationToken);
			}

			// Both the loading and the unloading module are set idle, so the loading module that
			// LoadCarrier marked busy is released here.
			if ((_secsGemUsingFablinkServiceUi != null) && (_bondTester.OnlineRemote))
			{
				if (!_secsGemUsingFablinkServiceUi.ChangeModuleStatusIdleAsync(EPTTrackerModule.LoadingModuleEPTTracker, cancellationToken).GetAwaiter().GetResult())
				{
					Utils.ReportProgress("An error occurred while changing loading module idle status !");
				}

				if (!_secsGemUsingFablinkServiceUi.ChangeModuleStatusIdleAsync(EPTTrackerModule.UnloadingModuleEPTTracker, cancellationToken).GetAwaiter().GetResult())
				{
					Utils.ReportProgress("An error occurred while changing unloading module idle status !");
				}
			}

			// Reached only when every step above succeeded; it clears the flag that a failed
			// LoadCarrier set.
			IsErrorOccured = false;
		}

		/// <summary>
		/// Unload Carrier Leadframe Loader And LoadPort
		/// </summary>
		internal void UnloadCarrierLeadframeLoaderAndLoadPort(CancellationToken cancellationToken)
		{
			// Logged as a background task start so the discharge and loadport unload can be
			// followed in the log.
			Utils45.LogStartBackgroundTask("Leadframeloader starts unloading just before unloading loadport", "UnloadCarrierLeadframeLoaderAndLoadPort");

			// Checked before the discharge, so a loadport that is not ready leaves the magazine in
			// the loader.
			if (!_loadport.ReadyForUnloading)
			{
				throw new LeadframeLoaderException("Loadport is not ready for unloading", ApplicationErrors.LoadportNotReadForUnloading);
			}

			try
			{
				// The task is awaited, so its exceptions reach this catch and stop the loadport
				// from unloading.
				Task.Run(() =>
				{
					DischargeMagazine(cancellationToken);
					cancellationToken.ThrowIfCancellationRequested();
				}).GetAwaiter().GetResult();
			}
			catch (Exception ex)
			{
				// The exception is reported and rethrown, so UnloadCarrier stops and its idle
				// reports are skipped.
				Utils.HandleException(ex);
				throw;
			}

			// Nothing shown ever sets this handle, so the wait always lasts the full 5 s and the
			// loadport is unloaded afterwards. The discharge above has finished by then.
			EventWaitHandle isUnloadMagazineStartsAllowedHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
			if (!isUnloadMagazineStartsAllowedHandle.WaitOne(TimeSpan.FromSeconds(5)))
			{
				_loadport?.Unload(cancellationToken);
				cancellationToken.ThrowIfCancellationRequested();

				// The handle is local and the reset happens only in the branch that unloaded, so
				// each call starts from a fresh unset handle.
				isUnloadMagazineStartsAllowedHandle.Reset();
			}
		}


		/// <summary>
		/// Unload a substrate
		/// </summary>
		/// <returns>
		/// true when WaferLoader is ready for next substrate load
		/// </returns>
		public bool UnloadSubstrate(CancellationToken cancellationToken)
		{
			// The equipment-to-equipment move is reported only for substrates loaded with an ID.
			// CancellationToken.None keeps this host call from being cancelled by the caller's
			// token.
			if ((_secsGemUsingFablinkServiceUi != null) && (_bondTester.OnlineRemote) && (_isSubstrateIdRequired))
			{
				if (!_secsGemUsingFablinkServiceUi.SubstrateMovesFromEquipmentToEquipmentAsync(CancellationToken.None).GetAwaiter().GetResult())
				{
					throw new Exception("An error occurred while changing the substrate processed state !");
				}
			}

			// The algorithm's result is returned unchanged, telling the caller whether the loader
			// is ready for the next substrate load.
			bool unloadSubstrateResult = _leadframeLoadingAlgorithm.Unload(LeadframeParametersMachineIsSetupFor, this.ParametersForHandlingLeadframes, cancellationToken);

			if ((_secsGemUsingFablinkServiceUi != null) && (_bondTester.OnlineRemote))
			{
				// Processing complete is reported for every substrate while online remote; the
				// move back to the carrier follows only when an ID was required, and a false
				// answer throws after the physical unload has already happened.
				_secsGemUsingFablinkServiceUi.ReportSubstrateProcessingComplete();

                if (_isSubstrateIdRequired)
                {
					if (!_secsGemUsingFablinkServiceUi.SubstrateMovesFromEquipmentToCarrierAsync(CancellationToken.None).GetAwaiter().GetResult())
					{
						throw new Exception("An error occurred while changing the substrate processed state !");
					}
				}
			}

			return unloadSubstrateResult;
		}


		/// <summary>
		/// Add a leadframe parameter configuration
		/// </summary>
		/// <param name="leadframeParameters">
		/// The leadframe parameter configuration to be added
		/// </param>
		public void AddLeadframeParameter(ILeadframeParameters leadframeParameters)
        {
            // The direct cast requires a LeadframeParameters instance. The full list is saved to
            // the peripheral, and the new set becomes the selected one; no recipe values are sent
            // to the PLC here, which SendMagazineParameters does.
            this.Leadframes.Add((LeadframeParameters) leadframeParameters);
            MultipleLeadframes.SaveToPeripheral(this, this.Leadframes);
            this.LeadframeParametersMachineIsSetupFor = leadframeParameters;
        }

        /// <summary>
        /// Replace the existing leadframe parameter configuration
        /// </summary>
        /// <param name="leadframeParameters">
        /// The leadframe parameter configuration to be replaced
        /// </param>
        public void SetLeadframeParameters(ILeadframeParameters leadframeParameters)
        {
            // The argument is used only for its name. The stored instance with that name, matched
            // case-insensitively, is what gets selected, and an unknown name throws from
            // LookupLeadframeParameters.
            this._leadframeParameters = (LeadframeParameters) this.LookupLeadframeParameters(leadframeParameters.Name);
            this.LeadframeParametersMachineIsSetupFor = this._leadframeParameters;
        }
        /// <summary>
        /// Remove a leadframe parameter configuration
        /// </summary>
        /// <param name="leadframeParameters">
        /// The leadframe parameter configuraion to be removed
        /// </param>
        public void RemoveLeadframeParameter(ILeadframeParameters leadframeParameters)
        {
            // ObservableCollection.Remove matches with Equals and does nothing when the item is
            // absent; the list is saved either way. The current selection is not changed here.
            this.Leadframes.Remove((LeadframeParameters) leadframeParameters);
            MultipleLeadframes.SaveToPeripheral(this, this.Leadframes);
        }

        /// <summary>
        /// Get the leadframe parameter configuration by its name
        /// </summary>
        /// <param name="name">
        /// The name to be looked up on
        /// </param>
        /// <returns>
        /// The leadframe parameter configuration that matches with the supplied name
        /// </returns>
        public ILeadframeParameters LookupLeadframeParameters(string name)
        {
            // A null collection throws ArgumentException and an empty name throws
            // NoLeadframeTypeSelectedException. Otherwise the first case-insensitive ordinal match
            // in collection order wins, so "qfn48" finds "QFN48".
            if (this.Leadframes == null)
            {
                throw new System.ArgumentException("Leadframes");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new NoLeadframeTypeSelectedException("No leadframe selected");
            }

            foreach (LeadframeParameters parameters in this.Leadframes)
            {
                if (string.Compare(parameters.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return parameters;
                }
            }

            // No match always ends in an exception, so callers never receive null from this
            // method.
            throw new LeadframeLoaderException("Leadframe named '" + name + "' not found", ApplicationErrors.LeadframeParametersNotFound);
        }

        /// <summary>
        /// Add a magazine parameter configuration
        /// </summary>
        /// <param name="magazineParameters">
        /// The magazine parameter configuration to be added
        /// </param>

        public void AddMagazineParameter(IMagazineParameters magazineParameters)
        {
            // The direct cast requires a MagazineParameters instance. The whole collection is
            // saved and the new magazine becomes the selected one.
            this.Magazines.Add((MagazineParameters)magazineParameters);
            MultipleMagazines.SaveToPeripheral(this, this.Magazines);
            this.MagazineParametersMachineIsSetupFor = magazineParameters;
        }

        /// <summary>
        /// Remove a magazine parameter configuration
        /// </summary>
        /// <param name="magazineParameters">
        /// The magazine parameter configuration to be removed
        /// </param>
        public void RemoveMagazineParameter(IMagazineParameters magazineParameters)
        {
            // Removes by Equals and saves the remaining list; MagazineParametersMachineIsSetupFor
            // is not touched.
            this.Magazines.Remove((MagazineParameters)magazineParameters);
            MultipleMagazines.SaveToPeripheral(this, this.Magazines);
        }

        /// <summary>
        /// Get the magazine parameter configuration by its name
        /// </summary>
        /// <param name="name">
        /// The name to be looked up on
        /// </param>
        /// <returns>
        /// The magazine parameter configuration that matches with the supplied name
        /// </returns>
        public IMagazineParameters LookupMagazineParameters(string name)
        {
            // Same rules as LookupLeadframeParameters: null collection, empty name and unknown
            // name each throw, and the first case-insensitive match in collection order is
            // returned.
            if (this.Magazines == null)
            {
                throw new System.ArgumentException("Magazines");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new LeadframeLoaderException("No magazine name specified", ApplicationErrors.MagazineNameNotSpecified);
            }

            foreach (MagazineParameters parameters in this.Magazines)
            {
                if (string.Compare(parameters.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return parameters;
                }
            }

            throw new LeadframeLoaderException("Magazine named '" + name + "' not found", ApplicationErrors.MagazineParametersNotFound);
        }

        /// <param name="leadframeParameters">
        /// The leadframe parameter configurations to be checked with
        /// </param>
        /// <param name="magazineParameters">
        /// The magazine parameter configurations to be checked with
        /// </param>
        /// <param name="leadframeLoaderNeedsToBeAdjusted">
        /// True when the leadframe loader needs to be adjusted, false otherwise
        /// </param>
        public void CheckMagazineParameters(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, out bool leadframeLoaderNeedsToBeAdjusted)
        {
            // The public overload always checks against RecipeExternal, the recipe that
            // SendMagazineParameters writes.
            CheckMagazineParameters(this.RecipeExternal, leadframeParameters, magazineParameters, out leadframeLoaderNeedsToBeAdjusted);
        }

        /// <param name="leadframeParameters">
        /// The leadframe parameter configurations to be checked with
        /// </param>
        /// <param name="magazineParameters">
        /// The magazine parameter configurations to be checked with
        /// </param>
        /// <param name="leadframeLoaderNeedsToBeAdjusted">
        /// True when the leadframe loader needs to be adjusted, false otherwise
        /// </param>
        private void CheckMagazineParameters(RecipeLoader recipe, ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, out bool leadframeLoaderNeedsToBeAdjusted)
        {
            Utils45.LogFunctionCall(this, "CheckMagazineParameters");
            // Set to false first, so the early return for a null recipe reports that no adjustment
            // is needed.
            leadframeLoaderNeedsToBeAdjusted = false;

            if (recipe == null)
            {
                Trace.WriteLine("..Leadframe loader not connected");
                return;
            }

            // Only machines with adjust motors compare sizes, and nothing is written here. Values
            // are compared in internal units after rounding: a 0.1234 m magazine length gives
            // 1234, and a recipe holding 1230 makes the flag true.
            if (this.UseAdjustMotors)
                {
                    int magazineLength = (int)Math.Round(MeterToInternalUnits * magazineParameters.MagazineLength);
                if (recipe.MagazineLength.Value != magazineLength)
                {
                    Trace.WriteLine(string.Format("{0} needs to be adjusted from {1} to {2} [IUs]", nameof(recipe.MagazineLength), recipe.MagazineLength.Value, magazineLength));
                    leadframeLoaderNeedsToBeAdjusted = true;
                }

                int magazineWidth = (int)Math.Round(MeterToInternalUnits * magazineParameters.MagazineWidth);
                if (recipe.MagazineWidth.Value != magazineWidth)
                {
                    Trace.WriteLine(string.Format("{0} needs to be adjusted from {1} to {2} [IUs]", nameof(recipe.MagazineWidth), recipe.MagazineWidth.Value, magazineWidth));
                    leadframeLoaderNeedsToBeAdjusted = true;
                }

                int leadframeWidth = (int)Math.Round(MeterToInternalUnits * leadframeParameters.LeadframeWidth);
                if (recipe.LeadframeWidth.Value != leadframeWidth)
                {
                    Trace.WriteLine(string.Format("{0} needs to be adjusted from {1} to {2} [IUs]", nameof(recipe.LeadframeWidth), recipe.LeadframeWidth.Value, leadframeWidth));
                    leadframeLoaderNeedsToBeAdjusted = true;
                }
            }
        }

        public void CheckStateForLoadingOrUnloading(CancellationToken cancellationToken)
        {
            Utils45.LogFunctionCall(this, "CheckStateForLoadingOrUnloading");
            // The system is brought to a running state first, and only then is a missing magazine
            // reported.
            this.CommonPartCheckStateForLoadingUnloadingInfeedDischarge(cancellationToken);

            if (!this.MagazinePresent())
            {
                throw new LeadframeLoaderException("No magazine loaded", ApplicationErrors.NoMagazineLoaded);
            }
        }

        public void DischargeMagazine(CancellationToken cancellationToken)
        {
            Utils45.LogFunctionCall(this, "DischargeMagazine");
            // Machines without infeed/discharge use the change-magazine command and poll until the
            // magazine is gone. Others check the running state and send Lc_DischargeMagazine with
            // the 300 s magazine timeout.
            if (!this.SupportsMagazineInfeedDischarge)
            {
                ChangeMagazineAndWaitNoMagazinePresent(cancellationToken);
            }
            else
            {
                // This operation takes a considerable amount of time
                CheckStateForDischarge(cancellationToken);
                this.SendLoaderCommand(tLoaderCommands.Lc_DischargeMagazine, TimeoutChangeMagazine, cancellationToken);
            }
        }

        public void InfeedMagazine(CancellationToken cancellationToken)
        {
            Utils45.LogFunctionCall(this, "InfeedMagazine");
            // Stays true unless the operator cancels the retry prompt below.
            bool messageBoxResult = true;

            // On machines without infeed/discharge, the change-magazine path is taken and slot
            // reading is skipped completely.
            if (!this.SupportsMagazineInfeedDischarge)
            {
                ChangeMagazineAndWaitNoMagazinePresent(cancellationToken);
                return;
            }
            else
            {
                // A magazine that is already present skips the infeed and the slot reading; only
                // the trace below runs.
                if (!this.MagazinePresent())
                {
                    CheckStateForInfeed(cancellationToken);
                    this.SendLoaderCommand(tLoaderCommands.Lc_InfeedMagazine, TimeoutChangeMagazine, cancellationToken);

                    // One retry only: the operator is asked to place a magazine. Cancel returns
                    // without an exception and without reading slots.
                    if (!this.MagazinePresent())
                    {
                        messageBoxResult = (MessageBoxResult.OK == Utils.MessageBoxImpl.MessageBoxShow("Please put a magazine on the belt and press OK to retry",
                            MessageBoxButton.OKCancel,
                            MessageBoxImage.Question, MessageBoxResult.OK));

                        if (messageBoxResult == false)
                            return;

                        // Alarms left by the failed infeed are reset and the system started before
                        // the second Lc_InfeedMagazine command; there is no third attempt.
                        this.ResetAlarmsAndStart();
                        this.SendLoaderCommand(tLoaderCommands.Lc_InfeedMagazine, TimeoutChangeMagazine, cancellationToken);
                    }

                    try
                    {
                        if ((_secsGemUsingFablinkServiceUi != null) && (_bondTester.OnlineRemote))
                        {
                            // The door-opened report goes to the host before the slots are read; a
                            // false answer aborts the infeed.
                            if (!_secsGemUsingFablinkServiceUi.DoorOpenedAsync().GetAwaiter().GetResult())
                            {
                                throw new Exception("An error occured while calling DoorOpenedAsync");
                            }
                        }

                        ReadSlotsWithSlotSensor(cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        // The exception is rethrown as a plain Exception with only the message, so
                        // callers such as LoadCarrier see neither the original type nor its stack
                        // trace.
                        string tmpException = ex.Message;
                        throw new Exception(tmpException);
                    }
                }
            }
            Trace.WriteLine("  Magazine present");
        }

        public void PrepareTransferLeadframeFromTesterToLoader(ILeadframeParameters leadframeParameters, CancellationToken cancellationToken)
        {
            Utils45.LogFunctionCall(this, "PrepareTransferLeadframeFromTesterToLoader");
            // Rollers go up only when the machine has adjust motors and the leadframe type asks
            // for them; the slot-move timeout is reused for this command.
            if ((this.UseAdjustMotors) && (leadframeParameters.UseRollersUp))
            {
                Trace.WriteLine("Moving rollers up");
                this.SendLoaderCommand(tLoaderCommands.Lc_RollersUp, this.MaxTimeGoToSlotNr, cancellationToken);
            }
        }

        /// <summary>
        /// Read the slots of the magazine
        /// </summary>
        /// <param name="cancellationToken"></param>
        public void ReadSlotsWithSlotSensor(CancellationToken cancellationToken)
        {
            // Each pass waits up to TraceDelayMilliseconds on the token's wait handle. The loop
            // ends only when the z axis reports Ss_Ready.
            while (StepperController_Zaxis.ActionStep.Value != StepperController.tStepperSteps.Ss_Ready)
            {
                Trace.WriteLine(string.Format("LeadframeLoader.{0} is {1}", this.StepperController_Zaxis.ActionStep, this.StepperController_Zaxis.ActionStep.Value));
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(TraceDelayMilliseconds));
            }
            // Takes the slot count from the selected magazine parameters, which therefore must be
            // set, normally by SendMagazineParameters.
            int maxNrSlots = Convert.ToInt32(this.MagazineParametersMachineIsSetupFor.NrOfSlots);
            Trace.WriteLine(string.Format("Magazine slot count : {0}", maxNrSlots));
            // After Lc_GetSlotOccupancy completes, the mask is read from the mirrored PLC variable
            // and converted to text.
            this.SendLoaderCommand(tLoaderCommands.Lc_GetSlotOccupancy, this.MaxTimeReadToSlots, cancellationToken);
            string slotOccuppancyMask = PlcLeadframeLoader.SlotOccupancyMask.Value.ToString();
            Trace.WriteLine(string.Format("{0}'s values : {1}", this.PlcLeadframeLoader.SlotOccupancyMask, slotOccuppancyMask));
            // An empty mask is treated as a loader alarm; a non-empty mask sends the fork to the
            // first slot.
            if (!string.IsNullOrEmpty(slotOccuppancyMask))
                this.SendLoaderCommand(tLoaderCommands.Lc_GoToFirstSlot, this.MaxTimeReadToSlots, cancellationToken);
            else
                throw new LeadframeLoaderAlarmException("Leadframe loader alarm while reading slots", this.SystemMaster.AlarmNr.Value, ApplicationErrors.Alarm) { ShowInMessageBox = true };
            // Alarms raised by the occupancy read or the move to the first slot abort before
            // anything is sent to the host.
            if (this.SystemMaster.AlarmNr.Value == tSystemAlarms.Alarm_None)
            {
                Trace.WriteLine($"{Utils.Timestamp} ReadSlotsWithSlotSensor: No alarms");
                if ((_secsGemUsingFablinkServiceUi != null) && (_bondTester.OnlineRemote))
                {
                    // Spaces are removed and the text is split on commas. A mask of "Slot01,
                    // Slot03" with 4 slots gives the list "Slot01", "", "Slot03", "".
                    string[] slotOccuppancyMaskSplit = slotOccuppancyMask.Replace(" ", string.Empty).Split(',');

                    _slotList.Clear();
                    for (int slotNo = 1; slotNo <= maxNrSlots; slotNo++)
                    {
                        // Numbers below 10 get a leading zero so they match the mask entries: 7
                        // becomes "Slot07" and 12 becomes "Slot12".
                        string tmpSlot = slotNo < 10 ? "Slot0" + slotNo : "Slot" + slotNo;
                        tmpSlot = slotOccuppancyMaskSplit.Contains(tmpSlot) ? tmpSlot : string.Empty;
                        _slotList.Add(tmpSlot);
                    }

                    // ManualReset, so a VerificationOk that arrives before WaitOne is reached
                    // still releases the wait.
                    _isSlotMapVerified = new EventWaitHandle(false, EventResetMode.ManualReset);

					if (!_secsGemUsingFablinkServiceUi.ReadAndSendSlotMapAsync(_slotList).GetAwaiter().GetResult())
					{
						_isSlotMapVerified.Reset();
						throw new Exception("An error occured while calling ReadAndSendSlotMapAsync");
					}

					// The host has 60 s to verify the slot map. A timeout throws, and in
					// LoadCarrier that leads to unloading the carrier.
					if (!_isSlotMapVerified.WaitOne(TimeSpan.FromSeconds(60)))
					{
						_isSlotMapVerified.Reset();
						throw new Exception("Slot map verification is not valid and move to unload position !");
					}

					_isSlotMapVerified.Reset();

					// Reported only after verification succeeds, so the host sees the carrier at
					// the tester only with a verified map.
					if (!_secsGemUsingFablinkServiceUi.CarrierMovedToTesterAsync().GetAwaiter().GetResult())
					{
						throw new Exception("An error occured while calling CarrierMovedToTesterAsync");
					}

				}
            }
            else
            {
                throw new LeadframeLoaderAlarmException("Leadframe loader alarm while reading slots", this.SystemMaster.AlarmNr.Value, ApplicationErrors.Alarm) { ShowInMessageBox = true };
            }
        }

        /// <summary>
        /// Replace the recipe's parameters
        /// </summary>
        /// <param name="leadframeParameters">
        /// The leadframe parameter configurations to be replaced with
        /// </param>
        /// <param name="magazineParameters">
        /// The magazine parameter configurations to be replaced with
        /// </param>
        /// <param name="leadframeLoaderWillBeAdjusted">
        /// A flag to mark whether the leadframe loader will be adjusted or not
        /// </param>
        public void SetRecipeParameters(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, out bool leadframeLoaderWillBeAdjusted, CancellationToken cancellationToken)
        {
            Utils45.LogFunctionCall("'" + (leadframeParameters?.Name ?? "<null>") + "'", "SetRecipeParameters");
            try
            {
                // Parameters always go into RecipeExternal, and the out flag reports whether
                // adjust motors will move.
                this.SendMagazineParameters(this.RecipeExternal, leadframeParameters, magazineParameters, out leadframeLoaderWillBeAdjusted, cancellationToken);
            }
            catch (OnlyChangeMagazineParametersWhenNoMagazinePresentException eject)
            {
                string text = eject.Message + Environment.NewLine + Environment.NewLine + "Eject?";
                if (MessageBoxResult.OK != Utils.MessageBoxImpl.MessageBoxShow(text, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK))
                {
                    throw;
                }

                Utils.HandleExpectedException(eject);

                DischargeMagazine(cancellationToken);
                this.SendMagazineParameters(this.RecipeExternal, leadframeParameters, magazineParameters, out leadframeLoaderWillBeAdjusted, cancellationToken);
            }
        }

        /// <summary>
        /// Transfer a leadframe from the tester to the loader
        /// </summary>
        /// <param name="cancellationToken"></param>
        public void TransferLeadframeFromTesterToLoader(CancellationToken cancellationToken)
        {
            Utils45.LogFunctionCall(this, "TransferLeadframeFromTesterToLoader");
            // The command's own completion does not prove success, so the alarm number is read
            // right after it.
            this.SendLoaderCommand(tLoaderCommands.Lc_LeadframeFromTester, this.MaxTimeLeadframeFromTesterToLoader, cancellationToken);

            tSystemAlarms alarmValue = SystemMaster.AlarmNr.Value;
            if (alarmValue != tSystemAlarms.Alarm_None)
            {
                LeadframeLoaderAlarmException ex = new LeadframeLoaderAlarmException("Leadframe loader alarm", alarmValue, ApplicationErrors.Alarm){ShowInMessageBox = true};

                // A leadframe that did not leave the magazine becomes
                // ErrorLoadingLeadframeException with NoSubstratePresent, carrying the alarm
                // exception as its inner exception.
                if (alarmValue == tSystemAlarms.Alarm_LeadframeNotOutMag)
                {
                    throw new ErrorLoadingLeadframeException("No leadframe in this slot?", SubstrateLoadingErrors.NoSubstratePresent, ex);
                }

                throw ex;
            }
        }

        /// <summary>
        /// Transfer a leadframe from the loader to the tester
        /// </summary>
        /// <param name="leadframeParameters">
        /// The lf parameters
        /// </param>
        /// <param name="magazineParameters">
        /// The mp parameters
        /// </param>
        /// <param name="slotNr">
        /// The slot's number where to be transfer from
        /// </param>
        /// <param name="cancellationToken"></param>
        public void TransferLeadframeFromLoaderToTester(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, int slotNr, CancellationToken cancellationToken)
        {
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction(nameof(this.TransferLeadframeFromLoaderToTester))}('{leadframeParameters?.Name}', {nameof(slotNr)}: {slotNr})");
            // Makes sure the system is running and a magazine is present before the fork moves.
            this.CheckStateForLoadingOrUnloading(cancellationToken);
            Trace.WriteLine("Finished for calling CheckStateForLoadingOrUnloading");
            // The target slot is written to NewSlot before Lc_GoToNewSlotNr, because the command
            // moves to whatever NewSlot holds.
            this.Write(PlcLeadframeLoader.NewSlot, (uint)slotNr, log: true);
            this.SendLoaderCommand(tLoaderCommands.Lc_GoToNewSlotNr, this.MaxTimeGoToSlotNr, cancellationToken);
            Trace.WriteLine("Finished for calling SendLoaderCommand with tLoaderCommands.Lc_GoToNewSlotNr");
            // Waits up to 30 s for the slot move's action to finish before the transfer command is
            // sent.
            this.WaitActionBusyFlag(false, 30, cancellationToken);

            this.SendLoaderCommand(tLoaderCommands.Lc_LeadframeToTester, this.MaxTimeLeadframeFromLoaderToTester, cancellationToken);
            Trace.WriteLine($"{Utils.Timestamp} TransferLeadframeFromLoaderToTester: Lc_LeadframeToTester finished");

            tSystemAlarms alarmValue = this.SystemMaster.AlarmNr.Value;
            if (alarmValue == tSystemAlarms.Alarm_None)
            {
                Trace.WriteLine($"{Utils.Timestamp} TransferLeadframeFromLoaderToTester: No alarms");
                return;
            }

            // An empty slot becomes LeadframeMagazineSlotEmptyException naming the slot; any other
            // alarm becomes a generic alarm exception shown in a message box.
            if (alarmValue == tSystemAlarms.Alarm_LeadframeNotOutMag)
            {
                throw new LeadframeMagazineSlotEmptyException($"No leadframe in slot nr {slotNr}", SigmaInterfaceApplicationErrors.SlotProcessingFailed);
            }

            throw new LeadframeLoaderAlarmException($"Leadframe loader alarm while loading slot nr {slotNr}", alarmValue, ApplicationErrors.Alarm){ShowInMessageBox = true};
        }

        public void ChangeMagazine(CancellationToken cancellationToken)
        {
            Utils45.LogFunctionCall(this, "ChangeMagazine");
            // The running and magazine checks come first, so a missing magazine is reported before
            // the configuration check.
            CheckStateForLoadingOrUnloading(cancellationToken);

            // Only for machines without infeed/discharge. SendLoaderCommand does not wait for
            // CommandBusy to clear for Lc_ChangeMagazine, so this returns once the command is
            // written.
            if (this.SupportsMagazineInfeedDischarge)
            {
                throw new LeadframeLoaderException($"Configuration error ({nameof(SupportsMagazineInfeedDischarge)} = {SupportsMagazineInfeedDischarge})", ApplicationErrors.ConfigurationError);
            }

            // This operation takes a considerable amount of time
            SendLoaderCommand(tLoaderCommands.Lc_ChangeMagazine, TimeoutChangeMagazine, cancellationToken);
        }

        public void CheckSelectedLeadframe(string nameLeadFrame, bool overwriteCurrentlySelectedLeadframe)
        {
            // The comparison with the persisted name is case-sensitive, unlike
            // LookupLeadframeParameters. With overwrite allowed, a known name makes the algorithm
            // prepare the equipment; otherwise the mismatch is thrown with a message that
            // distinguishes no selection from a different one.
            if (nameLeadFrame != this.NameOfLastLeadframeParameters)
            {
                if (overwriteCurrentlySelectedLeadframe)
                {
                    if (!this.GetNamesOfLeadframes().Contains(nameLeadFrame))
                    {
                        throw new LeadframeLoaderException("This recipe targets leadframes named '" + nameLeadFrame + "', but this leadframe type is not known.", ApplicationErrors.NoLeadframeTypeSelected) { ShowInMessageBox = true };
                    }
                    _leadframeLoadingAlgorithm.PrepareEquipmentForLeadframe(nameLeadFrame, false, false);
                }
                else
                {
                    if (this.NameOfLastLeadframeParameters == null)
                    {
                        throw new LeadframeLoaderException("This recipe targets leadframes named '" + nameLeadFrame + "', but no leadframe has yet been selected", ApplicationErrors.NoLeadframeTypeSelected) { ShowInMessageBox = true };
                    }
                    else
                    {
                        throw new LeadframeLoaderException("This recipe targets leadframes named '" + nameLeadFrame + "', but the machine is tuned for '" + this.NameOfLastLeadframeParameters + "'", ApplicationErrors.WrongLeadframeSelected) { ShowInMessageBox = true };
                    }
                }
            }
        }

        public void EditLeadframeParameter(ILeadframeParameters removedLeadframeParameters, ILeadframeParameters editedLeadframeParameters)
        {
            // The edited set is removed and re-added, so it moves to the end of the list. It is
            // saved and then selected without any recipe write.
            this.Leadframes.Remove((LeadframeParameters) removedLeadframeParameters);
            this.Leadframes.Add((LeadframeParameters) editedLeadframeParameters);
            MultipleLeadframes.SaveToPeripheral(this, this.Leadframes);
            this.LeadframeParametersMachineIsSetupFor = editedLeadframeParameters;
        }

        public void EditMagazineParameter(IMagazineParameters removedMagazineParameters, IMagazineParameters editedMagazineParameters)
        {
            // Same remove, re-add, save and select sequence as for leadframes, so the edited
            // magazine ends up last in the list.
            this.Magazines.Remove((MagazineParameters)removedMagazineParameters);
            this.Magazines.Add((MagazineParameters)editedMagazineParameters);
            MultipleMagazines.SaveToPeripheral(this, this.Magazines);
            this.MagazineParametersMachineIsSetupFor = editedMagazineParameters;
        }

        public void EditParametersForHandlingLeadframes(IParametersForHandlingLeadframes parametersForHandlingLeadframes)
        {
            // The cast requires the concrete type. The set is saved to the peripheral and mirrored
            // into the interface property, so both properties refer to the same object.
            this.ParametersForHandlingLeadframes = (ParametersForHandlingLeadframes) parametersForHandlingLeadframes;
            this.ParametersForHandlingLeadframes.SaveToPeripheral(this);
            this.LeadframeParametersForHandling = this.ParametersForHandlingLeadframes;
        }

        public IEnumerable<string> GetConfigFilesLeadFrameLoader()
        {
            // A fixed list of the three peripheral files that hold handling parameters, leadframes
            // and magazines.
            string[] configFilesLeadFrameLoader = new string[]
            {
                "LeadframeHandlingParameters.lhp",
                "Leadframes.lfps",
                "MagazineParameters.mps"
            };

            return configFilesLeadFrameLoader;
        }

        public List<string> GetNamesOfLeadframes()
        {
            // Throws for a null collection; names come back in collection order, and duplicates
            // are kept.
            if (this.Leadframes == null)
            {
                throw new LeadframeLoaderException("No leadframes defined", ApplicationErrors.NoLeadframesDefined);
            }

            List<string> nameLeadframeList = new List<string>();

            foreach (LeadframeParameters lp in this.Leadframes)
            {
                nameLeadframeList.Add(lp.Name);
            }

            return nameLeadframeList;
        }
        public ILeadframeParameters GetLastLeadframeParameters()
        {
            // Empty or missing name throws right away. Lookup failures are only reported, and the
            // method then returns null, so callers must handle a null result.
            if (string.IsNullOrEmpty(this.NameOfLastLeadframeParameters))
            {
                throw new NoLeadframeTypeSelectedException();
            }

            try
            {
                return this.LookupLeadframeParameters(this.NameOfLastLeadframeParameters);
            }
            catch (NoLeadframeTypeSelectedException eException)
            {
                Utils.HandleExpectedException(eException, false, false);
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
            return null;
        }

        public void InitLeadframeDataStructures()
        {
            // The peripheral must implement IStoreFiles to load anything. Each of the three loads
            // has its own catch, so one missing file leaves the others unaffected.
            IStoreFiles storeFile = this as IStoreFiles;

            if (storeFile != null)
            {
                try
                {
                    this.Magazines = new ObservableCollection<MagazineParameters>(MultipleMagazines.FromPeripheral(storeFile));
                }
                catch (Exception e)
                {
                    // File not found, but no big deal..
                    Utils.HandleException(e);
                }
                try
                {
                    this.Leadframes = new ObservableCollection<LeadframeParameters>(MultipleLeadframes.FromPeripheral(storeFile));
                }
                catch (Exception e)
                {
                    // File not found, but no big deal..
                    Utils.HandleException(e);
                }
                try
                {
                    // The loaded handling parameters and the interface property are kept as one
                    // object.
                    this.ParametersForHandlingLeadframes = ParametersForHandlingLeadframes.FromPeripheral(storeFile);
                    this.LeadframeParametersForHandling = this.ParametersForHandlingLeadframes;
                }
                catch (Exception e)
                {
                    //  File not found, but no big deal..
                    Utils.HandleException(e);
                }
            }
            else
            {
                Utils.ReportError(new LeadframeLoaderException("Leadframe loader does not support storing files", ApplicationErrors.PeripheralDoesNotSupportStoringFiles));
            }

            // After the fallbacks below, Magazines and Leadframes are never null, so the lookups
            // no longer hit their ArgumentException.
            if (this.Magazines == null)
            {
                Trace.WriteLine("Creating empty list of magazine parameters");
                this.Magazines = new ObservableCollection<MagazineParameters>();
            }

            if (this.Leadframes == null)
            {
                Trace.WriteLine("Creating empty list of leadframe parameters");
                this.Leadframes = new ObservableCollection<LeadframeParameters>();
            }

            if (this.ParametersForHandlingLeadframes == null)
            {
                Trace.WriteLine("Creating default parameters for handling leadframes");
                this.ParametersForHandlingLeadframes = ParametersForHandlingLeadframes.GetDefault();
                this.LeadframeParametersForHandling = this.ParametersForHandlingLeadframes;
            }
        }

        public IEnumerable<ILeadframeParameters> GetLeadframeParameters()
        {
            // Returns the live collection itself, so callers see later additions and removals.
            return this.Leadframes;
        }

        public IEnumerable<IMagazineParameters> GetMagazineParameters()
        {
            // Returns the live Magazines collection, not a copy.
            return this.Magazines;
        }

        public int GetNumberOfElementsInARow()
        {
            if (this.LeadframeParametersMachineIsSetupFor == null)
            {
                throw new NoLeadframeTypeSelectedException();
            }

            // The element count comes from the selected leadframe's position list; a null list
            // counts as 0 elements.
            List<double> lElementInARow = this.LeadframeParametersMachineIsSetupFor.PositionsOfElementsInARow;

            if (lElementInARow == null)
            {
                return 0;
            }
            else
            {
                return lElementInARow.Count;
            }
        }

        public int GetNumberOfLeadframesInMagazine()
        {
            if (this.LeadframeParametersMachineIsSetupFor == null)
            {
                throw new NoLeadframeTypeSelectedException();
            }

            // The magazine comes from the name stored in the selected leadframe parameters; an
            // unknown name throws, and NrOfSlots is cast to int.
            IMagazineParameters mp = this.LookupMagazineParameters(this.LeadframeParametersMachineIsSetupFor.NameAssociatedMagazineParameters);
            return (int) mp.NrOfSlots;
        }

		#region Fields for Stepper/Motor controllers

        /// <summary>
        /// Meters times 10000 give the loader's internal units: 0.0125 m becomes 125, which is
        /// compared with and written into the recipe values.
        /// </summary>
        internal const double MeterToInternalUnits = 10000;

        /// <summary>
        /// Timeout in seconds for infeed, discharge and change-magazine commands.
        /// </summary>
        private const double TimeoutChangeMagazine = 300;
        /// <summary>
        /// Seconds that the common state check waits for SystemRunning after pressing start.
        /// </summary>
        private const double TimeoutSystemRunning = 60;
        /// <summary>
        /// Seconds that the common state check waits for SystemInitialized when the current alarm
        /// requires it.
        /// </summary>
        private const double TimeoutSystemInitialized = 60;
        /// <summary>
        /// Seconds allowed for each step of the busy-flag handshake in SendLoaderCommand, and for
        /// ActionBusy to rise after a magazine length change.
        /// </summary>
        private const int BusyFlagsWaitTimeSeconds = 1; // seconds
        /// <summary>
        /// Makes RefreshListCallback log the start of its communication thread only once.
        /// </summary>
        private bool _threadLogged;
		#endregion
		#region Fields used for the creation of the leadframe loader
		/// <summary>
		/// Filled by Initialize. FindServer throws while it is null, and WriteXml then writes an
		/// empty root element.
		/// </summary>
		private List<SigmaTekServer> _servers;
        /// <summary>
        /// Backing field of UseAdjustMotors. It decides whether both magazine sensors count as
        /// present and whether sizes are compared and written to the recipe.
        /// </summary>
        private bool _useAdjustMotors;
		/// <summary>
		/// Set when LoadCarrier's infeed fails and cleared at the end of a successful
		/// UnloadCarrier.
		/// </summary>
		internal bool IsErrorOccured { get; set; }
		#endregion

		#region Objects
		/// <summary>
		/// This is an object to access specific variables on the target system
		/// </summary>
		public Access Access1 { get; private set; }

		public AdjustMotor Adjust_LeadframeWidth { get; private set; }

		public AdjustMotor Adjust_MagazineLength { get; private set; }

		public AdjustMotor Adjust_MagazineWidth { get; private set; }

		public AirCylinder Ac_Injector { get; private set; }

		public AirCylinder Ac_MagStopper { get; private set; }

		public AirCylinder Ac_Pusher { get; private set; }

		public Motor2Q M2Q_MagazineBelts { get; private set; }

		/// <summary>
		/// Supplies AlarmNr, SystemState and InputStates, which nearly every check here reads.
		/// ParseIncomingmessage routes variables prefixed "SystemMaster." into it.
		/// </summary>
		public SystemMaster SystemMaster { get; private set; }

		/// <summary>
		/// Receives variables prefixed "LeadframeLoader." and holds the Command, CommandBusy,
		/// ActionBusy, NewSlot and SlotOccupancyMask values used by the command handshake.
		/// </summary>
		public PLCLeadframeLoader PlcLeadframeLoader { get; private set; }

		public InputFilter FilterInGap { get; private set; }

		public InputFilter FilterOutGap { get; private set; }

		public InputFilter FilterPositionInject { get; private set; }

		/// <summary>
		/// Target of SendMagazineParameters through SetRecipeParameters, and the reference for
		/// CheckMagazineParameters; each Value mirrors what was last written or parsed.
		/// </summary>
		public RecipeLoader RecipeExternal { get; private set; }

		public RecipeLoader RecipeTeachIn { get; private set; }

		public StepperController StepperController_Belt { get; private set; }

		public StepperController StepperController_Ejector { get; private set; }

		/// <summary>
		/// Its ActPosition gates the infeed in CheckStateForInfeed, and its ActionStep must reach
		/// Ss_Ready before slots are read.
		/// </summary>
		public StepperController StepperController_Zaxis { get; private set; }

		public StepperController StepperController_LeadframeWidth { get; private set; }

		public StepperController StepperController_MagazineLength { get; private set; }

		public StepperController StepperController_MagazineWidth { get; private set; }

		public ToolCatalogue ToolCatalogue1 { get; private set; }

		public ST011 ST011_IO1 { get; private set; }

		public ST011 ST011_IO2 { get; private set; }

		public ST011 ST011_IO3 { get; private set; }

		public ST011 ST011_IO4 { get; private set; }

		public ST011 ST011_IO5 { get; private set; }

		public ST011 ST011_IO6 { get; private set; }

		public PLC_Info PLC_Info { get; private set; }
		#endregion

		#region Properties
        /// <summary>
        /// Starts from the stored IPAddress setting. The setter does not write back to the
        /// settings; the value travels through the configuration XML instead.
        /// </summary>
        private string _ipAdressAsString = Solrilin.Sigmatek.LeadframeLoader.Properties.Settings.Default.IPAddress;
        /// <summary>
        /// A property to get/set the IPAddress as string
        /// </summary>
        public override string IPAddressAsString
        {
            get
            {
                return this._ipAdressAsString;
            }
            set
            {
                if (this._ipAdressAsString != value)
                {
                    this._ipAdressAsString = value;
                    this.OnPropertyChanged(nameof(IPAddressAsString));
                }
            }
        }

		#endregion
		#region Properties, related to adjustable tools.
		/// <summary>
		/// Starts from the stored setting and can be overridden by ReadXmlConfig; it selects
		/// between the infeed/discharge commands and the change-magazine path.
		/// </summary>
		private bool _supportsMagazineInfeedDischarge = Solrilin.Sigmatek.LeadframeLoader.Properties.Settings.Default.SupportsMagazineInfeedDischarge;

		/// <summary>
		/// Gets or sets the flag which indicates whether or not this machine supports magazine infeed/discharge
		/// </summary>
		public bool SupportsMagazineInfeedDischarge
		{
			get
			{
				return _supportsMagazineInfeedDischarge;
			}
			set
			{
				if (_supportsMagazineInfeedDischarge != value)
				{
					_supportsMagazineInfeedDischarge = value;
					OnPropertyChanged(nameof(SupportsMagazineInfeedDischarge));
				}
			}
		}

		/// <summary>
		/// The name of the last leadframe parameters
		/// </summary>
		public string NameOfLastLeadframeParameters
		{
			get
			{
				// Kept in the user settings rather than a field, so the last selected leadframe
				// name survives restarts.
				return WELRORA.Solrilin.Sigmatek.LeadframeLoader.Properties.Settings.Default.NameOfLastLeadframeParameters;
			}
			private set
			{
				if (WELRORA.Solrilin.Sigmatek.LeadframeLoader.Properties.Settings.Default.NameOfLastLeadframeParameters != value)
				{
					WELRORA.Solrilin.Sigmatek.LeadframeLoader.Properties.Settings.Default.NameOfLastLeadframeParameters = value;
					// Each change is saved at once. SendMagazineParameters sets the name on
					// success and sets an empty string on failure.
					WELRORA.Solrilin.Sigmatek.LeadframeLoader.Properties.Settings.Default.Save();
					OnPropertyChanged(nameof(NameOfLastLeadframeParameters));
				}
			}
		}
		#endregion
		#region Constructor
		static SigmaTekBasedLeadframeLoader()
		{
			// The static constructor runs once per process, before the type is first used, so the
			// settings are upgraded before any instance reads them.
			UpgradeUserSettings();
		}
		#endregion

		#region Sigmatek-specific access

		private void CreateRefreshList(IEnumerable<SigmaTekServer> servers, bool create)
		{
			// Collects the monitored objects of every server and registers RefreshListCallback for
			// them, with 100 as the base overload's third argument.
			List<SigmaTekObject> objectsToMonitor = SigmaTekServer.GetObjectsToMonitor(servers);
			CreateRefreshList(create, objectsToMonitor, 100, RefreshListCallback);
		}

		private void RefreshListCallback(uint pCallbackData, uint dwAddr, uint variableReference, int nData)
		{
            // Only the first callback logs its thread as a background task.
            if (!_threadLogged)
            {
                Utils45.LogStartBackgroundTask("Communication initiated from leadframe loader", nameof(RefreshListCallback));
                _threadLogged = true;
            }

            try
            {
                // variableReference indexes the base class's variableNames list. Exceptions are
                // handled here instead of being passed back to the caller of the callback.
                string variableName = variableNames[(int)variableReference];
                ParseIncomingmessage(variableName, (uint)nData);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
		}

        private bool _mustBeHomed;

   		private UIElement _userControl;

		public bool MustBeHomed
		{
			get
			{
				return this._mustBeHomed;
			}
			set
			{
				// Mirrors the PLC's HomingSteppersNextStart flag. MimicStartButtonPress(false)
				// refuses to start while it is true.
				if (this._mustBeHomed != value)
				{
					this._mustBeHomed = value;
					this.OnPropertyChanged(nameof(MustBeHomed));
				}
			}
		}

		/// <summary>
		/// Homes the leadframe loader, which requires that no magazine is loaded
		/// </summary>
		/// <param name="cancellationToken">
		/// The cancellation token
		/// </param>
		public void Home(CancellationToken cancellationToken)
		{
			// Check the situation that there's no magazine loaded
			tLoaderInputs inputMagazine = SystemMaster.InputStates.Value;
			// Either the lower magazine sensor or the bottom check input blocks homing, and the
			// operator sees a message box.
			if (inputMagazine.HasFlag(tLoaderInputs.iMagazinePresentDown) || inputMagazine.HasFlag(tLoaderInputs.iBottomCheck))
			{
				throw new LeadframeLoaderException("Remove magazine prior to homing", ApplicationErrors.RemoveMagazinePriorToHoming) { ShowInMessageBox = true };
			}

			// Passes true, so the MustBeHomed refusal in MimicStartButtonPress is skipped.
			MimicStartButtonPress(true);
		}

        internal void HomeAllAxesWithPositions()
        {
            // Homing gets a default token, so it cannot be cancelled from here.
            Home(default(CancellationToken));

            HomeAdjustMotors();
        }

        private void HomeAdjustMotors()
        {
            // Starts homing on each of the three adjust motors; the null-conditional skips any
            // that are not assigned.
            foreach (var motor in new[] { Adjust_LeadframeWidth, Adjust_MagazineLength, Adjust_MagazineWidth })
            {
                motor?.StartHoming();
            }
        }

        /// <summary>
        /// Initializes a specific instance of the activated class
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token
        /// </param>
        public void Initialize(CancellationToken cancellationToken)
		{
			// The base initialization gets the expected application name, the PLC_Info server name
			// and "LeadframeLoader".
			this.Initialize(ExpectedApplicationName, nameof(PLC_Info), "LeadframeLoader", false);

			// Marked connected before the servers are read, so IsOnline and the Connected checks
			// report true from here on.
			this.Connected = true;

			List<SigmaTekServer> servers = this.GetAllServers();
			this._servers = servers;

			// Subscribed before the servers are initialized so that later changes of the homing
			// flag update MustBeHomed; the explicit copy below covers a value that is already set.
			this.PlcLeadframeLoader.HomingSteppersNextStart.PropertyChanged += HomingSteppersNextStart_PropertyChanged;

			SigmaTekServer.InitializeAllServers(this, servers, Format);

			// Sets the MustBeHomed flag according to the actual PLC value
			this.MustBeHomed = this.PlcLeadframeLoader.HomingSteppersNextStart.Value;

			// Starting the refresh list begins the callbacks that keep the mirrored PLC values
			// current, which every later wait loop relies on.
			CreateRefreshList(servers, true);

			try
			{
				// Sets the mask for the start and pause button LEDs locally, then writes it to the
				// PLC.
				this.SystemMaster.IgnoreMaskOutputs.Value = tLoaderOutputs.oLedStartButton | tLoaderOutputs.oLedPauseButton;
				this.Write(this.SystemMaster.IgnoreMaskOutputs, (uint)this.SystemMaster.IgnoreMaskOutputs.Value, log: true);

				if (_externallyControlledOnStartup)
				{
					// This is required to bring up the IO indicators in the user interface
					this.Write(this.SystemMaster.ResetAlarms, 1, log: true);
					// A running system is stopped before external control is switched on, then
					// started without implicit homing. A must-be-homed refusal is swallowed, so
					// Initialize completes with the loader not started.
					if (this.SystemMaster.SystemState.Value.HasFlag(tSystemState.SystemRunning))
					{
						MimicStopButtonPress();
					}

					this.Write(this.SystemMaster.ExternallyControlledObject, 1, log: true);

					try
					{
						MimicStartButtonPress(false);
					}
					catch (LeadframeLoaderMustBeHomedException exc)
					{
						Utils.HandleExpectedException(exc, false, false);
					}
				}
			}
			catch (AccessDeniedSigmaTekException ex)
			{
				// Access denied is handled as a busy loader, as the trace below says. One start is
				// retried, and any error from that retry is only reported.
				Utils.HandleException(ex, false);

				Trace.WriteLine("The leadframe loader is still busy. Trying to recover");
				try
				{
					MimicStartButtonPress(false);
				}
				catch (Exception exc)
				{
					Utils.HandleException(exc, false);
				}
			}
		}

		private void UnloadMagazineIfPresent(CancellationToken cancellationToken)
		{
			Utils45.LogFunctionCall(this, "UnloadMagazineIfPresent");
			// Uses the SystemState magazine flag, not the input sensors that MagazinePresent
			// reads, and resets alarms before discharging.
			if (SystemMaster.SystemState.Value.HasFlag(tSystemState.MagazinePresent))
			{
				ResetAlarmsAndStart();
				DischargeMagazine(cancellationToken);
			}
		}

		private void HomingSteppersNextStart_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Keeps MustBeHomed in step with the PLC flag after Initialize.
			this.MustBeHomed = this.PlcLeadframeLoader.HomingSteppersNextStart.Value;
		}

		public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
		{
			// Builds a tree node whose context menu opens manual control, with the tag pointing
			// back to this loader.
			TreeViewItem overview = new TreeViewItem { Header = this.Name, Tag = this };

			// For now, only the supervisor can use the button in the overview
			ContextMenu menu = new ContextMenu();

			MenuItem controlManually = new MenuItem
			{
				Header = "Control manually",
				Tag = userRightsEvaluator
			};

			controlManually.Click += MenuItemControlManually_Click;
			// One-way binding to IsSupervisor, so the menu item is enabled only while the current
			// user is a supervisor and follows changes of that flag.
			Binding binding = new Binding(nameof(userRightsEvaluator.IsSupervisor)) { Source = userRightsEvaluator, Mode = BindingMode.OneWay };
			controlManually.SetBinding(UIElement.IsEnabledProperty, binding);
			menu.Items.Add(controlManually);
			overview.ContextMenu = menu;

			return overview;
		}

		private void MenuItemControlManually_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(MenuItemControlManually_Click));
			try
			{
				// The menu item's Tag carries the rights evaluator, which supplies the parent
				// window; the shared UserControl instance is shown in a closable window.
				Window parentWindow = ((sender as MenuItem).Tag as IUserRightsEvaluator).ParentWindow;
				Utils.GetSimpleWindowClose("Manually control leadframe loader", UserControl, parentWindow, true).Show();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		public void ReportConfiguration(XmlWriter writer)
		{
			// Writes one LeadframeLoader element holding the type name, the PLC_Info configuration
			// and the display name.
			writer.WriteStartElement("LeadframeLoader");
			writer.WriteAttributeString("type", GetType().FullName);

			this.ReportConfiguration(writer, PLC_Info);

			writer.WriteElementString("Name", this.Name);
			writer.WriteEndElement();
		}

		public void SanityCheck()
		{

		}

		/// <summary>
		/// Perform an abort
		/// </summary>
		/// <param name="userAbort">
		/// User initiated abort
		/// </param>
		public void Abort(bool userAbort = false)
		{
			Utils45.LogFunctionCall(this, "Abort");
			// Only when online. Lc_CancelAction skips the busy-flag waits in SendLoaderCommand, so
			// it can interrupt a running action. A user abort keeps the system running; any other
			// abort also presses stop.
			if (this.Online)
			{
				// Ensure that the action is canceled (so the next one may continue)
				SendLoaderCommand(tLoaderCommands.Lc_CancelAction, 1, CancellationToken.None);
				if (!userAbort)
				{
					MimicStopButtonPress();
				}
			}
		}

		public UIElement UserControl
		{
			get
			{
				// Created on first use and then reused, so every manual-control window shows the
				// same control.
				if (this._userControl == null)
				{
					this._userControl = new UserControlManualControl(this);
				}

				return this._userControl;
			}
		}

		public string Name
		{
			get
			{
				return "Leadframe loader";
			}
		}

		bool ILeadframeLoader.Connected
		{
			get
			{
				// The explicit interface member returns the base Connected flag, the same value
				// that IsOnline returns.
				return base.Connected;
			}
		}

		public bool SystemRunning
		{
			get
			{
				// Read from the mirrored SystemState flags, so it follows the refresh list rather
				// than querying the PLC.
				return SystemMaster.SystemState.Value.HasFlag(tSystemState.SystemRunning);
			}
		}

		/// <summary>
		/// Moves a leadframe to a specific stack
		/// </summary>
		/// <param name="slotNr">
		/// The slot number
		/// </param>
		/// <param name="cancellationToken">
		/// The cancellation token
		/// </param>
		internal void TransferLeadframeFromTesterToLoader(int slotNr, CancellationToken cancellationToken)
		{
			// Needs a magazine, but does not run the running-state check. It moves to the slot and
			// then reuses the parameterless transfer, including its alarm mapping.
			Utils45.LogFunctionCall($"{nameof(slotNr)}: {slotNr}", nameof(TransferLeadframeFromTesterToLoader));
			if (!MagazinePresent())
			{
				throw new LeadframeLoaderException("No magazine present", ApplicationErrors.NoMagazinePresent) { ShowInMessageBox = true };
			}

			Write(PlcLeadframeLoader.NewSlot, (uint)slotNr, log: true);
			SendLoaderCommand(tLoaderCommands.Lc_GoToNewSlotNr, MaxTimeGoToSlotNr, cancellationToken);
			TransferLeadframeFromTesterToLoader(cancellationToken);
		}

		/// <summary>
		/// Changes the magazine and wait for the state that no magazine is present
		/// </summary>
		private void ChangeMagazineAndWaitNoMagazinePresent(CancellationToken cancellationToken)
		{
			// Guards against being called on a machine that uses infeed/discharge.
			if (SupportsMagazineInfeedDischarge)
			{
				throw new LeadframeLoaderException($"Configuration error ({nameof(SupportsMagazineInfeedDischarge)} = {SupportsMagazineInfeedDischarge})", ApplicationErrors.ConfigurationError);
			}

			ChangeMagazine(cancellationToken);
			// Polls every 0.25 s for up to 20 s until no magazine is detected; cancellation throws
			// between polls.
			DateTime timeout = DateTime.Now + TimeSpan.FromSeconds(20);
			while (MagazinePresent())
			{
				cancellationToken.ThrowIfCancellationRequested();

				if (DateTime.Now > timeout)
				{
					throw new LeadframeLoaderException(string.Format(CultureInfo.InvariantCulture, "Ejecting magazine took longer then {0:F1} [s]", 20), ApplicationErrors.TimeoutEjectingMagazine);
				}

				cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.25));
			}
		}

		/// <summary>
		/// Replace the recipe's parameters
		/// </summary>
		/// <param name="leadframeParameters">
		/// The leadframe parameter configurations to be replaced with
		/// </param>
		/// <param name="magazineParameters">
		/// The magazine parameter configurations to be replaced with
		/// </param>
		/// <param name="leadframeLoaderWillBeAdjusted">
		/// A flag to mark whether the leadframe loader will be adjusted or not
		/// </param>
		internal void SendMagazineParameters(RecipeLoader recipe, ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, out bool leadframeLoaderWillBeAdjusted, CancellationToken cancellationToken)
		{
			Utils45.LogFunctionCall(this, "SendMagazineParameters");

			// Cleared first, so a null recipe returns with no adjustment flagged and the current
			// selection unchanged.
			leadframeLoaderWillBeAdjusted = false;

			if (recipe == null)
			{
				Trace.WriteLine("..Leadframe loader not connected");
				return;
			}

			// Computed before the recipe mirror is overwritten below. It decides whether to wait
			// for ActionBusy to rise: a recipe length of 2000 with a new length of 0.21 m (2100)
			// gives true.
			bool magazineLengthChanges = (int)Math.Round(MeterToInternalUnits * magazineParameters.MagazineLength) != recipe.MagazineLength.Value;

			// Each value is written only when it differs, and only while no magazine is present,
			// otherwise OnlyChangeMagazineParametersWhenNoMagazinePresentException is thrown. The
			// local mirror is updated after the write so later comparisons see the new value.
			if (recipe.NrOfSlots.Value != magazineParameters.NrOfSlots)
			{
				AssertNoMagazinePresent("NrOfSlots");
				this.Write(recipe.NrOfSlots, magazineParameters.NrOfSlots, log: true);
				recipe.NrOfSlots.Value = magazineParameters.NrOfSlots;
			}

			// Heights and distances are converted to internal units and rounded before the
			// comparison, so differences below half a unit cause no write.
			if (recipe.StackedMagazineHeight.Value != (int)Math.Round(MeterToInternalUnits * magazineParameters.StackedMagazineHeight))
			{
				AssertNoMagazinePresent("StackedMagazineHeight");
				this.Write(recipe.StackedMagazineHeight, (uint)Math.Round(MeterToInternalUnits * magazineParameters.StackedMagazineHeight), log: true);
				recipe.StackedMagazineHeight.Value = (int)Math.Round(MeterToInternalUnits * magazineParameters.StackedMagazineHeight);
			}

			if (recipe.DistanceOuterSlots.Value != (int)Math.Round(MeterToInternalUnits * magazineParameters.DistanceOuterSlots))
			{
				AssertNoMagazinePresent("DistanceOuterSlots");
				this.Write(recipe.DistanceOuterSlots, (uint)Math.Round(MeterToInternalUnits * magazineParameters.DistanceOuterSlots), log: true);
				recipe.DistanceOuterSlots.Value = (int)Math.Round(MeterToInternalUnits * magazineParameters.DistanceOuterSlots);
			}

			if (recipe.OffsetBottomMostSlot.Value != (int)Math.Round(MeterToInternalUnits * magazineParameters.OffsetBottomMostSlot))
			{
				AssertNoMagazinePresent("OffsetBottomMostSlot");
				this.Write(recipe.OffsetBottomMostSlot, (uint)Math.Round(MeterToInternalUnits * magazineParameters.OffsetBottomMostSlot), log: true);
				recipe.OffsetBottomMostSlot.Value = (int)Math.Round(MeterToInternalUnits * magazineParameters.OffsetBottomMostSlot);
			}

			// Size changes on machines with adjust motors set the out flag. The roller setting is
			// written even with a magazine present and does not set the flag.
			if (_useAdjustMotors)
				{
				// Take into account machines with and without adjusting mechanisms
				int magazineLength = (int)Math.Round(MeterToInternalUnits * magazineParameters.MagazineLength);
				if (recipe.MagazineLength.Value != magazineLength)
				{
					AssertNoMagazinePresent("MagazineLength");
					this.Write(recipe.MagazineLength, (uint)magazineLength, log: true);
					recipe.MagazineLength.Value = magazineLength;
					leadframeLoaderWillBeAdjusted = true;
				}

				int magazineWidth = (int)Math.Round(MeterToInternalUnits * magazineParameters.MagazineWidth);
				if (recipe.MagazineWidth.Value != magazineWidth)
				{
					AssertNoMagazinePresent("MagazineWidth");
					this.Write(recipe.MagazineWidth, (uint)magazineWidth, log: true);
					recipe.MagazineWidth.Value = magazineWidth;
					leadframeLoaderWillBeAdjusted = true;
				}

				int leadframeWidth = (int)Math.Round(MeterToInternalUnits * leadframeParameters.LeadframeWidth);
				if (recipe.LeadframeWidth.Value != leadframeWidth)
				{
					AssertNoMagazinePresent("LeadframeWidth");
					this.Write(recipe.LeadframeWidth, (uint)leadframeWidth, log: true);
					recipe.LeadframeWidth.Value = leadframeWidth;
					leadframeLoaderWillBeAdjusted = true;
				}

				int useRollersUp = leadframeParameters.UseRollersUp ? 1 : 0;
				if (recipe.UseRollersUp.Value != useRollersUp)
				{
					this.Write(recipe.UseRollersUp, (uint)useRollersUp, log: true);
					recipe.UseRollersUp.Value = useRollersUp;
				}
			}

			try
			{
				if (magazineLengthChanges)
				{
					// A length change waits up to 1 s for ActionBusy to rise, so the clearance
					// wait below does not return before the adjustment has started.
					WaitActionBusyFlag(true, BusyFlagsWaitTimeSeconds, cancellationToken);
				}
				// Waits up to 15 s for the loader to become clear before the new selection is
				// stored.
				WaitClearanceBusyFlag(15, cancellationToken);

				// The selection is recorded only after the waits succeed. Any exception clears the
				// persisted name and both selections, so the next LoadCarrier or LoadSubstrate
				// throws NoLeadframeTypeSelectedException.
				NameOfLastLeadframeParameters = leadframeParameters?.Name;
				this.LeadframeParametersMachineIsSetupFor = leadframeParameters;
				this.MagazineParametersMachineIsSetupFor = magazineParameters;
			}
			catch (Exception)
			{
				NameOfLastLeadframeParameters = string.Empty;
				this.LeadframeParametersMachineIsSetupFor = null;
				this.MagazineParametersMachineIsSetupFor = null;
				throw;
			}
		}

		/// <summary>
		/// Common activity behind checking the machine state before loading or unloading or infeeding or discharging a magazine
		/// </summary>
		/// <param name="cancellationToken">
		/// The cancellation token
		/// </param>
		private void CommonPartCheckStateForLoadingUnloadingInfeedDischarge(CancellationToken cancellationToken)
		{
			Utils45.LogFunctionCall(this, "CommonPartCheckStateForLoadingUnloadingInfeedDischarge");

			// A nested entry, for example from a second thread, throws instead of pressing start a
			// second time.
			if (this.inCommonPartCheckStateForLoadingUnloadingInfeedDischarge)
			{
				throw new LeadframeLoaderException("Busy initializing", ApplicationErrors.BusyInitializing);
			}

			this.inCommonPartCheckStateForLoadingUnloadingInfeedDischarge = true;
			try
			{
				// A stopped system is started without implicit homing and waited on;
				// SystemInitialized is awaited first unless the current alarm is one of the two
				// listed in AlarmRequiresWaitingForSystemInitializedFlag.
				if (!SystemRunning)
				{
					MimicStartButtonPress(false);
					if (AlarmRequiresWaitingForSystemInitializedFlag(this.SystemMaster.AlarmNr.Value))
					{
						WaitSystemInitializedFlag(true, TimeoutSystemInitialized, cancellationToken);
					}

					WaitSystemRunningFlag(true, TimeoutSystemRunning, cancellationToken);
				}
			}
			finally
			{
				this.inCommonPartCheckStateForLoadingUnloadingInfeedDischarge = false;
			}
		}

		private static bool AlarmRequiresWaitingForSystemInitializedFlag(tSystemAlarms alarmValue)
		{
			// False only for a leadframe left in the magazine and a belt infeed timeout; every
			// other value, Alarm_None included, returns true.
			if (alarmValue == tSystemAlarms.Alarm_LeadframeNotOutMag || alarmValue == tSystemAlarms.Alarm_TimeOutBeltsInfeed)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Check the state for loading or unloading
		/// </summary>
		/// <param name="cancellationToken">
		/// The cancellation token
		/// </param>
		private void CheckStateForDischarge(CancellationToken cancellationToken)
		{
			Utils45.LogFunctionCall(this, "CheckStateForDischarge");
			// Discharge needs only the running check; unlike infeed, the fork position is not
			// checked.
			CommonPartCheckStateForLoadingUnloadingInfeedDischarge(cancellationToken);
		}

		/// <summary>
		/// Check the state for loading or unloading
		/// </summary>
		/// <param name="cancellationToken">
		/// The cancellation token
		/// </param>
		private void CheckStateForInfeed(CancellationToken cancellationToken)
		{
			Utils45.LogFunctionCall(this, "CheckStateForInfeed");

			// Check the z axis' position
			double zPosition = StepperController_Zaxis.ActPosition.Value / 10000.0 * 1000;
			if (zPosition > 3)
			{
				throw new LeadframeLoaderException(string.Format(CultureInfo.InvariantCulture, "The fork is not down (the z-axis' position is {0} [mm])", zPosition), ApplicationErrors.ForkIsNotDown) { ShowInMessageBox = true };
			}

			CommonPartCheckStateForLoadingUnloadingInfeedDischarge(cancellationToken);
		}

		/// <summary>
		/// Return a boolean value whether or not a magazine is present
		/// </summary>
		/// <returns>
		/// True when magazine located, false otherwise
		/// </returns>
		private bool MagazinePresent()
		{
			bool adjustMotors = this.UseAdjustMotors;

			tLoaderInputs inputs = this.SystemMaster.InputStates.Value;

			// With adjust motors either magazine sensor counts, so inputs with only the lower
			// sensor set report a magazine; without them, only the upper sensor counts.
			if (adjustMotors)
			{
				return (inputs & (tLoaderInputs.iMagazinePresentUp | tLoaderInputs.iMagazinePresentDown)) != 0;
			}

			return inputs.HasFlag(tLoaderInputs.iMagazinePresentUp);
		}

		public void BackupConfigToDirectory(string directory)
		{
			// The directory is created first, then this loader is serialized to the .llc file.
			Utils.CreateDirectories(directory);

			string fileWithPath = Path.Combine(directory, DefaultFileLeadframeLoaderConfig);
			UtilsXmlSerializer.ToFile(this, fileWithPath);

			foreach (string source in new[] { "MachineSettings.txt", "RetSvr.dat", "RamFile.dat" })
			{
				try
				{
					// The three controller files are read through the base class; a
					// SigmaTekException skips only that file, and other exception types end the
					// backup.
					byte[] bytes = ReadAllBytes(source);

					string target = Path.Combine(directory, source);

					File.WriteAllBytes(target, bytes);
					Trace.WriteLine("'" + source + "' backed up to '" + target + "'");
				}
				catch (SigmaTekException exc)
				{
					Utils.HandleExpectedException(exc);
				}
			}
		}

		/// <param name="path">
		/// Path where the backup files are related to
		/// </param>
		internal void RestoreConfiguration(string path)
		{
			// Feeds the saved XML to ReadXml, and the using block closes the reader when ReadXml
			// returns.
			using (XmlReader reader = XmlReader.Create(path))
			{
				ReadXml(reader);
			}
		}

		internal void MimicStartButtonPress(bool allowImplicitHoming = false)
		{
			// A start that does not allow implicit homing is refused while MustBeHomed is true,
			// and Initialize and the state checks rely on that exception.
			if (!allowImplicitHoming)
			{
				Trace.WriteLine("Not allowed implicit homing");
				if (this.MustBeHomed)
				{
					// In this case, the machine cannot be homed
					throw new LeadframeLoaderMustBeHomedException("The Leadframe loader needs to be homed first", ApplicationErrors.MustBeHomedFirst);
				}
			}

			Trace.WriteLine("Calling SystemMaster.MimicStartButtonPress");

			this.SystemMaster.MimicStartButtonPress();

			Trace.WriteLine("Finished process for calling SystemMaster.MimicStartButtonPress");
		}

		internal void MimicStopButtonPress()
		{
			this.SystemMaster.MimicStopButtonPress();
		}

		internal void ControlExternally()
		{
			this.SystemMaster.ControlExternally();
		}

		/// <summary>
		/// This routine is used to prevent resetting your settings next time you update your program. In each new release of your program, make sure the UpgradeRequired property on your SettingsBase class is set to false. This ensures that new settings will be recognized, and all of your old settings will be migrated forward. After loading the settings, examine the UpgradeRequired flag. If it is true, migrate the previous application setting forward by calling Upgrade() on the SettingsBase class. Immediately save back the new settings by calling Save() on the SettingsBase class. These steps can also be done during application initialization.
		/// </summary>
		private static void UpgradeUserSettings()
		{
			var settings = Solrilin.Sigmatek.LeadframeLoader.Properties.Settings.Default;
			// Settings.Upgrade pulls forward previously stored user values; clearing
			// UpgradeSettings and saving makes this happen only once.
			if (settings.UpgradeSettings)
			{
				settings.Upgrade();
				settings.UpgradeSettings = false;
				settings.Save();
			}

			// The resulting settings are traced once per process with the layout built by
			// GetAppConfig.
			Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
			Trace.WriteLine(GetAppConfig());
		}

		private static string GetAppConfig()
		{
			var settings = Solrilin.Sigmatek.LeadframeLoader.Properties.Settings.Default;

			var sb = new StringBuilder();

			// Names are padded to 47 columns; string values are wrapped in quotes and numbers or
			// flags are not.
			string numberFormat = "{0,-47}: {1}";
			string stringFormat = "{0,-47}: '{1}'";

			sb.AppendLine(string.Format(stringFormat, nameof(settings.IPAddress), settings.IPAddress));
			sb.AppendLine(string.Format(stringFormat, nameof(settings.NameOfLastLeadframeParameters), settings.NameOfLastLeadframeParameters));
			sb.AppendLine(string.Format(numberFormat, nameof(settings.SupportsMagazineInfeedDischarge), settings.SupportsMagazineInfeedDischarge));

			return sb.ToString();
        }

        /// <summary>
        /// Send a command with a particular action parameter to the leadframe loader and wait for a busy flag
        /// </summary>
        /// <param name="loaderCommand">
        /// The loader command of the leadframe loader
        /// </param>
        /// <param name="maxWaitTime">
        /// The maximum wait time in seconds
        /// </param>
        /// <param name="cancellationToken">
        /// Token for cancelling the current operation on the automatic handler
        /// </param>
        internal void SendLoaderCommand(tLoaderCommands loaderCommand, double maxWaitTime, CancellationToken cancellationToken)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2}: {3:F1})", Utils45.GetNameOfCallingFunction(nameof(SendLoaderCommand)), loaderCommand, nameof(maxWaitTime), maxWaitTime));

            // A pending alarm is reset with one write and no wait before the command is sent.
            if (this.SystemMaster.AlarmNr.Value != tSystemAlarms.Alarm_None)
            {
                Trace.WriteLine($"  resetting {nameof(SystemMaster.AlarmNr)}: {SystemMaster.AlarmNr}");
                this.Write(this.SystemMaster.ResetAlarms, 1, log: true);
            }

            // The command is refused outright when the system is not running; callers bring it up
            // through the common state check beforehand.
            if (!SystemRunning)
            {
                throw new LeadframeLoaderException("Leadframe loader should be started first", ApplicationErrors.LeadframeLoaderShouldBeStartedFirst);
            }

            // Except for Lc_CancelAction, both busy flags must be clear within 1 s each before a
            // new command starts.
            if (loaderCommand != tLoaderCommands.Lc_CancelAction)
            {
                Trace.WriteLine($" ActionBusy state: {PlcLeadframeLoader.ActionBusy.Value}");
                // Wait to leave the busy state
                WaitActionBusyFlag(false, BusyFlagsWaitTimeSeconds, cancellationToken);
                WaitCommandBusyFlag(false, BusyFlagsWaitTimeSeconds, cancellationToken);
            }
            
            // Handshake: raise CommandBusy and see it set, write the command, then wait up to
            // maxWaitTime for CommandBusy to clear. Lc_ChangeMagazine skips the final wait.
            this.Write(PlcLeadframeLoader.CommandBusy, 1, log: true);
            WaitCommandBusyFlag(true, BusyFlagsWaitTimeSeconds, cancellationToken);
            try
            {
                this.Write(PlcLeadframeLoader.Command, (uint)loaderCommand, log: true);
                // Wait to return to non-busy state
                if (loaderCommand != tLoaderCommands.Lc_ChangeMagazine)
                {
                    WaitCommandBusyFlag(false, maxWaitTime, cancellationToken);
                }
            }
            catch (LeadframeLoaderTimeoutException)
            {
                // After a timeout or cancellation, Command is set back to Lc_Idle before
                // rethrowing; other exceptions leave the command as written.
                this.Write(PlcLeadframeLoader.Command, (uint)tLoaderCommands.Lc_Idle, log: true);
                throw;
            }
            catch (OperationCanceledException)
            {
                this.Write(PlcLeadframeLoader.Command, (uint)tLoaderCommands.Lc_Idle, log: true);
                throw;
            }
        }

        private void WaitActionBusyFlag(bool expectedValue, double maxWaitTime, CancellationToken cancellationToken)
        {
            // Don't wait if the value is known
            if (PlcLeadframeLoader.ActionBusy.Value == expectedValue)
            {
                return;
            }

            DateTime timeout = DateTime.Now + TimeSpan.FromSeconds(maxWaitTime);

            while (PlcLeadframeLoader.ActionBusy.Value != expectedValue)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The deadline is checked on each pass, so with maxWaitTime 1 the first check
                // after more than 1 s throws a timeout exception.
                if (timeout - DateTime.Now < TimeSpan.FromSeconds(0))
                {
                    throw new LeadframeLoaderTimeoutException(string.Format(CultureInfo.InvariantCulture, "Timeout while waiting {0:F1} [s] for ActionBusy = {1}", maxWaitTime, expectedValue), ApplicationErrors.TimeoutWhileWaitingForActionBusyFlag);
                }
            }
        }

        private void WaitCommandBusyFlag(bool expectedValue, double maxWaitTime, CancellationToken cancellationToken)
        {
            // Don't wait if the value is known
            if (PlcLeadframeLoader.CommandBusy.Value == expectedValue)
            {
                return;
            }

            DateTime timeout = DateTime.Now + TimeSpan.FromSeconds(maxWaitTime);

            while (PlcLeadframeLoader.CommandBusy.Value != expectedValue)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (timeout - DateTime.Now < TimeSpan.FromSeconds(0))
                {
                    throw new LeadframeLoaderTimeoutException(string.Format(CultureInfo.InvariantCulture, "Timeout while waiting {0:F1} [s] for CommandBusy = {1}", maxWaitTime, expectedValue), ApplicationErrors.TimeoutWhileWaitingForCommandBusyFlag);
                }
            }
        }

        private void WaitSystemFlag(bool expectedValue, double maxWaitTime, tSystemState flag, string flagName, CancellationToken cancellationToken)
        {
            // Shared by the three system flag waits; it returns immediately when the flag already
            // matches.
            if ((SystemMaster.SystemState.Value.HasFlag(flag)) == expectedValue)
            {
                return;
            }

            DateTime timeout = DateTime.Now + TimeSpan.FromSeconds(maxWaitTime);

            while (SystemMaster.SystemState.Value.HasFlag(flag) != expectedValue)
            {
                cancellationToken.ThrowIfCancellationRequested();

                TimeSpan timeRemaining = timeout - DateTime.Now;
                if (timeRemaining < TimeSpan.FromSeconds(0))
                {
                    throw new LeadframeLoaderTimeoutException(string.Format(CultureInfo.InvariantCulture, "{0}: Timeout while waiting {1:F1} [s] for {2} = {3}", GetType().Name, maxWaitTime, flagName, expectedValue), ApplicationErrors.TimeoutWhileWaitingSystemStopping);
                }

                // Progress is reported every 0.5 s with the remaining seconds right-aligned in
                // four characters: 42.3 s shows as "  42".
                Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "{0}: Waiting max {1,4:F0} [s] for {2}", GetType().Name, timeRemaining.TotalSeconds, flagName));
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.5));
            }
        }

        private void WaitSystemInitializedFlag(bool expectedValue, double maxWaitTime, CancellationToken cancellationToken)
        {
            this.WaitSystemFlag(expectedValue, maxWaitTime, tSystemState.SystemInitialized, nameof(tSystemState.SystemInitialized), cancellationToken);
        }

        private void WaitSystemRunningFlag(bool expectedValue, double maxWaitTime, CancellationToken cancellationToken)
        {
            this.WaitSystemFlag(expectedValue, maxWaitTime, tSystemState.SystemRunning, nameof(tSystemState.SystemRunning), cancellationToken);
        }

        private void WaitSystemStoppingFlag(bool expectedValue, double maxWaitTime, CancellationToken cancellationToken)
        {
            this.WaitSystemFlag(expectedValue, maxWaitTime, tSystemState.SystemStopping, nameof(tSystemState.SystemStopping), cancellationToken);
        }

        private void WaitClearanceBusyFlag(double maxWaitTime, CancellationToken cancellationToken)
        {
            Trace.WriteLine(string.Format("LeadframeLoader.WaitClearanceBusyFlag: PlcLeadframeLoader.ActionBusy.Value = {0}", PlcLeadframeLoader.ActionBusy.Value));
            Trace.WriteLine(string.Format("LeadframeLoader.WaitClearanceBusyFlag: PlcLeadframeLoader.CommandBusy.Value = {0}", PlcLeadframeLoader.CommandBusy.Value));
            // Only ActionBusy is waited on; CommandBusy is merely traced.
            if (!PlcLeadframeLoader.ActionBusy.Value)
            {
                return;
            }

            Trace.WriteLine("Wait for !LeadframeLoader.ActionBusy");
            DateTime timeout = DateTime.Now + TimeSpan.FromSeconds(maxWaitTime);

            // Keep on monitoring as long as the ActionBusy flag is still set
            while (PlcLeadframeLoader.ActionBusy.Value)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (timeout - DateTime.Now < TimeSpan.FromSeconds(0))
                {
                    // On timeout the adjust axes that are still busy are named in the message, for
                    // example "(busy adjusting leadframe width, magazine length)".
                    List<string> busyAxes = new List<string>();
                    if (Adjust_LeadframeWidth.ActionBusy.Value)
                    {
                        busyAxes.Add("leadframe width");
                    }

                    if (Adjust_MagazineWidth.ActionBusy.Value)
                    {
                        busyAxes.Add("magazine width");
                    }

                    if (Adjust_MagazineLength.ActionBusy.Value)
                    {
                        busyAxes.Add("magazine length");
                    }

                    string errorMessage = string.Format(CultureInfo.InvariantCulture, "Timeout while waiting {0:F1} [s] for loader to become ready", maxWaitTime);
                    if (busyAxes.Count > 0)
                    {
                        errorMessage += string.Format(" (busy adjusting {0})", string.Join(", ", busyAxes));
                    }

                    throw new LeadframeLoaderTimeoutException(errorMessage, ApplicationErrors.TimeoutWhileWaitingForClearBusyFlag);
                }

                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.3));
            }

            Trace.WriteLine("!LeadframeLoader.ActionBusy");
        }
        internal void ControlManually(CancellationToken cancellationToken)
        {
            // The system is stopped first, then external control is released; access denied at
            // that point is treated as expected.
            TryStopSystemRunning(cancellationToken);
            try
            {
                this.Write(this.SystemMaster.ExternallyControlledObject, (uint)0, log: true);
            }
            catch (AccessDeniedSigmaTekException exc)
            {
                Utils.HandleExpectedException(exc, false, false);
            }
        }

        internal void TryStopSystemRunning(CancellationToken cancellationToken)
        {
            try
            {
                // Nothing to stop before Initialize has assigned SystemMaster.
                if (SystemMaster == null)
                {
                    return;
                }

                if (SystemMaster.SystemState.Value.HasFlag(tSystemState.SystemRunning))
                {
                    MimicStopButtonPress();
                }

                // A stop press followed by short waits for clearance and for SystemStopping;
                // timeouts here are only reported.
                WaitClearanceBusyFlag(2, cancellationToken);

                WaitSystemStoppingFlag(true, 0.2, cancellationToken);
            }
            catch (LeadframeLoaderTimeoutException exc1)
            {
                Utils.HandleExpectedException(exc1, false, false);
            }

            try
            {
                // A second, separate wait of up to 1 s for SystemStopping to clear; its timeout is
                // only reported too.
                WaitSystemStoppingFlag(false, 1, cancellationToken);
            }
            catch (LeadframeLoaderTimeoutException exc2)
            {
                Utils.HandleExpectedException(exc2, false, false);
            }
        }

        /// <param name="variableName">
        /// Variable name
        /// </param>
        /// <param name="value">
        /// Value
        /// </param>
        public override void ParseIncomingmessage(string variableName, uint value)
        {
            try
            {
                // "SystemMaster.AlarmNr" gives server "SystemMaster" and member "AlarmNr". A name
                // without a dot throws IndexOutOfRangeException, which the catch below handles.
                string[] paramName = variableName.Split('.');
                string serverName = paramName[0];
                string tmpValue = paramName[1];

                // Unknown server names match no case and are ignored without a message.
                switch (serverName)
                {
                    case "PLC_Info":
                        this.PLC_Info.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "SystemMaster":
                        this.SystemMaster.Parse(Format, variableName, tmpValue, value);
                        break;
                    // The PLC prefix "LeadframeLoader" is routed to PlcLeadframeLoader.
                    case "LeadframeLoader":
                        this.PlcLeadframeLoader.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "Adjust_LeadframeWidth":
                        this.Adjust_LeadframeWidth.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "Adjust_MagazineLength":
                        this.Adjust_MagazineLength.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "Adjust_MagazineWidth":
                        this.Adjust_MagazineWidth.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "Ac_Injector":
                        this.Ac_Injector.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "Ac_MagStopper":
                        this.Ac_MagStopper.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "Ac_Pusher":
                        this.Ac_Pusher.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "M2Q_MagazineBelts":
                        this.M2Q_MagazineBelts.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "FilterInGap":
                        this.FilterInGap.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "FilterOutGap":
                        this.FilterOutGap.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "FilterPositionInject":
                        this.FilterPositionInject.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "StepperController_Belt":
                        this.StepperController_Belt.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "StepperController_Ejector":
                        this.StepperController_Ejector.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "StepperController_Zaxis":
                        this.StepperController_Zaxis.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "StepperController_LeadframeWidth":
                        this.StepperController_LeadframeWidth.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "StepperController_MagazineLength":
                        this.StepperController_MagazineLength.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "StepperController_MagazineWidth":
                        this.StepperController_MagazineWidth.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "ST011_IO1":
                        this.ST011_IO1.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "ST011_IO2":
                        this.ST011_IO2.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "ST011_IO3":
                        this.ST011_IO3.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "ST011_IO4":
                        this.ST011_IO4.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "ST011_IO5":
                        this.ST011_IO5.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "ST011_IO6":
                        this.ST011_IO6.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "RecipeExternal":
                        this.RecipeExternal.Parse(Format, variableName, tmpValue, value);
                        break;
                    case "RecipeTeachIn":
                        this.RecipeTeachIn.Parse(Format, variableName, tmpValue, value);
                        break;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

		#endregion
		#region Application-specific functions

		/// <summary>
		/// If there are any alarms, this function resets the alarms and calls the start functionality (in order to restore the machine ready to run mode)
		/// </summary>
		internal void ResetAlarmsAndStart()
        {
            Utils45.LogFunctionCall(this, "ResetAlarmsAndStart");

            // No alarm means a single start press; a pending alarm gets at most two rounds of
            // reset and start, 0.2 s apart.
            if (this.SystemMaster.AlarmNr.Value == tSystemAlarms.Alarm_None)
            {
                Trace.WriteLine("No alarms, just start");
                MimicStartButtonPress(false);
            }
            else
            {
                int iter = 0;
                while (this.SystemMaster.AlarmNr.Value != tSystemAlarms.Alarm_None)
                {
                    Trace.WriteLine($"  SystemMaster.{nameof(SystemMaster.AlarmNr)} = {this.SystemMaster.AlarmNr.Value}");
                    this.Write(this.SystemMaster.ResetAlarms, 1, log: true);
                    MimicStartButtonPress(false);
                    // After the second round the loop stops even if the alarm remains, without
                    // throwing.
                    if ((++iter) >= 2)
                    {
                        break;
                    }

                    Thread.Sleep(TimeSpan.FromSeconds(0.2));
                }
            }
        }

		internal void GoToSlot(int slotNr, CancellationToken cancellationToken)
		{
			Trace.WriteLine($"{Utils45.GetNameOfCallingFunction(nameof(GoToSlot))}({slotNr})");

			// Same order as the transfers, slot number first and then the move command, but
			// without any magazine check.
			Write(PlcLeadframeLoader.NewSlot, (uint)slotNr, log: true);

			SendLoaderCommand(tLoaderCommands.Lc_GoToNewSlotNr, MaxTimeGoToSlotNr, cancellationToken);
		}

		private void AssertNoMagazinePresent(string parameterToChange)
		{
			// Carries the parameter's name, so SetRecipeParameters can show the operator which
			// value needs an empty loader.
			if (MagazinePresent())
			{
				throw new OnlyChangeMagazineParametersWhenNoMagazinePresentException(parameterToChange);
			}
		}

		private SigmaTekServer FindServer(string serverName)
		{
			// Names must match exactly, case included; null entries in the list are skipped.
			if (this._servers == null)
			{
				throw new CannotFindServerException("No servers", ApplicationErrors.NoServers);
			}

			foreach (SigmaTekServer server in this._servers)
			{
				if (server != null)
				{
					if (server.ServerName == serverName)
					{
						return server;
					}
				}
			}

			throw new CannotFindServerException("server '" + serverName + "' not found", ApplicationErrors.CannotFindServer);
		}

		#endregion
		#region Serialization

		public XmlSchema GetSchema()
		{
			// IXmlSerializable convention: no schema is supplied.
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// The root element is stepped over and every non-empty child element is handed to the
			// server of the same name. Empty elements are ignored.
			while (reader.Read())
			{
				try
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (!reader.IsEmptyElement)
							{
								try
								{
									string name = reader.Name;
									if (name == elementRoot)
									{
										reader.MoveToElement();
										continue;
									}

									// Try to assign this XML element to the right server
									FindServer(name).ReadXml(reader);
								}
								catch (CannotFindServerException exc)
								{
									// An element without a matching server is reported and the
									// reader returns to that element before continuing.
									Utils.HandleException(exc, false);
									reader.MoveToElement();
								}
							}
							break;
						case XmlNodeType.EndElement:
							// The first EndElement reached here is consumed and ends the read.
							reader.ReadEndElement();
							return;
					}
				}
				catch (Exception exc)
				{
					// Errors on one node are reported and reading continues with the next node.
					Utils.HandleException(exc, false);
				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			// Mirror of ReadXml: one element per non-null server, named after the server and
			// wrapped in the root element.
			writer.WriteStartElement(elementRoot);
			if (this._servers != null)
			{
				foreach (SigmaTekServer server in this._servers)
				{
					if (server != null)
					{
						writer.WriteStartElement(server.ServerName);
						server.WriteXml(writer);
						writer.WriteEndElement();
                        }
				}
			}
			writer.WriteEndElement();
        }

		public void ReadXmlConfig(XmlReader reader)
		{
			// Each child element is passed to ReadXmlElementConfig by name.
			XmlUtils.ReadXml(reader, ReadXmlElementConfig);
		}

		public void WriteXmlConfig(XmlWriter writer)
		{
			writer.WriteElementString(nameof(IPAddressAsString), this.IPAddressAsString);
			writer.WriteElementString(nameof(SupportsMagazineInfeedDischarge), this.SupportsMagazineInfeedDischarge.ToString());
			// Doubles use the "R" format with the invariant culture, so they parse back to the
			// same value whatever the machine's locale.
			writer.WriteElementString(nameof(MaxTimeGoToSlotNr), this.MaxTimeGoToSlotNr.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString(nameof(MaxTimeLeadframeFromLoaderToTester), this.MaxTimeLeadframeFromLoaderToTester.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString(nameof(MaxTimeLeadframeFromTesterToLoader), this.MaxTimeLeadframeFromTesterToLoader.ToString("R", CultureInfo.InvariantCulture));
        }

		private void ReadXmlElementConfig(XmlReader reader, string elementName)
		{
			switch (elementName)
			{
				case nameof(IPAddressAsString):
					this.IPAddressAsString = reader.ReadString();
					break;
				case nameof(SupportsMagazineInfeedDischarge):
					// bool.Parse accepts the "True" or "False" that WriteXmlConfig produces; any
					// other text throws.
					this.SupportsMagazineInfeedDischarge = bool.Parse(reader.ReadString());
					break;
				case nameof(MaxTimeGoToSlotNr):
					this.MaxTimeGoToSlotNr = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
					break;
				case nameof(MaxTimeLeadframeFromLoaderToTester):
					this.MaxTimeLeadframeFromLoaderToTester = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
					break;
				case nameof(MaxTimeLeadframeFromTesterToLoader):
					this.MaxTimeLeadframeFromTesterToLoader = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
					break;
				default:
					// Unknown elements are handed to XmlUtils.HandleUnhandledElement together with
					// this type.
					XmlUtils.HandleUnhandledElement(reader, elementName, this.GetType());
					break;
			}
		}
		#endregion

		public bool UseAdjustMotors
		{
			get
			{
				return this._useAdjustMotors;
			}
			private set
			{
				// Changes are traced as well as announced, so the log shows which magazine
				// detection rule was in effect.
				if (this._useAdjustMotors != value)
				{
					this._useAdjustMotors = value;
					OnPropertyChanged(nameof(UseAdjustMotors));
					Trace.WriteLine(string.Format("{0} = {1}", nameof(UseAdjustMotors), this.UseAdjustMotors));
				}
			}
		}

        public event EventHandler<SaveConfigurationRequestEventArgs> SaveConfigurationRequested;

        public byte[] GetConfiguration()
        {
            // Serializes the same values as WriteXmlConfig, under this type's name.
            return XmlUtils.GetConfiguration(this.WriteXmlConfig, this.GetType().Name);
        }

        public void SetConfiguration(byte[] bytes)
        {
            // Applies bytes from GetConfiguration through ReadXmlConfig.
            XmlUtils.SetConfiguration(bytes, this.ReadXmlConfig, this.GetType().Name);
        }

        internal void RequestSaveConfiguration()
        {
            // Sends the name and the current configuration bytes; the null-conditional skips the
            // call when nothing subscribes.
            this.SaveConfigurationRequested?.Invoke(this, new SaveConfigurationRequestEventArgs(this.Name, this.GetConfiguration()));
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only an explicit dispose of a connected loader stops the system and hands
                // control back before the base class releases the connection.
                if (disposing && this.Connected)
                {
                    ControlManually(default(CancellationToken));
                }

                _disposed = true;
                base.Dispose(disposing);
            }
        }
    }
}
