/*
 * Declares the hub that connects the SECS/GEM services. Each Initialize... member hands over one
 * or more of the other service interfaces, and some hand the same service again; for example, the
 * object and carrier management services go to two members. The rest are recipe and wafer calls
 * for the bond tester, all synchronous, unlike the awaitable calls of the other services.
 */
using System.Threading;
using WELRORA.ApplicationService.Models;
using WELRORA.Keyence.Barcode.Scanner.ServiceUI;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.SigmaInterfaces;
using WELRORA.SubstrateMapService.ServiceUI;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    /// <summary>Wires the SECS/GEM services together and passes the bond tester's recipe and wafer calls.</summary>
    public interface ISecsGemUsingFablinkService
    {
        /// <summary>
        /// Same signature as the UI facade's member, so the facade can hand its arguments through
        /// unchanged.
        /// </summary>
        void InitializeSecsGemImplUsingFabLink(IRemotelyControllableBondTester bondTester, SecsGemImplUsingFabLink secsGemImplUsingFabLink, SecsGemServiceSettings secsGemConfigModel);
        void InitializeCommunicationClientService(ISecsGemUsingFablinkCommunicationClientService secsGemUsingFablinkCommunicationClientService);
        void InitializeProcessProgramManagementService(ISecsGemUsingFablinkProcessProgramManagementService secsGemUsingFablinkProcessProgramManagementService);
        void InitializeTerminalService(ISecsGemUsingFablinkTerminalService secsGemUsingFablinkTerminalService);
        void InitializeObjectService(ISecsGemUsingFablinkObjectService secsGemUsingFablinkObjectService);
        /// <summary>
        /// Takes the wafer loader service together with the object service, the carrier management
        /// service and the substrate map UI it works with.
        /// </summary>
        void InitializeSecsGemUsingFablinkWaferLoaderRemoteHostService(ISecsGemUsingFablinkWaferLoaderRemoteHostService secsGemUsingFablinkWaferLoaderRemoteHostService, ISecsGemUsingFablinkObjectService secsGemUsingFablinkObjectService, ISecsGemUsingFablinkCarrierManagementService secsGemUsingFablinkCarrierManagementService, ISubstrateMapServiceUI substrateMapServiceUI);
        void InitializeSecsGemUsingFablinkEquipmentPerformanceTrackingService(ISecsGemUsingFablinkEquipmentPerformanceTrackingService secsGemUsingFablinkEquipmentPerformanceTrackingService);
        void InitializeCarrierManagementService(ISecsGemUsingFablinkCarrierManagementService secsGemUsingFablinkCarrierManagementService, IBarcodeScannerServiceUI barcodeScannerServiceUI);
        /// <summary>
        /// Takes the communication client again beside the process job service, matching the
        /// process job service's own initialization, which needs it.
        /// </summary>
        void InitializeSecsGemUsingFablinkProcessJobService(ISecsGemUsingFablinkProcessJobService secsGemUsingFablinkProcessJobService, ISecsGemUsingFablinkCommunicationClientService secsGemUsingFablinkCommunicationClientService);
        void InitializeControlJobService(ISecsGemUsingFablinkControlJobService secsGemUsingFablinkControlJobService);
        void InitializeSecsGemUsingFablinkSubstrateTrackingService(ISecsGemUsingFablinkSubstrateTrackingService secsGemUsingFablinkSubstrateTrackingService);
        void Abort();
        void ClearAllRecipes();
        void DeleteGetRecipeByName(string recipeName);
        void DownloadAllRecipes();
        /// <summary>
        /// Returns the recipe as raw bytes. UploadRecipeToImport takes a name and bytes in the same
        /// form.
        /// </summary>
        byte[] GetRecipeByName(string recipeName);
        void GetRecipeList();
        void GetWaferFinish();
        void PrepareToReceiveWafer(CancellationToken cancellationToken);
        /// <summary>
        /// isUnitTest defaults to false, as on the UI facade.
        /// </summary>
        void PutWaferFinish(CancellationToken cancellationToken, bool isUnitTest = false);
        void SendCommandProcessWafer();
        void UpdateRecipes();
        void UploadRecipe();
        /// <summary>
        /// Takes the recipe's name and its raw bytes.
        /// </summary>
        void UploadRecipeToImport(string recipeName, byte[] recipe);
        void UploadRecipeToSecsGemHost();
    }
}
