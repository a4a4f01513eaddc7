/*
 * Declares E87 carrier handling as awaitable calls, each returning a bool success flag. The step
 * calls appear in the sequence present, clamped, door opened, slot map, to tester, processing
 * started, processing finished, to unload position and removed. Initialization hands over the
 * FabLink host interface, the barcode scanner and the implementation object.
 */
using PRIDALIN.FabLink.API.GEM300.CarrierManagement;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.VFLCommunication;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.Keyence.Barcode.Scanner.ServiceUI;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SecsGemUsingFabLink.Models;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    /// <summary>E87 carrier management: the load port and carrier steps reported to the host.</summary>
    public interface ISecsGemUsingFablinkCarrierManagementService
    {
        void InitializeSecsGemUsingFablinkCarrierManagementService(IHostInterfaceCommunication hostInterfaceCommunication, IBarcodeScannerServiceUI barcodeScannerServiceUI, SecsGemImplUsingFabLink secsGemImplUsingFabLink);
        /// <summary>
        /// Takes the reply errors of a FabLink response together with the command's name, so one
        /// handler serves every command.
        /// </summary>
        void FablinkResponseModelErrorHandler(IList<ReplyError> replyErrors, string commandName);
        /// <summary>
        /// Changes the load port access mode with a LoadPortAccessMode value and takes no
        /// cancellation token.
        /// </summary>
        Task<bool> ChangeAccessModeAsync(LoadPortAccessMode loadPortAccessMode);
        Task<bool> ChangeServiceStatusAsync(FabLinkServiceState fabLinkServiceState, CancellationToken cancellationToken);
        Task<bool> LoadPortCarrierPresentAsync();
        Task<bool> CarrierMovedToClampedAsync();
        Task<bool> DoorOpenedAsync();
        Task<bool> ReadAndSendSlotMapAsync(List<string> slotList);
        Task<bool> CarrierMovedToTesterAsync();
        Task<bool> CarrierProcessingStartedAsync();
        Task<bool> CarrierProcessingFinishedAsync();
        Task<bool> CarrierMovedToUnloadPositionAsync();
        Task<bool> UnloadPortCarrierRemovedAsync();
    }
}
