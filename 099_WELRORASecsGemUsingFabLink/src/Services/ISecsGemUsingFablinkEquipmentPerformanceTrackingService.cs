/*
 * Declares E116 module status changes as awaitable bool calls. A module goes idle, busy with a
 * named task and task type, or blocked with a reason and free text.
 */
using PRIDALIN.FabLink.VFLCommunication;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SecsGemUsingFabLink.Models;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    /// <summary>E116 equipment performance tracking of the loading, testing and unloading modules.</summary>
    public interface ISecsGemUsingFablinkEquipmentPerformanceTrackingService
    {
        /// <summary>
        /// Gets the host interface and implementation object that the status calls work through.
        /// </summary>
        void InitializeSecsGemUsingFablinkEquipmentPerformanceTrackingService(IHostInterfaceCommunication hostInterfaceCommunication, SecsGemImplUsingFabLink secsGemImplUsingFabLink);
        Task<bool> ChangeModuleStatusBlockedAsync(EPTTrackerModule eptTrackerModule, EPTTrackerModuleBlockedReason blockedReason, string reasonText, CancellationToken cancellationToken);
        Task<bool> ChangeModuleStatusBusyAsync(EPTTrackerModule eptTrackerModule, string taskName, EPTTrackerModuleTaskType taskType, CancellationToken cancellationToken);
        Task<bool> ChangeModuleStatusIdleAsync(EPTTrackerModule eptTrackerModule, CancellationToken cancellationToken);
    }
}
