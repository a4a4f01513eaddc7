/*
 * Declares the control-job contract. IControlJobManager creates jobs, fetches one by string
 * identifier, issues commands, deletes jobs and reports state changes. IControlJobServices accepts
 * one handler for creation and one for each command. Its eight per-command Async methods line up
 * with the eight distinct ControlJobCommand values. Each shares its request and response types
 * with the matching Register method, so a method group such as StartJobAsync converts directly to
 * the delegate that RegisterStart takes. Lookup, deletion and state-change reporting have no
 * registration counterpart.
 */
namespace PRIDALIN.FabLink.API.GEM300.JobManagement
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using PRIDALIN.FabLink.API.GEM300.JobManagement.Notifications;
    using PRIDALIN.FabLink.API.GEM300.JobManagement.Requests;

    public interface IControlJobManager
    {
        Task<ControlJobCreateResponse> CreateJobAsync(ControlJobCreateRequest request, CancellationToken cancellationToken);

        Task<GetControlJobResponse> GetJobAsync(string identifier, CancellationToken cancellationToken);

        Task<ControlJobStateChangeResult> StateChangeAsync(ControlJobStateChangeArguments arguments, CancellationToken cancellationToken);

        void RegisterSynchronizeJobs(Func<SynchronizeControlJobsRequest, CancellationToken, Task<SynchronizeControlJobsResponse>> handler);

        /// <summary>
        /// The obsolete form takes the singular SynchronizeControlJob types, so a handler for it
        /// must be adapted before RegisterSynchronizeJobs accepts it.
        /// </summary>
        [Obsolete("Please use RegisterSynchronizeJobs instead.")]
        void RegisterSynchronizeJob(Func<SynchronizeControlJobRequest, CancellationToken, Task<SynchronizeControlJobResponse>> handler);
        
        Task<ControlJobDeselectResponse> DeselectJobAsync(ControlJobDeselectRequest request, CancellationToken cancellationToken);

        Task<ControlJobStartResponse> StartJobAsync(ControlJobStartRequest request, CancellationToken cancellationToken);

        Task<ControlJobPauseResponse> PauseJobAsync(ControlJobPauseRequest request, CancellationToken cancellationToken);

        Task<ControlJobResumeResponse> ResumeJobAsync(ControlJobResumeRequest request, CancellationToken cancellationToken);

        Task<ControlJobCancelResponse> CancelJobAsync(ControlJobCancelRequest request, CancellationToken cancellationToken);

        Task<ControlJobStopResponse> StopJobAsync(ControlJobStopRequest request, CancellationToken cancellationToken);

        Task<ControlJobAbortResponse> AbortJobAsync(ControlJobAbortRequest request, CancellationToken cancellationToken);

        Task<ControlJobHeadOfQueueResponse> HeadOfQueueAsync(ControlJobHeadOfQueueRequest request, CancellationToken cancellationToken);

        Task<DeleteControlJobResponse> DeleteJobAsync(
            DeleteControlJobRequest request, CancellationToken cancellationToken);
    }

    public interface IControlJobServices
    {
        void RegisterCreate(Func<ControlJobCreateRequest, CancellationToken, Task<ControlJobCreateResponse>> handler);

        void RegisterStart(Func<ControlJobStartRequest, CancellationToken, Task<ControlJobStartResponse>> handler);

        void RegisterPause(Func<ControlJobPauseRequest, CancellationToken, Task<ControlJobPauseResponse>> handler);

        void RegisterResume(Func<ControlJobResumeRequest, CancellationToken, Task<ControlJobResumeResponse>> handler);

        void RegisterCancel(Func<ControlJobCancelRequest, CancellationToken, Task<ControlJobCancelResponse>> handler);

        void RegisterDeselect(Func<ControlJobDeselectRequest, CancellationToken, Task<ControlJobDeselectResponse>> handler);

        void RegisterStop(Func<ControlJobStopRequest, CancellationToken, Task<ControlJobStopResponse>> handler);

        void RegisterAbort(Func<ControlJobAbortRequest, CancellationToken, Task<ControlJobAbortResponse>> handler);

        void RegisterHeadOfQueue(Func<ControlJobHeadOfQueueRequest, CancellationToken, Task<ControlJobHeadOfQueueResponse>> handler);
    }

    /// <summary>
    /// Start through HeadOfQueue take the values 0 to 7 in declaration order.
    /// </summary>
    public enum ControlJobCommand
    {
        Start,

        Pause,

        Resume,

        Cancel,

        Deselect,

        Stop,

        Abort,

        HeadOfQueue,

        // Names of the same commands in newer FabLink versions.
        AbortJob = Abort,
        /// <summary>
        /// CancelJob equals Cancel (3), StopJob equals Stop (5) and AbortJob equals Abort (6), so
        /// only eight distinct values exist. A switch that lists an alias and its base as separate
        /// cases fails to compile, and ToString on such a value may return either name.
        /// </summary>
        CancelJob = Cancel,
        StopJob = Stop,
    }

    /// <summary>
    /// Queued is 0, so an unset ControlJobState reads as Queued. Completed is 5 and Deleting is 6.
    /// </summary>
    public enum ControlJobState
    {
        Queued,

        Selected,

        WaitingForStart,

        Executing,

        Paused,

        Completed,

        /// <summary>
        /// The tool's request to remove the job; never reported back as a state of a job.
        /// </summary>
        Deleting,
    }
}
