/*
 * Declares E40 process job handling. The On...Async members answer host requests with typed
 * FabLink responses. The remaining job calls (setup, start, pause, resume, deselect, delete, state
 * change and listing) take a job id or none and return a bool, except GetSingleJobAsync. Shared
 * job data lives in three settable properties.
 */
using PRIDALIN.FabLink.API.GEM300.JobManagement;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Requests;
using PRIDALIN.FabLink.VFLCommunication;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.SecsGemUsingFabLink.Models;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    /// <summary>E40 process jobs: the host's process job services and the equipment's job steps.</summary>
    public interface ISecsGemUsingFablinkProcessJobService
    {
        /// <summary>
        /// Each entry holds three strings, an int and a string-to-string dictionary. The setter
        /// lets callers replace the whole list.
        /// </summary>
        List<Tuple<string, string, string, int, Dictionary<string, string>>> CarrierAndRecipeAndSlotsCountAndMetaDataByProcessJob { get; set; }
        ProcessJobOrder ProcessJobOrder { get; set; }
        JobMaterialOrder JobMaterialOrder { get; set; }
        /// <summary>
        /// Takes the carrier management and communication client services in addition to the host
        /// interface and implementation object.
        /// </summary>
        void InitializeSecsGemUsingFablinkProcessJobService(IHostInterfaceCommunication hostInterfaceCommunication, ISecsGemUsingFablinkCarrierManagementService secsGemUsingFablinkCarrierManagementService, ISecsGemUsingFablinkCommunicationClientService secsGemUsingFablinkCommunicationClientService, SecsGemImplUsingFabLink secsGemImplUsingFabLink);
        /// <summary>
        /// Takes ProcessJobCreateRequestBase rather than a concrete request type, so different
        /// create request forms share one handler.
        /// </summary>
        Task<ProcessJobCreateResponse> OnCreateProcessJobAsync(ProcessJobCreateRequestBase request, CancellationToken cancellationToken);
        Task<ProcessJobDequeueResponse> OnDequeueProcessJobFromHostAsync(ProcessJobDequeueRequest request, CancellationToken cancellationToken);
        Task<ProcessJobCommandResponse> OnProcessJobCommandFromHostAsync(ProcessJobCommandRequest request, CancellationToken cancellationToken);
        Task<SetMaterialOrderResponse> OnSetMaterialOrderFromHostAsync(SetMaterialOrderRequest request, CancellationToken cancellationToken);
        Task<SetRecipeVariableResponse> OnSetRecipeVariableFromHostAsync(SetRecipeVariableRequest request, CancellationToken cancellationToken);
        Task<SetStartMethodResponse> OnSetStartMethodFromHostAsync(SetStartMethodRequest request, CancellationToken cancellationToken);
        /// <summary>
        /// A single command string selects the action instead of a separate method for each of
        /// abort, cancel and stop.
        /// </summary>
        Task<bool> AbortAndCancelAndStopProcessJobFromHostAsync(string command, CancellationToken cancellationToken);
        Task<bool> DeleteProcessJobAsync(string jobId, CancellationToken cancellationToken);
        Task<bool> DeselectProcessJob(string jobId, CancellationToken cancellationToken);
        Task<bool> GetAllJobsAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Returns the FabLink response object for one job, unlike GetAllJobsAsync, which returns
        /// only a bool.
        /// </summary>
        Task<GetProcessJobResponseBase> GetSingleJobAsync(string jobId, CancellationToken cancellationToken);
        Task<bool> PauseProcessJob(string jobId, CancellationToken cancellationToken);
        Task<bool> ResumeProcessJob(string jobId, CancellationToken cancellationToken);
        Task<bool> StartProcessJobAsync(string jobId, CancellationToken cancellationToken);
        /// <summary>
        /// isAutoStarted passes along whether the job starts without a separate start command.
        /// </summary>
        Task<bool> SetupProcessJobAsync(string jobId, bool isAutoStarted, CancellationToken cancellationToken);
        Task<bool> StateChangeAsync(string jobId, ProcessJobState processJobState, CancellationToken cancellationToken);
    }
}
