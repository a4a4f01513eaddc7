/*
 * Declares E94 control job handling in two directions. The On...FromHostAsync members answer host
 * requests to create, start, stop, pause, resume, abort, cancel, deselect or move a job to the
 * head of the queue, each with its typed FabLink response. DeleteControlJobAsync, SelectCJHOQ and
 * StateChangeAsync return a bool instead. Every member but initialization takes a
 * CancellationToken.
 */
using PRIDALIN.FabLink.API.GEM300.JobManagement;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Requests;
using PRIDALIN.FabLink.VFLCommunication;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.SecsGemUsingFabLink.Models;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    /// <summary>E94 control jobs: the host's control job services and the equipment's state changes.</summary>
    public interface ISecsGemUsingFablinkControlJobService
    {
        /// <summary>
        /// Besides the host interface and implementation object, initialization takes the carrier
        /// management and process job services, so control jobs can reach both.
        /// </summary>
        void InitializeSecsGemUsingFablinkProcessJobService(IHostInterfaceCommunication hostInterfaceCommunication, ISecsGemUsingFablinkCarrierManagementService secsGemUsingFablinkCarrierManagementService, ISecsGemUsingFablinkProcessJobService secsGemUsingFablinkProcessJobService, SecsGemImplUsingFabLink secsGemImplUsingFabLink);
        Task<bool> DeleteControlJobAsync(string jobId, CancellationToken cancellationToken);
        /// <summary>
        /// Takes no job id, unlike DeleteControlJobAsync and StateChangeAsync.
        /// </summary>
        Task<bool> SelectCJHOQ(CancellationToken cancellationToken);
        Task<ControlJobAbortResponse> OnAbortControlJobFromHostAsync(ControlJobAbortRequest controlJobAbortRequest, CancellationToken cancellationToken);
        Task<ControlJobCancelResponse> OnCancelControlJobFromHostAsync(ControlJobCancelRequest controlJobCancelRequest, CancellationToken cancellationToken);
        Task<ControlJobCreateResponse> OnCreateControlJobFromHostAsync(ControlJobCreateRequest controlJobCreateRequest, CancellationToken cancellationToken);
        Task<ControlJobDeselectResponse> OnDeselectControlJobFromHostAsync(ControlJobDeselectRequest controlJobDeselectRequest, CancellationToken cancellationToken);
        Task<ControlJobHeadOfQueueResponse> OnHeadOfQueueControlJobFromHostAsync(ControlJobHeadOfQueueRequest controlJobHeadOfQueueRequest, CancellationToken cancellationToken);
        Task<ControlJobPauseResponse> OnPauseControlJobFromHostAsync(ControlJobPauseRequest controlJobPauseRequest, CancellationToken cancellationToken);
        Task<ControlJobResumeResponse> OnResumeControlJobFromHostAsync(ControlJobResumeRequest controlJobResumeRequest, CancellationToken cancellationToken);
        Task<ControlJobStartResponse> OnStartControlJobFromHostAsync(ControlJobStartRequest controlJobStartRequest, CancellationToken cancellationToken);
        Task<ControlJobStopResponse> OnStopControlJobFromHostAsync(ControlJobStopRequest controlJobStopRequest, CancellationToken cancellationToken);
        /// <summary>
        /// Reports a new ControlJobState for the job named by jobId.
        /// </summary>
        Task<bool> StateChangeAsync(string jobId, ControlJobState controlJobState, CancellationToken cancellationToken);
    }
}
