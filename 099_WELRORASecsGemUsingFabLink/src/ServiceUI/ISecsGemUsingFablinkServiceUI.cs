/*
 * Declares the facade the program calls for SECS/GEM over FabLink. Some members set it up by
 * handing in the barcode scanner, substrate map and variable-name mapping services, and the bond
 * tester with its implementation object and settings. The others cover control state, E87 carrier
 * steps, substrate moves, E116 module status, recipes, wafer handoff and terminal messages. The
 * awaitable ones return a bool success flag, while the void ones return nothing to the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.ApplicationService.Models;
using WELRORA.Keyence.Barcode.Scanner.ServiceUI;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.SecsGemUsingFabLink.Services;
using WELRORA.SigmaInterfaces;
using WELRORA.SubstrateMapService.ServiceUI;

namespace WELRORA.SecsGemUsingFabLink.ServiceUI
{
    /// <summary>The program's entry to SECS/GEM through FabLink (see <see cref="SecsGemUsingFablinkServiceUI"/>).</summary>
    public interface ISecsGemUsingFablinkServiceUI
    {
        ServiceIds ServiceId { get; set; }
        ISecsGemUsingFablinkWaferLoaderRemoteHostService SecsGemUsingFablinkWaferLoaderRemoteHostService { get; set; }
        SecsGemImplUsingFabLink SecsGemImplUsingFabLink { get; set; }
        void InitializeLoadportBarcodeScannerServiceUI(IBarcodeScannerServiceUI barcodeScannerServiceUI);
        void InitializeSubstrateMapServiceUI(ISubstrateMapServiceUI substrateMapServiceUI);
        /// <summary>
        /// Takes the bond tester, the FabLink implementation object and the settings together.
        /// ISecsGemUsingFablinkService declares the same signature.
        /// </summary>
        void InitializeSecsGemImplUsingFabLink(IRemotelyControllableBondTester bondTester, SecsGemImplUsingFabLink secsGemImplUsingFabLink, SecsGemServiceSettings secsGemConfigModel);
        void Abort();
        Task<bool> CarrierMovedToClampedAsync();
        Task<bool> CarrierMovedToUnloadPositionAsync();
        Task<bool> CarrierMovedToTesterAsync();
        Task<bool> CarrierProcessingFinishedAsync();
        Task<bool> CarrierProcessingStartedAsync();
        /// <summary>
        /// The three module status calls take an EPTTrackerModule and a cancellation token. Blocked
        /// also takes a reason and free text, and Busy takes a task name and an
        /// EPTTrackerModuleTaskType.
        /// </summary>
        Task<bool> ChangeModuleStatusBlockedAsync(EPTTrackerModule eptTrackerModule, EPTTrackerModuleBlockedReason blockedReason, string reasonText, CancellationToken cancellationToken);
        Task<bool> ChangeModuleStatusBusyAsync(EPTTrackerModule eptTrackerModule, string taskName, EPTTrackerModuleTaskType taskType, CancellationToken cancellationToken);
        Task<bool> ChangeModuleStatusIdleAsync(EPTTrackerModule eptTrackerModule, CancellationToken cancellationToken);
        /// <summary>
        /// Same signature as the carrier management service's ChangeServiceStatusAsync, with
        /// OutOfService or InService.
        /// </summary>
        Task<bool> ChangeServiceStatusAsync(FabLinkServiceState fabLinkServiceState, CancellationToken cancellationToken);
        void ClearAllRecipes();
        /// <summary>
        /// Receives the implementation object as an argument instead of reading the
        /// SecsGemImplUsingFabLink property.
        /// </summary>
        void CustomMessageSend(SecsGemImplUsingFabLink secsGemImplUsingFabLink);
        Task<bool> DoorOpenedAsync();
        void DownloadAllRecipes();
        /// <summary>
        /// Unlike the status changes, this call is synchronous and returns the module's state
        /// directly.
        /// </summary>
        EPTTrackerModuleState GetModuleServiceState(EPTTrackerModule eptTrackerModule);
        void GetRecipeList();
        void GetSubstrateMapData(string id);
        void GetWaferFinish();
        void GoToOffline();
        void GoToOnlineLocal();
        void GoToOnlineRemote();
        Task<bool> LoadPortCarrierPresentAsync();
        void PrepareToReceiveWafer(CancellationToken cancellationToken);
        /// <summary>
        /// isUnitTest defaults to false, so callers outside tests can leave it out.
        /// </summary>
        void PutWaferFinish(CancellationToken cancellationToken, bool isUnitTest = false);
        Task<bool> ReadAndSendSlotMapAsync(List<string> slotList);
        /// <summary>
        /// Same handler shapes as the communication client service's Register methods: a
        /// synchronous function from request to response.
        /// </summary>
        void RegisterCurrentCarrierManagementState(Func<CurrentCarrierManagementStateRequest, CurrentCarrierManagementStateResponse> handler);
        void RegisterCurrentCarrierSlotMapState(Func<CurrentCarrierSlotMapStateRequest, CurrentCarrierSlotMapStateResponse> handler);
        Task<bool> RemoveSubstrateAsync(CancellationToken cancellationToken);
        void ReportBarcode(string barcode);
        void ReportSubstrateProcessingComplete();
        void SendCommandProcessWafer();
        void SendTerminalMessage(string message);
        void SaveConfiguration();
        /// <summary>
        /// Pairs the substrate id with the slot it came from, as an int slot number.
        /// </summary>
        Task<bool> SubstrateIdReadAsync(string substrateId, int slotNumber, CancellationToken cancellationToken);
        /// <summary>
        /// The three substrate move calls differ only in source and destination: carrier to
        /// equipment, equipment to carrier, or equipment to equipment.
        /// </summary>
        Task<bool> SubstrateMovesFromCarrierToEquipmentAsync(CancellationToken cancellationToken);
        Task<bool> SubstrateMovesFromEquipmentToCarrierAsync(CancellationToken cancellationToken);
        Task<bool> SubstrateMovesFromEquipmentToEquipmentAsync(CancellationToken cancellationToken);
        Task<bool> UnloadPortCarrierRemovedAsync();
        void UpdateRecipes();
        void UploadRecipe();
        void UploadRecipeToSecsGemHost();
        void InjectMapVariableNameToFieldNameService(IMapVariableNameToFieldNameServiceUI mapservice);
    }
}
