/*
 * Declares the process-job contract. IProcessJobManager creates, deletes and dequeues jobs, looks
 * up one job by string identifier or all jobs, sets recipe variables and reports state changes.
 * IProcessJobServices accepts handlers for creation, commands, dequeue, recipe variables, start
 * method and material order. Unlike control jobs, every process-job command goes through the
 * single RegisterCommand handler taking ProcessJobCommandRequest. Both interfaces declare an
 * identical StateChangeAsync.
 */
namespace PRIDALIN.FabLink.API.GEM300.JobManagement
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using PRIDALIN.FabLink.API.GEM300.JobManagement.Notifications;
    using PRIDALIN.FabLink.API.GEM300.JobManagement.Requests;

    public interface IProcessJobManager
    {       
        Task<ProcessJobCreateResponse> CreateJobAsync(
            ProcessJobCreateRequestBase request, CancellationToken cancellationToken);

        Task<DeleteProcessJobResponse> DeleteJobAsync(
            DeleteProcessJobRequest request, CancellationToken cancellationToken);

        Task<ProcessJobDequeueResponse> DequeueJobAsync(
            ProcessJobDequeueRequest request, CancellationToken cancellationToken);

        Task<SetRecipeVariableResponse> SetRecipeVariableAsync(
            SetRecipeVariableRequest request, CancellationToken cancellationToken);

        Task<GetProcessJobResponseBase> GetJobAsync(string identifier, CancellationToken cancellationToken);

        Task<GetProcessJobsResponse> GetAllJobsAsync(CancellationToken cancellationToken);

        Task<ProcessJobStateChangeResult> StateChangeAsync(ProcessJobStateChangeArguments arguments, CancellationToken cancellationToken);

        void RegisterSynchronizeJobs(Func<SynchronizeProcessJobsRequest, CancellationToken, Task<SynchronizeProcessJobsResponse>> handler);

        [Obsolete("Please use RegisterSynchronizeJobs instead.")]
        void RegisterSynchronizeJob(Func<SynchronizeProcessJobRequest, CancellationToken, Task<SynchronizeProcessJobResponse>> handler);
    }

    /// <summary>
    /// Create, Dequeue and SetRecipeVariable use the same types as the manager's CreateJobAsync,
    /// DequeueJobAsync and SetRecipeVariableAsync, so those method groups fit these delegates.
    /// Start method and material order have no counterpart on the manager.
    /// </summary>
    public interface IProcessJobServices
    {
        void RegisterCreate(Func<ProcessJobCreateRequestBase, CancellationToken, Task<ProcessJobCreateResponse>> handler);

        void RegisterCommand(Func<ProcessJobCommandRequest, CancellationToken, Task<ProcessJobCommandResponse>> handler);

        void RegisterDequeue(Func<ProcessJobDequeueRequest, CancellationToken, Task<ProcessJobDequeueResponse>> handler);

        void RegisterSetRecipeVariable(
            Func<SetRecipeVariableRequest, CancellationToken, Task<SetRecipeVariableResponse>> handler);

        void RegisterSetStartMethod(
            Func<SetStartMethodRequest, CancellationToken, Task<SetStartMethodResponse>> handler);
        
        void RegisterSetMaterialOrder(
            Func<SetMaterialOrderRequest, CancellationToken, Task<SetMaterialOrderResponse>> handler);

        Task<ProcessJobStateChangeResult> StateChangeAsync(ProcessJobStateChangeArguments arguments, CancellationToken cancellationToken);
    }

    /// <summary>
    /// The values match ProcessJobOrder number for number; NoOrder (zero) is the default before
    /// the host sets an order.
    /// </summary>
    public enum JobMaterialOrder
    {
        NoOrder = 0,

        Arrival = 1,

        Optimize = 2,

        List = 3,
    }

    /// <summary>
    /// RecipeOnly is 0, the value an unset field of this type holds.
    /// </summary>
    public enum JobRecipeMethod
    {
        RecipeOnly,

        WithTuning,
    }

    /// <summary>
    /// SaveJobs is 0, so an unset disposition reads as SaveJobs.
    /// </summary>
    public enum ProcessJobDispositionAction
    {
        SaveJobs,

        RemoveJobs,
    }

    public enum ProcessJobOrder
    {
        NoOrder = 0,

        Arrival = 1,

        Optimize = 2,

        List = 3,
    }

    /// <summary>
    /// The order differs from ControlJobCommand: here Stop is 1 and Pause is 2, while there Pause
    /// is 1 and Stop is 5. Casting ControlJobCommand.Pause by number therefore gives
    /// ProcessJobCommand.Stop.
    /// </summary>
    public enum ProcessJobCommand
    {
        Start,

        Stop,

        Pause,

        Resume,

        Cancel,

        Abort,
    }
}
