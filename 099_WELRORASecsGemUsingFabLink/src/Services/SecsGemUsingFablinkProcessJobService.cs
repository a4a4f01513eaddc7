/*
 * Connects host GEM300 process-job requests, which arrive through the FabLink job services, to
 * recipe selection and execution on the local tool. Initialization registers six host callbacks,
 * and each one refuses work unless the tool reports online remote mode. Create and recipe-variable
 * requests store tuples holding the job id, carrier id, recipe name, slot count and a metadata
 * copy. Start, setup, pause, resume and stop then read that list together with shared fields on
 * the SecsGemImplUsingFabLink instance, such as the selected recipe and the slot lists. Job state
 * transitions in this class go through StateChangeAsync, so each step is logged and a refused
 * transition ends the sequence that asked for it.
 */
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.JobManagement;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Notifications;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Requests;
using PRIDALIN.FabLink.VFLCommunication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.UtilsManaged;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    public class SecsGemUsingFablinkProcessJobService : ISecsGemUsingFablinkProcessJobService
    {
        /// <summary>
        /// Receives the registered callbacks and every state-change request; it is null until the
        /// initializer has run.
        /// </summary>
        private IProcessJobServices _processJobServices;
        /// <summary>
        /// Serves job queries and deletion; like the services field, it is assigned only by the
        /// initializer.
        /// </summary>
        private IProcessJobManager _processJobManager;

        /// <summary>
        /// Cache of jobs last read by GetAllJobsAsync, replaced only when the manager returns a
        /// non-null list.
        /// </summary>
        private readonly List<GetProcessJobResponseBase> _processJobs = new List<GetProcessJobResponseBase>();

        private ISecsGemUsingFablinkCarrierManagementService _secsGemUsingFablinkCarrierManagementService;

        private ISecsGemUsingFablinkCommunicationClientService _secsGemUsingFablinkCommunicationClientService;

        /// <summary>
        /// Shared tool-side state that several methods here read and overwrite: the bond tester,
        /// the remote-online flag passed to each tester call, the selected recipe, the carrier id,
        /// the recipe metadata and the slot lists.
        /// </summary>
        private SecsGemImplUsingFabLink _secsGemImplUsingFabLink;

        /// <summary>
        /// Last job fetched by GetSingleJobAsync, reused while later calls ask for the same job id,
        /// and reset to null when a fetch is not acknowledged.
        /// </summary>
        private GetProcessJobResponseBase _currentProcessJob;

        /// <summary>
        /// Per-job entries: Item1 job id, Item2 carrier id (empty for substrate jobs), Item3 recipe
        /// name, Item4 slot count, Item5 a copy of the recipe metadata taken when the entry was
        /// stored. A carrier job adds one entry per carrier under the same job id, and lookups use
        /// FirstOrDefault, so they see the first carrier's entry.
        /// </summary>
        public List<Tuple<string, string, string, int, Dictionary<string, string>>> CarrierAndRecipeAndSlotsCountAndMetaDataByProcessJob { get; set; } = new List<Tuple<string, string, string, int, Dictionary<string, string>>>();

        public ProcessJobOrder ProcessJobOrder { get; set; } = ProcessJobOrder.NoOrder;
        /// <summary>
        /// Assigned by OnSetMaterialOrderFromHostAsync from the host request.
        /// </summary>
        public JobMaterialOrder JobMaterialOrder { get; set; } = JobMaterialOrder.NoOrder;

        /// <summary>
        /// Must run before any host request arrives, because the registered handlers dereference
        /// the fields assigned here. The collaborators are stored before the callbacks are
        /// registered, so they are already in place when FabLink first calls a handler.
        /// </summary>
        public void InitializeSecsGemUsingFablinkProcessJobService(IHostInterfaceCommunication hostInterfaceCommunication, ISecsGemUsingFablinkCarrierManagementService secsGemUsingFablinkCarrierManagementService, ISecsGemUsingFablinkCommunicationClientService secsGemUsingFablinkCommunicationClientService, SecsGemImplUsingFabLink secsGemImplUsingFabLink)
        {
            _secsGemImplUsingFabLink = secsGemImplUsingFabLink;
            _secsGemUsingFablinkCarrierManagementService = secsGemUsingFablinkCarrierManagementService;
            _secsGemUsingFablinkCommunicationClientService = secsGemUsingFablinkCommunicationClientService;
            _processJobManager = hostInterfaceCommunication.GetProcessJobManager();
            _processJobServices = hostInterfaceCommunication.GetProcessJobServices();

            // Each Register call hands one handler to FabLink, which then invokes it for the
            // matching host request: create, command, dequeue, material order, recipe variables
            // and start method.
            _processJobServices.RegisterCreate(OnCreateProcessJobAsync);

            _processJobServices.RegisterCommand(OnProcessJobCommandFromHostAsync);

            _processJobServices.RegisterDequeue(OnDequeueProcessJobFromHostAsync);

            _processJobServices.RegisterSetMaterialOrder(OnSetMaterialOrderFromHostAsync);

            _processJobServices.RegisterSetRecipeVariable(OnSetRecipeVariableFromHostAsync);

            _processJobServices.RegisterSetStartMethod(OnSetStartMethodFromHostAsync);
        }

        /// <summary>
        /// Handles a host create request: it stores the job parameters, applies the recipe
        /// parameters and, when auto-start is requested, runs the job before replying.
        /// </summary>
        public async Task<ProcessJobCreateResponse> OnCreateProcessJobAsync(ProcessJobCreateRequestBase request, CancellationToken cancellationToken)
        {
            // Every host handler starts with this check. When the tool is not in online remote
            // mode, the request is refused with a negative reply and nothing is stored.
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Process job create request was rejected. The secs/gem communication should be under remote mode!");
                return new ProcessJobCreateResponse(request.JobIdentifier, false);
            }

            // Re-creating an existing job id first drops the first stored entry with that id, so
            // the new request's values take its place.
            var existingJob = CarrierAndRecipeAndSlotsCountAndMetaDataByProcessJob.FirstOrDefault(c => c.Item1 == request.JobIdentifier);

            if (existingJob != null)
            {
                CarrierAndRecipeAndSlotsCountAndMetaDataByProcessJob.Remove(existingJob);
            }

            // Runs before the tuples are built because it fills RecipeMetaData, which is copied
            // into each entry. The copy keeps a stored entry unchanged when a later request clears
            // the shared dictionary.
            await SetRecipeVariableAsync(request.RecipeParameters).ConfigureAwait(false);
            
            // Example: a carrier job with carrier C1 (slots 1,2,3) and carrier C2 (slot 5) adds
            // two entries, (job, C1, recipe, 3, meta) and (job, C2, recipe, 1, meta).
            if (request is CarrierJobCreateRequest carrierJobCreateRequest)
            {
                foreach (var _carrierSlotList in carrierJobCreateRequest.Carriers)
                {
                    var slotsMessage = string.Join(",", _carrierSlotList.SlotIdentifiers.Select(slot => slot));

                    Utils.ReportProgress($"There are slots : {slotsMessage} in the carrier with carrier id : {_carrierSlotList.CarrierIdentifier} with CarrierJobCreateRequest !");

                    CarrierAndRecipeAndSlotsCountAndMetaDataByProcessJob.Add(new Tuple<string, string, string, int, Dictionary<string, string>>(request.JobIdentifier, _carrierSlotList.CarrierIdentifier, request.RecipeName, _carrierSlotList.SlotIdentifiers.Count, new Dictionary<string, string>(_secsGemImplUsingFabLink.RecipeMetaData)));
                }
            }

            // Substrate jobs have no carrier, so Item2 is an empty string and Item4 is the number
            // of substrates.
            if (request is SubstrateJobCreateRequest substrateJobCreateRequest)
            {
                var slotsMessage = string.Join(",", substrateJobCreateRequest.Substrates.Select(slot => slot));

                Utils.ReportProgress($"There are substrates : {slotsMessage} with SubstrateJobCreateRequest !");

                CarrierAndRecipeAndSlotsCountAndMetaDataByProcessJob.Add(new Tuple<string, string, string, int, Dictionary<string, string>>(request.JobIdentifier, string.Empty, request.RecipeName, substrateJobCreateRequest.Substrates.Count, new Dictionary<string, string>(_secsGemImplUsingFabLink.RecipeMetaData)));
            }

            // The start is awaited, so with auto-start the create reply is returned only after
            // StartProcessJobAsync has finished.
            if (request.AutoStart)
            {
                await Task.Run(async () => { await StartProcessJobAsync(request.JobIdentifier, cancellationToken).ConfigureAwait(false); }).ConfigureAwait(false);
            }
            else
            {
                Utils.ReportProgress($"Awaiting start process for job id : {request.JobIdentifier}...");
            }

            return new ProcessJobCreateResponse(request.JobIdentifier, true);
        }

        /// <summary>
        /// In remote mode a dequeue is acknowledged without touching the stored job list or the
        /// FabLink job.
        /// </summary>
        public async Task<ProcessJobDequeueResponse> OnDequeueProcessJobFromHostAsync(ProcessJobDequeueRequest request, CancellationToken cancellationToken)
        {
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Process job dequeue request was rejected. The secs/gem communication should be under remote mode!");
                return new ProcessJobDequeueResponse(false);
            }

            return await Task.Run<ProcessJobDequeueResponse>(() => { return new ProcessJobDequeueResponse(true); }).ConfigureAwait(false);
        }

        /// <summary>
        /// Maps host commands to local actions. Start runs StartProcessJobAsync, and Pause and
        /// Resume act on the request's job id. Stop, Cancel and Abort all go to the same stop
        /// routine and pass only the command name, which that routine uses in its messages.
        /// </summary>
        public async Task<ProcessJobCommandResponse> OnProcessJobCommandFromHostAsync(ProcessJobCommandRequest request, CancellationToken cancellationToken)
        {
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Process job command request was rejected. The secs/gem communication should be under remote mode!");
                return new ProcessJobCommandResponse(request.JobIdentifier, false);
            }

            Utils.ReportProgress($"Job command received: {request.Command}");

            var processJobCommandResult = false;

            await Task.Run(() =>
            {
                switch (request.Command)
                {
                    case ProcessJobCommand.Start:

                        Task.Run(async () =>
                        {
                            var isSelectRecipeSucceeded = await StartProcessJobAsync(request.JobIdentifier, cancellationToken).ConfigureAwait(false);

                            processJobCommandResult = isSelectRecipeSucceeded;
                        }).ConfigureAwait(false);

                        break;

                    case ProcessJobCommand.Stop:

                        Task.Run(async () =>
                        {
                            var isAbortSelectedRecipe = await AbortAndCancelAndStopProcessJobFromHostAsync(ProcessJobCommand.Stop.ToString(), cancellationToken).ConfigureAwait(false);

                            processJobCommandResult = isAbortSelectedRecipe;
                        }).ConfigureAwait(false);

                        break;

                    case ProcessJobCommand.Pause:

                        Task.Run(async () =>
                        {
                            var isPauseSelectedRecipe = await PauseProcessJob(request.JobIdentifier, cancellationToken).ConfigureAwait(false);

                            processJobCommandResult = isPauseSelectedRecipe;
                        }).ConfigureAwait(false);

                        break;

                    case ProcessJobCommand.Resume:

                        Task.Run(async () =>
                        {
                            var isresumeSelectedRecipe = await ResumeProcessJob(request.JobIdentifier, cancellationToken).ConfigureAwait(false);

                            processJobCommandResult = isresumeSelectedRecipe;
                        }).ConfigureAwait(false);

                        break;

                    case ProcessJobCommand.Cancel:

                        Task.Run(async () =>
                        {
                            var isAbortSelectedRecipe = await AbortAndCancelAndStopProcessJobFromHostAsync(ProcessJobCommand.Cancel.ToString(), cancellationToken).ConfigureAwait(false);

                            processJobCommandResult = isAbortSelectedRecipe;
                        }).ConfigureAwait(false);

                        break;

                    case ProcessJobCommand.Abort:

                        Task.Run(async () =>
                        {
                            var isAbortSelectedRecipe = await AbortAndCancelAndStopProcessJobFromHostAsync(ProcessJobCommand.Abort.ToString(), cancellationToken).ConfigureAwait(false);

                            processJobCommandResult = isAbortSelectedRecipe;
                        }).ConfigureAwait(false);

                        break;
                }

                return Task.CompletedTask;
            })
            .ConfigureAwait(false);

            return new ProcessJobCommandResponse(request.JobIdentifier, true);
        }

        /// <summary>
        /// Stores the host's material order in JobMaterialOrder and acknowledges. The lambda
        /// returns a Task, and Task.Run unwraps it, so the awaited value is the response itself.
        /// </summary>
        public async Task<SetMaterialOrderResponse> OnSetMaterialOrderFromHostAsync(SetMaterialOrderRequest request, CancellationToken cancellationToken)
        {
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Process job SetMaterialOrder request was rejected. The secs/gem communication should be under remote mode!");
                return new SetMaterialOrderResponse(false);
            }

            return await Task.Run<SetMaterialOrderResponse>(() =>
            {
                Utils.ReportProgress($"SetMaterialOrder: {request.MaterialOrder}");

                JobMaterialOrder = request.MaterialOrder;

                return Task.FromResult(new SetMaterialOrderResponse(true));
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces a stored job's recipe metadata. The entry is removed, the parameters are
        /// applied again to the shared state, and a new entry keeping the old carrier and recipe is
        /// appended at the end of the list.
        /// </summary>
        public async Task<SetRecipeVariableResponse> OnSetRecipeVariableFromHostAsync(SetRecipeVariableRequest request, CancellationToken cancellationToken)
        {
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Process job SetRecipeVariable request was rejected. The secs/gem communication should be under remote mode!");

                return await Task.FromResult(new SetRecipeVariableResponse(false)).ConfigureAwait(false);
            }

            var recipeParameterValues = string.Join(",", request.RecipeParameters.Select(parameter => $"{parameter.Name}={parameter.Value}"));

            Utils.ReportProgress($"SetRecipeVariable with recipe parameters : {recipeParameterValues} !");

            // An unknown job id is refused here, before any shared state is cleared.
            var currentProcessJobParameters = CarrierAndRecipeAndSlotsCountAndMetaDataByProcessJob.FirstOrDefault(c => c.Item1 == request.JobIdentifier);

            if (currentProcessJobParameters != null)
            {
                CarrierAndRecipeAndSlotsCountAndMetaDataByProcessJob.Remove(currentProcessJobParameters);
            }
            else
            {
                Utils.ReportProgress($"There is no process job with job id : {request.JobIdentifier} !");

                return await Task.FromResult(new SetRecipeVariableResponse(false)).ConfigureAwait(false);
            }

            await SetRecipeVariableAsync(request.RecipeParameters).ConfigureAwait(false);

            // Item4 becomes the number of parsed slot numbers. For example, SlotNumbers "2,4,6"
            // gives 3, and a request without SlotNumbers gives 0 because the list was cleared.
            // RecipeMetaData is copied only when it is not null.
            CarrierAndRecipeAndSlotsCountAndMetaDataByProcessJob.Add(new Tuple<string, string, string, int, Dictionary<string, string>>(request.JobIdentifier, currentProcessJobParameters.Item2, currentProcessJobParameters.Item3, _secsGemImplUsingFabLink.SlotNumberList.Count, _secsGemImplUsingFabLink.RecipeMetaData == null ? null : new Dictionary<string, string>(_secsGemImplUsingFabLink.RecipeMetaData)));

            return await Task.FromResult(new SetRecipeVariableResponse(true)).ConfigureAwait(false);
        }

        /// <summary>
        /// Handles each listed job in order. With auto-start, the whole start sequence runs;
        /// otherwise the job is only set up and waits for a later Start command.
        /// </summary>
        public async Task<SetStartMethodResponse> OnSetStartMethodFromHostAsync(SetStartMethodRequest request, CancellationToken cancellationToken)
        {
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Process job start request was rejected. The secs/gem communication should be under remote mode!");
                return new SetStartMethodResponse(false);
            }

            await Task.Run(async () =>
            {
                foreach (var jobIdentifier in request.JobIdentifiers)
                {
                    if (request.AutoStart)
                    {
                        await StartProcessJobAsync(jobIdentifier, cancellationToken).ConfigureAwait(false);
                    }
                    else
                    {
                        await SetupProcessJobAsync(jobIdentifier, request.AutoStart, cancellationToken).ConfigureAwait(false);
                    }
                }
            }).ConfigureAwait(false);

            return new SetStartMethodResponse(true);
        }

        /// <summary>
        /// Stops the running recipe on the tool. The command text only feeds the messages; no job
        /// id or FabLink state change is involved. Any exception is reported and leaves the result
        /// false.
        /// </summary>
        public async Task<bool> AbortAndCancelAndStopProcessJobFromHostAsync(string command, CancellationToken cancellationToken)
        {
            var isAbortSelectedRecipe = false;

            try
            {
                var abortMessage = $"The host sent {command} command to stop the automation";

                isAbortSelectedRecipe = await _secsGemImplUsingFabLink._bondTester.StopSelectedRecipe(_secsGemImplUsingFabLink._remoteOnline, abortMessage).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Utils.ReportProgress($"An error occured during the {command} process !");
                Utils.HandleException(exception);
            }

            // Task.FromResult only wraps the flag already computed, so no further asynchronous
            // work happens here.
            return await Task.FromResult(isAbortSelectedRecipe).ConfigureAwait(false);
        }

        /// <summary>
        /// Blank or whitespace ids are refused locally without calling the job manager. Otherwise
        /// the manager's acknowledgement is returned, and any errors are forwarded to the carrier
        /// service's error handler.
        /// </summary>
        public async Task<bool> DeleteProcessJobAsync(string jobId, CancellationToken cancellationToken)
        {
            if (!string.IsNullOrWhiteSpace(jobId))
            {
                var response = await _processJobManager.DeleteJobAsync(new DeleteProcessJobRequest(jobId), cancellationToken);

                if (response.Acknowledge)
                {
                    Utils.ReportProgress($"Process job within job id : {jobId} deleted succesfully !");
                }
                else
                {
                    _secsGemUsingFablinkCarrierManagementService.FablinkResponseModelErrorHandler(response.ErrorList, nameof(DeleteProcessJobAsync));
                }

                return response.Acknowledge;
            }

            Utils.ReportProgress("Process job delete request was rejected. The process job id can not be null or empty!");

            return false;
        }

        /// <summary>
        /// Deselecting moves the FabLink job back to ProcessJobQueued; the tool's recipe selection
        /// is not changed here.
        /// </summary>
        public async Task<bool> DeselectProcessJob(string jobId, CancellationToken cancellationToken)
        {
            return await StateChangeAsync(jobId, ProcessJobState.ProcessJobQueued, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns whether the cache holds any job. When the manager returns a null list, the
        /// previous cache is kept and counted.
        /// </summary>
        public async Task<bool> GetAllJobsAsync(CancellationToken cancellationToken)
        {
            var response = await _processJobManager.GetAllJobsAsync(cancellationToken).ConfigureAwait(false);

            if (response.Jobs != null)
            {
                _processJobs.Clear();

                foreach (var job in response.Jobs)
                {
                    _processJobs.Add(job);
                }
            }

            return _processJobs.Count > 0;
        }

        /// <summary>
        /// Only a null id is rejected here; an empty string is passed on to the manager.
        /// </summary>
        public async Task<GetProcessJobResponseBase> GetSingleJobAsync(string jobId, CancellationToken cancellationToken)
        {
            if (jobId == null)
            {
                var errorList = new List<ReplyError> { new ReplyError(0, "Job id should not be empty!") };

                _secsGemUsingFablinkCarrierManagementService.FablinkResponseModelErrorHandler(errorList, nameof(GetSingleJobAsync));

                return null;
            }

            // A job already held for the same id is returned without a new query, so its State is
            // the value read at that earlier fetch. A refused fetch clears the cache and makes
            // this return null.
            if (_currentProcessJob == null || _currentProcessJob.JobIdentifier != jobId)
            {
                var result = await _processJobManager.GetJobAsync(jobId, cancellationToken).ConfigureAwait(false);

                _currentProcessJob = result;

                if (!_currentProcessJob.Acknowledge)
                {
                    _secsGemUsingFablinkCarrierManagementService.FablinkResponseModelErrorHandler(_currentProcessJob.ErrorList, "GetJobAsync");

                    _currentProcessJob = null;
                }
            }

            return _currentProcessJob;
        }

        /// <summary>
        /// The job must first be accepted into Pausing; if FabLink refuses, the tool is not paused
        /// at all. The method returns true only when both the Pausing and Paused transitions are
        /// acknowledged.
        /// </summary>
        public async Task<bool> PauseProcessJob(string jobId, CancellationToken cancellationToken)
        {
            var isPauseSelectedRecipe = false;

            var processJobStateChangeToPausingResult = await StateChangeAsync(jobId, ProcessJobState.Pausing, cancellationToken).ConfigureAwait(false);

            if (processJobStateChangeToPausingResult)
            {
                try
                {
                    _secsGemImplUsingFabLink._bondTester.PauseSelectedRecipe(_secsGemImplUsingFabLink._remoteOnline);

                    isPauseSelectedRecipe = await StateChangeAsync(jobId, ProcessJobState.Paused, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    Utils.ReportProgress($"An error occured during the process job : {jobId}'s pause process !");
                    Utils.HandleException(exception);
                }
            }


            return processJobStateChangeToPausingResult && isPauseSelectedRecipe;
        }

        /// <summary>
        /// The tool is resumed first, and the job is then moved to Processing. The result is that
        /// transition's acknowledgement, or false when an exception is thrown.
        /// </summary>
        public async Task<bool> ResumeProcessJob(string jobId, CancellationToken cancellationToken)
        {
            var isResumeSelectedRecipe = false;

            try
            {
                _secsGemImplUsingFabLink._bondTester.ResumeSelectedRecipe(_secsGemImplUsingFabLink._remoteOnline);

                isResumeSelectedRecipe = await StateChangeAsync(jobId, ProcessJobState.Processing, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Utils.ReportProgress($"An error occured during the process job : {jobId}'s resume process !");
                Utils.HandleException(exception);
            }

            return isResumeSelectedRecipe;
        }

        /// <summary>
        /// Full start sequence. A queued job is set up first, and a job in any other state is
        /// treated as ready. The recipe is then announced to the host and selected on the tool, the
        /// job moves to Processing and the recipe runs. The job ends as Complete, or on tool
        /// failure as Failed and then ProcessJobCompleted. Returns true only when setup succeeded
        /// and Complete was acknowledged.
        /// </summary>
        public async Task<bool> StartProcessJobAsync(string jobId, CancellationToken cancellationToken)
        {
            var jobDetail = await GetSingleJobAsync(jobId, cancellationToken).ConfigureAwait(false);

            // An unknown job or a refused query ends the start before anything on the tool is
            // touched.
            if (jobDetail == null || !jobDetail.Acknowledge)
            {
                return false;
            }

            var isSetupProcessJob = false;

            var isExecuteSelectedRecipe = false;

            if (jobDetail.State == ProcessJobState.ProcessJobQueued)
            {
                isSetupProcessJob = await SetupProcessJobAsync(jobId, jobDetail.AutoStart, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                isSetupProcessJob = true;
            }

            if (isSetupProcessJob)
            {
                try
                {
                    // SelectedRecipe is read from the shared state. Within this class only
                    // SetupProcessJobAsync assigns it, so a job that skipped setup runs the recipe
                    // from the most recent setup.
                    _secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.PPExecName, _secsGemImplUsingFabLink.SelectedRecipe);

                    _secsGemImplUsingFabLink._bondTester.SelectRecipeForExecution(SigmaInterfaces.SelectAutomationRecipyBy.Filnename, _secsGemImplUsingFabLink.SelectedRecipe);

                    _secsGemImplUsingFabLink._bondTester.ExchangeRemoteOnline(_secsGemImplUsingFabLink._remoteOnline);

                    // The recipe-selected event and the PrepareProcessing state are reported
                    // before the stored entry is looked up, so the host receives them even when no
                    // entry exists for the job.
                    _secsGemUsingFablinkCommunicationClientService.RaiseEvent(GemCollectionEvent.ProcessRecipeSelected);

                    _secsGemUsingFablinkCommunicationClientService.ChangeProcessState(ProcessState.PrepareProcessing);

                    var carrierAndRecipeResultByProcessJobId = CarrierAndRecipeAndSlotsCountAndMetaDataByProcessJob.FirstOrDefault(x => x.Item1 == jobId);

                    if (carrierAndRecipeResultByProcessJobId != null)
                    {
                        var isProcessJobSettingUpChangeSucceeded = await StateChangeAsync(jobId, ProcessJobState.Processing, cancellationToken).ConfigureAwait(false);

                        if (isProcessJobSettingUpChangeSucceeded)
                        {
                            Utils.ReportProgress(@"Processing for process job id : " + jobId + @", recipe name : " + _secsGemImplUsingFabLink.SelectedRecipe + @" and carrier id : " + _secsGemImplUsingFabLink.CarrierIdentifier + @"...");

                            // Only the SlotNumbers metadata entry is passed to the tool. Example:
                            // Item5 {LotId=L1, SlotNumbers=1,3} gives {SlotNumbers=1,3}. When
                            // Item5 is null, the null-conditional yields null. When the key is
                            // absent, FirstOrDefault yields a default pair whose Key is null. In
                            // both cases null is passed.
                            var index = carrierAndRecipeResultByProcessJobId.Item5?.FirstOrDefault(x => x.Key == "SlotNumbers");

                            var slotNumbersValue = index.HasValue && index.Value.Key != null
                                ? new Dictionary<string, string> { { index.Value.Key, index.Value.Value } }
                                : null;

                            var isStartSelectedRecipeSucceeded = await _secsGemImplUsingFabLink._bondTester.ExecuteSelectedRecipeAsync(_secsGemImplUsingFabLink._remoteOnline, slotNumbersValue).ConfigureAwait(false);

                            // A failed run returns the tool state to Idle, tells the host that
                            // processing stopped, and moves the job to Failed and, if that is
                            // accepted, to ProcessJobCompleted.
                            if (isStartSelectedRecipeSucceeded == false)
                            {
                                _secsGemUsingFablinkCommunicationClientService.ChangeProcessState(ProcessState.Idle);

                                _secsGemUsingFablinkCommunicationClientService.RaiseEvent(GemCollectionEvent.ProcessingStopped);

                                var isProcessJobFailedChangeSucceeded = await StateChangeAsync(jobId, ProcessJobState.Failed, cancellationToken).ConfigureAwait(false);

                                if (isProcessJobFailedChangeSucceeded)
                                {
                                    await StateChangeAsync(jobId, ProcessJobState.ProcessJobCompleted, cancellationToken).ConfigureAwait(false);
                                }
                            }
                            else
                            {
                                isExecuteSelectedRecipe = await StateChangeAsync(jobId, ProcessJobState.Complete, cancellationToken).ConfigureAwait(false);
                            }
                        }
                    }
                    else
                    {
                        var processJobMessage = $"There is no created process job with process job id : {jobId} !";

                        Utils.ReportProgress(processJobMessage);
                    }
                }
                catch (Exception exception)
                {
                    // Any exception in the sequence resets the process state, reports
                    // ProcessingStopped, and moves the job to ProcessJobAborted and then
                    // ProcessJobStopped. The method then returns false, because Complete was never
                    // acknowledged.
                    _secsGemUsingFablinkCommunicationClientService.ChangeProcessState(ProcessState.Idle);

                    Utils.HandleException(exception);

                    _secsGemUsingFablinkCommunicationClientService.RaiseEvent(GemCollectionEvent.ProcessingStopped);

                    var isProcessJobChangeSucceeded = await StateChangeAsync(jobDetail.JobIdentifier, ProcessJobState.ProcessJobAborted, cancellationToken).ConfigureAwait(false);

                    if (isProcessJobChangeSucceeded)
                    {
                        await StateChangeAsync(jobId, ProcessJobState.ProcessJobStopped, cancellationToken).ConfigureAwait(false);
                    }
                }
            }

            return isSetupProcessJob && isExecuteSelectedRecipe;
        }

        /// <summary>
        /// Rebuilds the shared recipe metadata and slot lists from host parameters. Names are
        /// matched case-insensitively through ToUpper; WaferId, LotId and SlotNumbers are kept
        /// under fixed keys, and any other name is ignored. With a null or empty list, the shared
        /// collections are left cleared.
        /// </summary>
        private async Task<bool> SetRecipeVariableAsync(IList<RecipeParameter> recipeParameters)
        {
            _secsGemImplUsingFabLink.RecipeMetaData?.Clear();
            _secsGemImplUsingFabLink.SlotList?.Clear();
            _secsGemImplUsingFabLink.SlotNumberList?.Clear();

            _secsGemImplUsingFabLink.RecipeMetaData = _secsGemImplUsingFabLink.RecipeMetaData ?? null;
            _secsGemImplUsingFabLink.SlotList = _secsGemImplUsingFabLink.SlotList ?? null;
            _secsGemImplUsingFabLink.SlotNumberList = _secsGemImplUsingFabLink.SlotNumberList ?? null;

            //metadataparameters
            if (recipeParameters != null && recipeParameters.Count > 0)
            {
                // A fresh dictionary replaces the cleared one. A repeated parameter name, such as
                // two WAFERID entries, makes Add throw ArgumentException, which propagates to the
                // calling handler.
                _secsGemImplUsingFabLink.RecipeMetaData = new Dictionary<string, string>();

                foreach (var recipeParameter in recipeParameters)
                {
                    if (recipeParameter.Name.ToUpper() == "WAFERID")
                    {
                        _secsGemImplUsingFabLink.RecipeMetaData.Add("WaferId", recipeParameter.Value.ToString());
                    }
                    else if (recipeParameter.Name.ToUpper() == "LOTID")
                    {
                        _secsGemImplUsingFabLink.RecipeMetaData.Add("LotId", recipeParameter.Value.ToString());
                    }
                    else if (recipeParameter.Name.ToUpper() == "SLOTNUMBERS")
                    {
                        _secsGemImplUsingFabLink.RecipeMetaData.Add("SlotNumbers", recipeParameter.Value.ToString());

                        // The value is split on commas and each piece is parsed with int.Parse, so
                        // surrounding spaces are accepted but an empty or non-numeric piece throws
                        // FormatException. Example: "3,12" adds Slot03 and Slot12 to SlotList and
                        // 3 and 12 to SlotNumberList; numbers below 10 get a leading zero.
                        foreach (var slotNumber in new List<int>((recipeParameter.Value.ToString()).Split(',').Select(int.Parse)))
                        {
                            if (slotNumber < 10)
                            {
                                _secsGemImplUsingFabLink.SlotList.Add("Slot0" + slotNumber.ToString());
                            }
                            else
                            {
                                _secsGemImplUsingFabLink.SlotList.Add("Slot" + slotNumber.ToString());
                            }

                            _secsGemImplUsingFabLink.SlotNumberList.Add(slotNumber);
                        }
                    }
                }
            }

            return await Task.FromResult(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the stored recipe and carrier into the shared state, then moves the job to
        /// SettingUp and on to Processing for auto-start, or to Setup otherwise. Returns false
        /// without any state change when no entry exists or its recipe is empty.
        /// </summary>
        public async Task<bool> SetupProcessJobAsync(string jobId, bool isAutoStarted, CancellationToken cancellationToken)
        {
            var isSetupProcessJob = false;

            var carrierAndRecipeResultByProcessJobId = CarrierAndRecipeAndSlotsCountAndMetaDataByProcessJob?.FirstOrDefault(x => x.Item1 == jobId);

            if (carrierAndRecipeResultByProcessJobId != null)
            {
                if (!string.IsNullOrEmpty(carrierAndRecipeResultByProcessJobId.Item3))
                {
                    _secsGemImplUsingFabLink.SelectedRecipe = carrierAndRecipeResultByProcessJobId.Item3;

                    _secsGemImplUsingFabLink.CarrierIdentifier = carrierAndRecipeResultByProcessJobId.Item2;

                    var processJobChangeStateResult = await StateChangeAsync(jobId, ProcessJobState.SettingUp, cancellationToken).ConfigureAwait(false);

                    // A refused SettingUp transition leaves the result false, although the shared
                    // recipe and carrier have already been overwritten.
                    if (processJobChangeStateResult)
                    {
                        if (isAutoStarted)
                        {
                            isSetupProcessJob = await StateChangeAsync(jobId, ProcessJobState.Processing, cancellationToken).ConfigureAwait(false);

                            if (isSetupProcessJob)
                            {
                                var prepareToStartRunMessage = $"Start processing for process job id : {jobId}, recipe name : {_secsGemImplUsingFabLink.SelectedRecipe} and carrier id : {_secsGemImplUsingFabLink.CarrierIdentifier}...";

                                Utils.ReportProgress(prepareToStartRunMessage);
                            }
                        }
                        else
                        {
                            isSetupProcessJob = await StateChangeAsync(jobId, ProcessJobState.Setup, cancellationToken).ConfigureAwait(false);

                            if (isSetupProcessJob)
                            {
                                var prepareToStartRunMessage = $"Awaiting start processing for process job id : {jobId}, recipe name : {_secsGemImplUsingFabLink.SelectedRecipe} and carrier id : {_secsGemImplUsingFabLink.CarrierIdentifier}...";

                                Utils.ReportProgress(prepareToStartRunMessage);
                            }
                        }
                    }
                }
                else
                {
                    Utils.ReportProgress(@"There is no selected recipe for process job id : " + jobId + ". Recipe should not be empty or null !");
                }
            }
            else
            {
                Utils.ReportProgress($"There is no created process job with process job id : {jobId} !");
            }

            return isSetupProcessJob;
        }

        /// <summary>
        /// The path for job state transitions in this class. It asks FabLink to move the job, logs
        /// the outcome, forwards any errors, and returns the acknowledgement so that callers can
        /// end their sequence on a refusal.
        /// </summary>
        public async Task<bool> StateChangeAsync(string jobId, ProcessJobState processJobState, CancellationToken cancellationToken)
        {
            var response = await _processJobServices.StateChangeAsync(new ProcessJobStateChangeArguments(jobId, processJobState), cancellationToken).ConfigureAwait(false);

            if (!response.Acknowledge)
            {
                Utils.ReportProgress($"Process job id : {jobId}'s state could not change as {processJobState}!");
                _secsGemUsingFablinkCarrierManagementService.FablinkResponseModelErrorHandler(response.ErrorList, nameof(StateChangeAsync));
            }
            else
            {
                Utils.ReportProgress($"Process job id : {jobId}'s state changed as {processJobState}!");
            }

            return response.Acknowledge;
        }
    }
}
