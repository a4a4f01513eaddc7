/*
 * Builds a set of FabLink SECS/GEM services from a container, wires them into one central service,
 * and then forwards each public call to the sub-service that handles it. Call
 * InitializeLoadportBarcodeScannerServiceUI and InitializeSubstrateMapServiceUI first, because
 * InitializeSecsGemImplUsingFabLink hands over whatever those fields hold at that moment. Every
 * other member, including InjectMapVariableNameToFieldNameService, dereferences fields that only
 * InitializeSecsGemImplUsingFabLink assigns, so calling them earlier throws a
 * NullReferenceException. The SecsGemImplUsingFabLink model passed at initialization is shared
 * state: GetModuleServiceState reads from it and SaveConfiguration copies from it into the
 * application settings.
 */
using WELRORA.Keyence.Barcode.Scanner.ServiceUI;
using WELRORA.SecsGemUsingFabLink.Bootstrap;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.SecsGemUsingFabLink.Services;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.ApplicationService.Models;
using WELRORA.SecsGemDataStructures;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.SigmaInterfaces;
using WELRORA.SubstrateMapService.ServiceUI;
using WELRORA.MapToFieldNamesService.ServiceUI;
using Settings = WELRORA.SecsGemUsingFabLink.Properties.Settings;

namespace WELRORA.SecsGemUsingFabLink.ServiceUI
{
    /// <summary>
    /// Apart from the setup in InitializeSecsGemImplUsingFabLink and the settings copy in
    /// SaveConfiguration, each member passes its arguments through unchanged and returns the
    /// sub-service's result as is.
    /// </summary>
    public class SecsGemUsingFablinkServiceUI : ISecsGemUsingFablinkServiceUI
    {
        #region Variables
        /// <summary>
        /// Read only once, when InitializeSecsGemImplUsingFabLink passes it to the carrier
        /// management setup, so assigning it again after initialization does not reach the
        /// services.
        /// </summary>
        private IBarcodeScannerServiceUI _barcodeScannerServiceUI;
        /// <summary>
        /// Central service that receives every other resolved service in
        /// InitializeSecsGemImplUsingFabLink and handles recipe, wafer hand-off and abort calls.
        /// </summary>
        private ISecsGemUsingFablinkService _secsGemUsingFablinkService;
        private ISecsGemUsingFablinkCarrierManagementService _secsGemUsingFablinkCarrierManagementService;
        private ISecsGemUsingFablinkCommunicationClientService _secsGemUsingFablinkCommunicationClientService;
        private ISecsGemUsingFablinkControlJobService _secsGemUsingFablinkControlJobService;
        private ISecsGemUsingFablinkEquipmentPerformanceTrackingService _secsGemUsingFablinkEquipmentPerformanceTrackingService;
        private ISecsGemUsingFablinkObjectService _secsGemUsingFablinkObjectService;
        private ISecsGemUsingFablinkProcessJobService _secsGemUsingFablinkProcessJobService;
        private ISecsGemUsingFablinkProcessProgramManagementService _secsGemUsingFablinkProcessProgramManagementService;
        private ISecsGemUsingFablinkSubstrateTrackingService _secsGemUsingFablinkSubstrateTrackingService;
        private ISecsGemUsingFablinkTerminalService _secsGemUsingFablinkTerminalService;
        /// <summary>
        /// Also published through the public property of the same name, and cast to
        /// IGetStripmapFromRemote for the substrate map calls; that cast throws
        /// InvalidCastException if the resolved type does not implement that interface.
        /// </summary>
        private ISecsGemUsingFablinkWaferLoaderRemoteHostService _secsGemUsingFablinkWaferLoaderRemoteHostService;
        /// <summary>
        /// Like the barcode scanner field, it is read only during
        /// InitializeSecsGemImplUsingFabLink, where the wafer loader remote host setup receives it.
        /// </summary>
        private ISubstrateMapServiceUI _substrateMapServiceUI;
        // SECSGEM
        private SecsGemImplUsingFabLink _secsGemImplUsingFabLink;
        #endregion Variables

        #region Properties
        /// <summary>
        /// Defaults to the FabLink service id; the public setter lets the host assign a different
        /// one.
        /// </summary>
        public ServiceIds ServiceId { get; set; } = ServiceIds.SecsGemImplUsingFabLinkService;

        /// <summary>
        /// Assigned the same instance as the private field at the end of initialization. Replacing
        /// it later does not change the field that GetSubstrateMapData and the other forwarding
        /// methods use.
        /// </summary>
        public ISecsGemUsingFablinkWaferLoaderRemoteHostService SecsGemUsingFablinkWaferLoaderRemoteHostService { get; set; }
        #endregion

        /// <summary>
        /// Must run before InitializeSecsGemImplUsingFabLink; otherwise the carrier management
        /// service receives whatever this field held then.
        /// </summary>
        public void InitializeLoadportBarcodeScannerServiceUI(IBarcodeScannerServiceUI barcodeScannerServiceUI)
        {
            _barcodeScannerServiceUI = barcodeScannerServiceUI;
        }

        /// <summary>
        /// Must run before InitializeSecsGemImplUsingFabLink, for the same reason as the barcode
        /// scanner setter.
        /// </summary>
        public void InitializeSubstrateMapServiceUI(ISubstrateMapServiceUI substrateMapServiceUI)
        {
            _substrateMapServiceUI = substrateMapServiceUI;
        }

        /// <summary>
        /// Resolves all services, stores them in fields, and feeds them into the central service
        /// one at a time, so a sub-service is always stored before it is handed over.
        /// </summary>
        public void InitializeSecsGemImplUsingFabLink(IRemotelyControllableBondTester bondTester, SecsGemImplUsingFabLink secsGemImplUsingFabLink, SecsGemServiceSettings secsGemConfigModel)
        {
            // A new container is bootstrapped and built on every call. Calling this method again
            // replaces every service field with whatever the new container resolves.
            SecsGemUsingFablinkSetupContainer c = new SecsGemUsingFablinkSetupContainer();
            GenericContainerBuilder b = c.Bootstrap();
            b.Build();

            _secsGemImplUsingFabLink = secsGemImplUsingFabLink;

            // to instantiate all services
            _secsGemUsingFablinkCarrierManagementService = b.Resolve<ISecsGemUsingFablinkCarrierManagementService>();
            _secsGemUsingFablinkCommunicationClientService = b.Resolve<ISecsGemUsingFablinkCommunicationClientService>();
            _secsGemUsingFablinkControlJobService = b.Resolve<ISecsGemUsingFablinkControlJobService>();
            _secsGemUsingFablinkEquipmentPerformanceTrackingService = b.Resolve<ISecsGemUsingFablinkEquipmentPerformanceTrackingService>();
            _secsGemUsingFablinkObjectService = b.Resolve<ISecsGemUsingFablinkObjectService>();
            _secsGemUsingFablinkProcessJobService = b.Resolve<ISecsGemUsingFablinkProcessJobService>();
            _secsGemUsingFablinkProcessProgramManagementService = b.Resolve<ISecsGemUsingFablinkProcessProgramManagementService>();
            _secsGemUsingFablinkSubstrateTrackingService = b.Resolve<ISecsGemUsingFablinkSubstrateTrackingService>();
            _secsGemUsingFablinkTerminalService = b.Resolve<ISecsGemUsingFablinkTerminalService>();
            _secsGemUsingFablinkWaferLoaderRemoteHostService = b.Resolve<ISecsGemUsingFablinkWaferLoaderRemoteHostService>();
            _secsGemUsingFablinkService = b.Resolve<ISecsGemUsingFablinkService>();

            // The model and configuration go to the central service before any sub-service does.
            _secsGemUsingFablinkService.InitializeSecsGemImplUsingFabLink(bondTester, _secsGemImplUsingFabLink, secsGemConfigModel);
            _secsGemUsingFablinkService.InitializeCommunicationClientService(_secsGemUsingFablinkCommunicationClientService);
            _secsGemUsingFablinkService.InitializeProcessProgramManagementService(_secsGemUsingFablinkProcessProgramManagementService);
            _secsGemUsingFablinkService.InitializeTerminalService(_secsGemUsingFablinkTerminalService);
            _secsGemUsingFablinkService.InitializeObjectService(_secsGemUsingFablinkObjectService);
            _secsGemUsingFablinkService.InitializeSecsGemUsingFablinkEquipmentPerformanceTrackingService(_secsGemUsingFablinkEquipmentPerformanceTrackingService);
            // Carrier management is the only setup that receives the barcode scanner UI stored
            // earlier.
            _secsGemUsingFablinkService.InitializeCarrierManagementService(_secsGemUsingFablinkCarrierManagementService, _barcodeScannerServiceUI);
            // The process job setup also receives the communication client service, so both are
            // passed together.
            _secsGemUsingFablinkService.InitializeSecsGemUsingFablinkProcessJobService(_secsGemUsingFablinkProcessJobService, _secsGemUsingFablinkCommunicationClientService);
            _secsGemUsingFablinkService.InitializeControlJobService(_secsGemUsingFablinkControlJobService);
            _secsGemUsingFablinkService.InitializeSecsGemUsingFablinkSubstrateTrackingService(_secsGemUsingFablinkSubstrateTrackingService);
            // The wafer loader remote host setup receives the object, carrier management and
            // substrate map services as well. All of them are already resolved or stored at this
            // point.
            _secsGemUsingFablinkService.InitializeSecsGemUsingFablinkWaferLoaderRemoteHostService(
                _secsGemUsingFablinkWaferLoaderRemoteHostService,
                _secsGemUsingFablinkObjectService,
                _secsGemUsingFablinkCarrierManagementService,
                _substrateMapServiceUI);

            // Publishes the same instances through the public properties once wiring is complete.
            SecsGemUsingFablinkWaferLoaderRemoteHostService = _secsGemUsingFablinkWaferLoaderRemoteHostService;
            SecsGemImplUsingFabLink = secsGemImplUsingFabLink;
        }

        public void Abort()
        {
            _secsGemUsingFablinkService.Abort();
        }

        /// <summary>
        /// ConfigureAwait(false) lets the continuation resume without the caller's synchronization
        /// context. The bool from the carrier management service is returned unchanged.
        /// </summary>
        public async Task<bool> CarrierMovedToClampedAsync()
        {
            return await _secsGemUsingFablinkCarrierManagementService.CarrierMovedToClampedAsync().ConfigureAwait(false);
        }

        public async Task<bool> CarrierMovedToUnloadPositionAsync()
        {
            return await _secsGemUsingFablinkCarrierManagementService.CarrierMovedToUnloadPositionAsync().ConfigureAwait(false);
        }

        public async Task<bool> CarrierMovedToTesterAsync()
        {
            return await _secsGemUsingFablinkCarrierManagementService.CarrierMovedToTesterAsync().ConfigureAwait(false);
        }

        public async Task<bool> CarrierProcessingFinishedAsync()
        {
            return await _secsGemUsingFablinkCarrierManagementService.CarrierProcessingFinishedAsync().ConfigureAwait(false);
        }

        public async Task<bool> CarrierProcessingStartedAsync()
        {
            return await _secsGemUsingFablinkCarrierManagementService.CarrierProcessingStartedAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The three module status methods forward to the equipment performance tracking service
        /// along with the caller's cancellation token.
        /// </summary>
        public async Task<bool> ChangeModuleStatusBlockedAsync(EPTTrackerModule eptTrackerModule, EPTTrackerModuleBlockedReason blockedReason, string reasonText, CancellationToken cancellationToken)
        {
            return await _secsGemUsingFablinkEquipmentPerformanceTrackingService.ChangeModuleStatusBlockedAsync(eptTrackerModule, blockedReason, reasonText, cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> ChangeModuleStatusBusyAsync(EPTTrackerModule eptTrackerModule, string taskName, EPTTrackerModuleTaskType taskType, CancellationToken cancellationToken)
        {
            return await _secsGemUsingFablinkEquipmentPerformanceTrackingService.ChangeModuleStatusBusyAsync(eptTrackerModule, taskName, taskType, cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> ChangeModuleStatusIdleAsync(EPTTrackerModule eptTrackerModule, CancellationToken cancellationToken)
        {
            return await _secsGemUsingFablinkEquipmentPerformanceTrackingService.ChangeModuleStatusIdleAsync(eptTrackerModule, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Routed to the carrier management service, not to the communication client service, even
        /// though it changes the FabLink service state.
        /// </summary>
        public async Task<bool> ChangeServiceStatusAsync(FabLinkServiceState fabLinkServiceState, CancellationToken cancellationToken)
        {
            return await _secsGemUsingFablinkCarrierManagementService.ChangeServiceStatusAsync(fabLinkServiceState, cancellationToken).ConfigureAwait(false);
        }

        public void ClearAllRecipes()
        {
            _secsGemUsingFablinkService.ClearAllRecipes();
        }

        /// <summary>
        /// Reads SendCustomMessageToHost from the argument, not from the stored model, so a caller
        /// may pass a different instance than the one used at initialization.
        /// </summary>
        public void CustomMessageSend(SecsGemImplUsingFabLink secsGemImplUsingFabLink)
        {
            _secsGemUsingFablinkCommunicationClientService.SendCustomMessage(secsGemImplUsingFabLink.SendCustomMessageToHost);
        }

        public async Task<bool> DoorOpenedAsync()
        {
            return await _secsGemUsingFablinkCarrierManagementService.DoorOpenedAsync().ConfigureAwait(false);
        }

        public void DownloadAllRecipes()
        {
            _secsGemUsingFablinkService.DownloadAllRecipes();
        }

        /// <summary>
        /// Reads the module's entry straight from the model held since initialization; no service
        /// or host call is made.
        /// </summary>
        public EPTTrackerModuleState GetModuleServiceState(EPTTrackerModule eptTrackerModule)
        {
            return _secsGemImplUsingFabLink.EptTrackerModuleStateList[eptTrackerModule];
        }

        /// <summary>
        /// Returns nothing; any recipe list is produced by the central service, not by this method.
        /// </summary>
        public void GetRecipeList()
        {
            _secsGemUsingFablinkService.GetRecipeList();
        }

        /// <summary>
        /// Routed through the IGetStripmapFromRemote view of the wafer loader remote host service;
        /// the requested id is passed as given.
        /// </summary>
        public void GetSubstrateMapData(string id)
        {
            ((IGetStripmapFromRemote)_secsGemUsingFablinkWaferLoaderRemoteHostService).GetSubstrateMapData(id);
        }

        public void GetWaferFinish()
        {
            _secsGemUsingFablinkService.GetWaferFinish();
        }

        /// <summary>
        /// The three control state methods (offline, online local, online remote) each issue a
        /// single call to the communication client service.
        /// </summary>
        public void GoToOffline()
        {
            _secsGemUsingFablinkCommunicationClientService.GoToOffline();
        }

        public void GoToOnlineLocal()
        {
            _secsGemUsingFablinkCommunicationClientService.GoToOnlineLocal();
        }

        public void GoToOnlineRemote()
        {
            _secsGemUsingFablinkCommunicationClientService.GoToOnlineRemote();
        }

        public async Task<bool> LoadPortCarrierPresentAsync()
        {
            return await _secsGemUsingFablinkCarrierManagementService.LoadPortCarrierPresentAsync().ConfigureAwait(false);
        }

        public void PrepareToReceiveWafer(CancellationToken cancellationToken)
        {
            _secsGemUsingFablinkService.PrepareToReceiveWafer(cancellationToken);
        }

        /// <summary>
        /// isUnitTest defaults to false and is passed to the central service unchanged.
        /// </summary>
        public void PutWaferFinish(CancellationToken cancellationToken, bool isUnitTest = false)
        {
            _secsGemUsingFablinkService.PutWaferFinish(cancellationToken, isUnitTest);
        }

        /// <summary>
        /// The slot list is passed on as given; this method does not check it.
        /// </summary>
        public async Task<bool> ReadAndSendSlotMapAsync(List<string> slotList)
        {
            return await _secsGemUsingFablinkCarrierManagementService.ReadAndSendSlotMapAsync(slotList).ConfigureAwait(false);
        }

        /// <summary>
        /// The callback goes to the communication client service, and this class keeps no reference
        /// to it.
        /// </summary>
        public void RegisterCurrentCarrierManagementState(Func<CurrentCarrierManagementStateRequest, CurrentCarrierManagementStateResponse> handler)
        {
            _secsGemUsingFablinkCommunicationClientService.RegisterCurrentCarrierManagementState(handler);
        }

        public void RegisterCurrentCarrierSlotMapState(Func<CurrentCarrierSlotMapStateRequest, CurrentCarrierSlotMapStateResponse> handler)
        {
            _secsGemUsingFablinkCommunicationClientService.RegisterCurrentCarrierSlotMapState(handler);
        }

        /// <summary>
        /// The four substrate movement methods forward to the substrate tracking service with the
        /// caller's token.
        /// </summary>
        public async Task<bool> RemoveSubstrateAsync(CancellationToken cancellationToken)
        {
            return await _secsGemUsingFablinkSubstrateTrackingService.RemoveSubstrateAsync(cancellationToken).ConfigureAwait(false);
        }

        public void ReportBarcode(string barcode)
        {
            _secsGemUsingFablinkCommunicationClientService.ReportBarcode(barcode);
        }

        /// <summary>
        /// Uses the same IGetStripmapFromRemote cast as GetSubstrateMapData.
        /// </summary>
        public void ReportSubstrateProcessingComplete()
        {
            ((IGetStripmapFromRemote)_secsGemUsingFablinkWaferLoaderRemoteHostService).ReportSubstrateProcessingComplete();
        }

        public void SendCommandProcessWafer()
        {
            _secsGemUsingFablinkService.SendCommandProcessWafer();
        }

        /// <summary>
        /// Set to the same instance as the private model field during initialization. Assigning it
        /// afterwards does not affect GetModuleServiceState or SaveConfiguration, which read the
        /// field.
        /// </summary>
        public SecsGemImplUsingFabLink SecsGemImplUsingFabLink { get; set; }

        public void SendTerminalMessage(string message)
        {
            _secsGemUsingFablinkTerminalService.SendMessage(message);
        }

        /// <summary>
        /// Copies selected model values into the application settings and persists them with a
        /// single Save at the end.
        /// </summary>
        public void SaveConfiguration()
        {
            Settings.Default.BincodesIncomingMapData = _secsGemImplUsingFabLink.BincodesIncomingMapData;
            Settings.Default.BincodeInspect = _secsGemImplUsingFabLink.BinDefinitionsOutgoingMapData.Find(b => b.Name == "Inspect bin").Bincode;
            // Same exact-name lookup rule as the line above, here for "Non-inspect bin".
            Settings.Default.BincodeNonInspect = _secsGemImplUsingFabLink.BinDefinitionsOutgoingMapData.Find(b => b.Name == "Non-inspect bin").Bincode;
            // The enum is stored as its int value, so reading it back needs a cast to the enum
            // type.
            Settings.Default.ExportMode = (int)_secsGemImplUsingFabLink.ExportMode;
            Settings.Default.IfOnlineRemoteRecipeStartRequiresApprovalFromHost = _secsGemImplUsingFabLink.IfOnlineRemoteRecipeStartRequiresApprovalFromHost;
            Settings.Default.MoveToUnloadAutomatically = _secsGemImplUsingFabLink.MoveToUnloadAutomatically;
            Settings.Default.UseUserUnitsForForce = _secsGemImplUsingFabLink.UseUserUnitsForForce;
            // Until this call, the assignments above exist only in memory.
            Settings.Default.Save();
        }

        /// <summary>
        /// The substrate id and slot number go to the substrate tracking service unchanged.
        /// </summary>
        public async Task<bool> SubstrateIdReadAsync(string substrateId, int slotNumber, CancellationToken cancellationToken)
        {
            return await _secsGemUsingFablinkSubstrateTrackingService.SubstrateIdReadAsync(substrateId, slotNumber, cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> SubstrateMovesFromCarrierToEquipmentAsync(CancellationToken cancellationToken)
        {
            return await _secsGemUsingFablinkSubstrateTrackingService.SubstrateMovesFromCarrierToEquipmentAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> SubstrateMovesFromEquipmentToCarrierAsync(CancellationToken cancellationToken)
        {
            return await _secsGemUsingFablinkSubstrateTrackingService.SubstrateMovesFromEquipmentToCarrierAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> SubstrateMovesFromEquipmentToEquipmentAsync(CancellationToken cancellationToken)
        {
            return await _secsGemUsingFablinkSubstrateTrackingService.SubstrateMovesFromEquipmentToEquipmentAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> UnloadPortCarrierRemovedAsync()
        {
            return await _secsGemUsingFablinkCarrierManagementService.UnloadPortCarrierRemovedAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The three recipe methods (UpdateRecipes, UploadRecipe, UploadRecipeToSecsGemHost) each
        /// forward to the central service with no arguments.
        /// </summary>
        public void UpdateRecipes()
        {
            _secsGemUsingFablinkService.UpdateRecipes();
        }

        public void UploadRecipe()
        {
            _secsGemUsingFablinkService.UploadRecipe();
        }

        public void UploadRecipeToSecsGemHost()
        {
            _secsGemUsingFablinkService.UploadRecipeToSecsGemHost();
        }

        /// <summary>
        /// Both the communication client service and the wafer loader remote host service receive
        /// the same map service, so this must run after initialization has assigned them.
        /// </summary>
        public void InjectMapVariableNameToFieldNameService(IMapVariableNameToFieldNameServiceUI mapservice)
        {
            _secsGemUsingFablinkCommunicationClientService.InjectMapVariableNameToFieldNameService(mapservice);
            _secsGemUsingFablinkWaferLoaderRemoteHostService.InjectMapVariableNameToFieldNameService(mapservice);
        }
    }
}
