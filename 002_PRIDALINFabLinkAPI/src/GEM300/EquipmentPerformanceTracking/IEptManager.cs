/*
 * Declares a contract for reporting a module as idle, busy or blocked through three Async calls,
 * and for registering one synchronization handler. It also defines the enums for blocked reasons,
 * task types and tracking states. The alias Unspecified in BlockedReason shares 0 with Unknown.
 */
namespace PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking.Requests;
    using PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking.Notifications;

    public interface IEptManager
    {
        Task<ModuleIdleResult> ModuleIdleAsync(ModuleIdleArguments arguments, CancellationToken cancellationToken);

        Task<ModuleBusyResult> ModuleBusyAsync(ModuleBusyArguments arguments, CancellationToken cancellationToken);

        Task<ModuleBlockedResult> ModuleBlockedAsync(ModuleBlockedArguments arguments, CancellationToken cancellationToken);

        void RegisterSynchronizeTracker(
            Func<SynchronizeTrackerRequest, CancellationToken, Task<SynchronizeTrackerResponse>> handler);
    }

    public enum BlockedReason
    {
        Unknown,

        SafetyThreshold,

        ErrorCondition,

        ParametricException,

        Aborted,

        Paused,

        // Name in newer FabLink versions.
        Unspecified = Unknown,
    }

    public enum TaskType
    {
        Unspecified,

        Process,

        Support,

        Maintenance,

        Equipment,

        Waiting,
    }

    public enum TrackingState
    {
        Idle,

        Busy,

        Blocked,

        /// <summary>
        /// Uninitialized sits at 254, apart from Idle 0, Busy 1 and Blocked 2. An unset
        /// TrackingState therefore reads as Idle, not Uninitialized.
        /// </summary>
        Uninitialized = 254,
    }
}
