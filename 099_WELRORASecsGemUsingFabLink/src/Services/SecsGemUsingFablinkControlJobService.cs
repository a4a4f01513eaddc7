/*
 * Keeps the equipment side of GEM300 control jobs: it answers the host's control job commands
 * coming through the FabLink control job services, and it drives each job's process jobs through
 * the process job service. A job read back from the control job manager either becomes the single
 * current job or waits in a first-in, first-out list. When a job ends, fails or is aborted, the
 * current slot is cleared and SelectCJHOQ promotes the head of the list. Initialization must run
 * first, because it fills every collaborator field and registers the nine host callbacks. Every
 * host command is refused unless _bondTester.OnlineRemote is set, and several reply at once while
 * the real work goes on in a background task.
 */
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.JobManagement;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Notifications;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Requests;
using PRIDALIN.FabLink.VFLCommunication;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.UtilsManaged;
using ControlJob = PRIDALIN.FabLink.API.GEM300.JobManagement.Requests.GetControlJobResponse;
using ProcessJob = PRIDALIN.FabLink.API.GEM300.JobManagement.ProcessJobInControlJob;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    public class SecsGemUsingFablinkControlJobService : ISecsGemUsingFablinkControlJobService
    {
        IControlJobManager _controlJobManager;
        IControlJobServices _controlJobServices;
        IHostInterfaceCommunication _hostInterfaceCommunication;
        ISecsGemUsingFablinkCarrierManagementService _secsGemUsingFablinkCarrierManagementService;
        ISecsGemUsingFablinkProcessJobService _secsGemUsingFablinkProcessJobService;
        SecsGemImplUsingFabLink _secsGemImplUsingFabLink;
        /// <summary>
        /// The one job being set up or run. Null means the next job that is read back or taken from
        /// the list becomes current. The deselect, pause, resume and start handlers only go ahead
        /// when the requested id matches this job's JobIdentifier.
        /// </summary>
        ControlJob _currentControlJob;
        /// <summary>
        /// Jobs waiting behind the current one, with the head at index 0. CheckControlJob appends
        /// to it, SelectCJHOQ takes from the front, the head-of-queue handler moves an entry to the
        /// front and DeleteControlJobAsync removes entries by id. It is read and written both from
        /// host callbacks and from tasks started with Task.Run.
        /// </summary>
        List<ControlJob> _controlJobList;
        /// <summary>
        /// Must be called once before any other member, because until then every field is null. The
        /// control job manager and the control job services both come from the host interface
        /// communication object. The registrations route each host control job command to the
        /// matching On...FromHostAsync method below.
        /// </summary>
        public void InitializeSecsGemUsingFablinkProcessJobService(IHostInterfaceCommunication hostInterfaceCommunication, ISecsGemUsingFablinkCarrierManagementService secsGemUsingFablinkCarrierManagementService, ISecsGemUsingFablinkProcessJobService secsGemUsingFablinkProcessJobService, SecsGemImplUsingFabLink secsGemImplUsingFabLink)
        {
            _controlJobList = new List<ControlJob>();
            _hostInterfaceCommunication = hostInterfaceCommunication;
            _secsGemUsingFablinkCarrierManagementService = secsGemUsingFablinkCarrierManagementService;
            _secsGemUsingFablinkProcessJobService = secsGemUsingFablinkProcessJobService;
            _secsGemImplUsingFabLink = secsGemImplUsingFabLink;
            _controlJobManager = _hostInterfaceCommunication.GetControlJobManager();
            _controlJobServices = _hostInterfaceCommunication.GetControlJobServices();
            // Nine callbacks are registered, one per host command. Each builds its response from
            // the job id and a boolean that tells whether the command was accepted.
            _controlJobServices.RegisterAbort(OnAbortControlJobFromHostAsync);
            _controlJobServices.RegisterCancel(OnCancelControlJobFromHostAsync);
            _controlJobServices.RegisterCreate(OnCreateControlJobFromHostAsync);
            _controlJobServices.RegisterDeselect(OnDeselectControlJobFromHostAsync);
            _controlJobServices.RegisterHeadOfQueue(OnHeadOfQueueControlJobFromHostAsync);
            _controlJobServices.RegisterPause(OnPauseControlJobFromHostAsync);
            _controlJobServices.RegisterResume(OnResumeControlJobFromHostAsync);
            _controlJobServices.RegisterStart(OnStartControlJobFromHostAsync);
            _controlJobServices.RegisterStop(OnStopControlJobFromHostAsync);
        }
        /// <summary>
        /// Reads the newly created control job back from the manager. If no job is current, it
        /// becomes current and is set to Selected; otherwise it is appended to the queue. It
        /// retries when the read throws or returns null, so the loop runs until the job appears
        /// or more than three reads fail.
        /// </summary>
        async Task<bool> CheckControlJob(string controlJobId, CancellationToken cancellationToken)
        {
            // isFinished turns true once the job has been placed. controlJobQueryCount counts
            // failed reads, whether the read returned null or threw.
            bool isFinished = false;
            int controlJobQueryCount = 0;
            do
            {
                try
                {
                    // Any exception from this read is caught below and counted the same way as a
                    // null result.
                    var controlJob = await _controlJobManager.GetJobAsync(controlJobId, cancellationToken).ConfigureAwait(false);
                    if (controlJob != null)
                    {
                        // When a job is already current, this one waits at the end of the list,
                        // and no state change is sent for it here.
                        if (_currentControlJob != null) { _controlJobList.Add(controlJob); isFinished = true; }
                        else
                        {
                            _currentControlJob = controlJob;
                            // CancellationToken.None lets the Selected change go out even when the
                            // caller's token is already cancelled.
                            await StateChangeAsync(controlJob.JobIdentifier, ControlJobState.Selected, CancellationToken.None).ConfigureAwait(false);
                            isFinished = true;
                        }
                    }
                    else controlJobQueryCount++;
                }
                catch (Exception ex) { controlJobQueryCount++; }
            }
            while (!isFinished && controlJobQueryCount <= 3);
            // Only a job that has just become current is set up right away, and the method's
            // result is then SetControlJob's result rather than the outcome of the read. A job
            // that was queued returns true here and waits for SelectCJHOQ.
            if (_currentControlJob != null && controlJobId == _currentControlJob.JobIdentifier)
                isFinished = await SetControlJob(cancellationToken).ConfigureAwait(false);
            return await Task.FromResult(isFinished).ConfigureAwait(false);
        }
        /// <summary>
        /// Asks the manager to delete the job and, only when it acknowledges, drops every queued
        /// entry with that id. The current job is not compared, so _currentControlJob stays as it
        /// is. A null, empty or blank id is refused without calling the manager.
        /// </summary>
        public async Task<bool> DeleteControlJobAsync(string jobId, CancellationToken cancellationToken)
        {
            if (!string.IsNullOrWhiteSpace(jobId))
            {
                var deleteControlJobResponse = await _controlJobManager.DeleteJobAsync(new DeleteControlJobRequest(jobId), cancellationToken);
                if (deleteControlJobResponse.Acknowledge) { _controlJobList.RemoveAll(c => c.JobIdentifier == jobId); Utils.ReportProgress($"Control job within job id : {jobId} deleted succesfully !"); }
                else {  _secsGemUsingFablinkCarrierManagementService.FablinkResponseModelErrorHandler(deleteControlJobResponse.ErrorList, nameof(DeleteControlJobAsync)); }
                return deleteControlJobResponse.Acknowledge;
            }
            Utils.ReportProgress("Control job delete request was rejected. The control job id can not be null or empty!");
            return false;
        }
        /// <summary>
        /// Promotes the head of the list to current job. It removes the job, sends Selected and
        /// then runs SetControlJob, whose result replaces the result of the Selected change. An
        /// empty list returns false, which ends the chain of background calls made after each job
        /// finishes. Example: the list [A, B] gives current job A and the list [B].
        /// </summary>
        public async Task<bool> SelectCJHOQ(CancellationToken cancellationToken)
        {
            if (_controlJobList.Count() > 0)
            {
                var controlJob = _controlJobList.First();
                // The job is removed before it is promoted, so a later call cannot promote it a
                // second time.
                _controlJobList.Remove(controlJob);
                _currentControlJob = controlJob;
                var controlJobStateChangedSuccessfully = await StateChangeAsync(controlJob.JobIdentifier, ControlJobState.Selected, CancellationToken.None).ConfigureAwait(false);
                if (_currentControlJob != null)controlJobStateChangedSuccessfully = await SetControlJob(cancellationToken).ConfigureAwait(false);
                return controlJobStateChangedSuccessfully;
            }
            return false;
        }
        /// <summary>
        /// Moves the current job forward according to its AutoStart flag and needs
        /// _currentControlJob to be non-null. With AutoStart the job goes to Executing, its process
        /// jobs are started one by one in list order, and then it is marked Completed. Without
        /// AutoStart the job goes to WaitingForStart and each process job is only set up, which
        /// leaves the start to the host's start command.
        /// </summary>
        async Task<bool> SetControlJob(CancellationToken cancellationToken)
        {
            bool isProcessJobsFinishedSuccessfully;
            if (_currentControlJob.AutoStart)
            {
                // Starts as true so that a run in which every process job starts reaches the
                // Completed step.
                isProcessJobsFinishedSuccessfully = true;
                if (await StateChangeAsync(_currentControlJob.JobIdentifier, ControlJobState.Executing, cancellationToken).ConfigureAwait(false))
                {
                    foreach (var processJob in _currentControlJob.ProcessJobs)
                    {
                        if (!await _secsGemUsingFablinkProcessJobService.StartProcessJobAsync(processJob.ProcessJobIdentifier, cancellationToken).ConfigureAwait(false))
                        {
                            Utils.ReportProgress($"Control job start request could not completed correctly. An error occured during the process job : {processJob.ProcessJobIdentifier}'s start process !");
                            // The abort request passes RemoveJobs as the disposition for the job's
                            // process jobs.
                            var resultOfControlJobAbortRequest = await _controlJobManager.AbortJobAsync(new ControlJobAbortRequest(_currentControlJob.JobIdentifier, ProcessJobDispositionAction.RemoveJobs), cancellationToken).ConfigureAwait(false);
                            if (!resultOfControlJobAbortRequest.Acknowledge) { Utils.ReportProgress($"Aborting request is cancelled for control job id : {_currentControlJob.JobIdentifier} !"); _secsGemUsingFablinkCarrierManagementService.FablinkResponseModelErrorHandler(resultOfControlJobAbortRequest.ErrorList, "AbortJobAsync"); }
                            // The slot is cleared before the next job is promoted, so SelectCJHOQ
                            // finds it free. The promotion runs as a discarded background task, so
                            // this method returns without waiting for the next job.
                            _currentControlJob = null;
                            _ = Task.Run(async () => { return await SelectCJHOQ(cancellationToken).ConfigureAwait(false); }).ConfigureAwait(false);
                            isProcessJobsFinishedSuccessfully = false;
                            break;
                        }
                    }
                    if (isProcessJobsFinishedSuccessfully)
                    {
                        // From here the result reflects whether the Completed change was
                        // acknowledged.
                        isProcessJobsFinishedSuccessfully = await StateChangeAsync(_currentControlJob.JobIdentifier, ControlJobState.Completed, cancellationToken).ConfigureAwait(false);
                        _currentControlJob = null;
                        // The next job is promoted even when Completed was not acknowledged,
                        // because the slot has already been cleared.
                        _ = Task.Run(async () => { return await SelectCJHOQ(cancellationToken).ConfigureAwait(false); }).ConfigureAwait(false);
                    }
                }
                return await Task.FromResult(isProcessJobsFinishedSuccessfully).ConfigureAwait(false);
            }
            // The result of WaitingForStart decides whether setup runs at all. If it is not
            // acknowledged, false is returned and no process job is set up.
            isProcessJobsFinishedSuccessfully = await StateChangeAsync(_currentControlJob.JobIdentifier, ControlJobState.WaitingForStart, cancellationToken).ConfigureAwait(false);
            if (isProcessJobsFinishedSuccessfully)
            {
                foreach (var processJob in _currentControlJob.ProcessJobs)
                {
                    // AutoStart is false on this path, so each process job is set up with that
                    // flag.
                    bool processJobSetupProcessResult = await _secsGemUsingFablinkProcessJobService.SetupProcessJobAsync(processJob.ProcessJobIdentifier, _currentControlJob.AutoStart, cancellationToken).ConfigureAwait(false);
                    // The first process job that fails setup aborts the whole control job, and the
                    // later process jobs are not set up.
                    if (!processJobSetupProcessResult)
                    {
                        Utils.ReportProgress($"Control job create request was not completed correctly. An error occured during the process job : {processJob.ProcessJobIdentifier}'s setup process !");
                        var abortJobResponse = await _controlJobManager.AbortJobAsync(new ControlJobAbortRequest(_currentControlJob.JobIdentifier, ProcessJobDispositionAction.RemoveJobs), cancellationToken).ConfigureAwait(false);
                        if (!abortJobResponse.Acknowledge) _secsGemUsingFablinkCarrierManagementService.FablinkResponseModelErrorHandler(abortJobResponse.ErrorList, "AbortJobAsync");
                        Utils.ReportProgress($"Control job : {_currentControlJob.JobIdentifier} aborted !");
                        // The slot is cleared after the abort, and the false setup result is
                        // returned.
                        _currentControlJob = null;
                        return await Task.FromResult(processJobSetupProcessResult).ConfigureAwait(false);
                    }
                }
                // Reached only after every process job has been set up, and the job stays current
                // until the host starts, pauses or deselects it.
                Utils.ReportProgress($"Awaiting start processing for control job : {_currentControlJob.JobIdentifier}...");
            }
            return await Task.FromResult(isProcessJobsFinishedSuccessfully).ConfigureAwait(false);
        }
        /// <summary>
        /// Host abort. After the remote-mode check, any non-empty id is accepted without being
        /// compared with the current job. The process job service receives the command name
        /// AbortJob as a string and runs in a background task, while the slot is cleared and a
        /// positive reply returns before that work ends.
        /// </summary>
        public async Task<ControlJobAbortResponse> OnAbortControlJobFromHostAsync(ControlJobAbortRequest controlJobAbortRequest, CancellationToken cancellationToken)
        {
            // Every host handler starts with this check and refuses the command with false while
            // _bondTester.OnlineRemote is false.
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Control job abort request was rejected. The secs/gem communication should be under remote mode!");
                return await Task.FromResult(new ControlJobAbortResponse(controlJobAbortRequest.JobIdentifier, false)).ConfigureAwait(false);
            }
            if (!string.IsNullOrEmpty(controlJobAbortRequest.JobIdentifier))
            {
                Task.Run(async () => { await _secsGemUsingFablinkProcessJobService.AbortAndCancelAndStopProcessJobFromHostAsync(ControlJobCommand.AbortJob.ToString(), cancellationToken).ConfigureAwait(false); });
                _currentControlJob = null;
                Utils.ReportProgress($"Abort request is applied for control job id : {controlJobAbortRequest.JobIdentifier} !");
                return await Task.FromResult(new ControlJobAbortResponse(controlJobAbortRequest.JobIdentifier, true)).ConfigureAwait(false);
            }
            Utils.ReportProgress("Abort request is cancelled.Control job id should not be empty or null !");
            return await Task.FromResult(new ControlJobAbortResponse(controlJobAbortRequest.JobIdentifier, false)).ConfigureAwait(false);
        }
        /// <summary>
        /// Host cancel follows the same flow as abort, passing the command name CancelJob to the
        /// process job service.
        /// </summary>
        public async Task<ControlJobCancelResponse> OnCancelControlJobFromHostAsync(ControlJobCancelRequest controlJobCancelRequest, CancellationToken cancellationToken)
        {
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Control job cancel request was rejected. The secs/gem communication should be under remote mode!");
                return await Task.FromResult(new ControlJobCancelResponse(controlJobCancelRequest.JobIdentifier, false)).ConfigureAwait(false);
            }
            if (!string.IsNullOrEmpty(controlJobCancelRequest.JobIdentifier))
            {
                Task.Run(async () => { await _secsGemUsingFablinkProcessJobService.AbortAndCancelAndStopProcessJobFromHostAsync(ControlJobCommand.CancelJob.ToString(), cancellationToken).ConfigureAwait(false); });
                _currentControlJob = null;
                Utils.ReportProgress($"Cancel request is applied for control job id : {controlJobCancelRequest.JobIdentifier} !");
                return await Task.FromResult(new ControlJobCancelResponse(controlJobCancelRequest.JobIdentifier, true)).ConfigureAwait(false);
            }
            Utils.ReportProgress("Cancel request is cancelled.Control job id should not be empty or null !");
            return await Task.FromResult(new ControlJobCancelResponse(controlJobCancelRequest.JobIdentifier, false)).ConfigureAwait(false);
        }
        /// <summary>
        /// Checks the request against the process jobs the process job service already knows. If
        /// all are found, it replies true at once and leaves the read-back and placement of the job
        /// to CheckControlJob in a background task.
        /// </summary>
        public async Task<ControlJobCreateResponse> OnCreateControlJobFromHostAsync(ControlJobCreateRequest controlJobCreateRequest, CancellationToken cancellationToken)
        {
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Control job create request was rejected. The secs/gem communication should be under remote mode!");
                return await Task.FromResult(new ControlJobCreateResponse(controlJobCreateRequest.JobIdentifier, false)).ConfigureAwait(false);
            }
            // The order is stored on the process job service before the check, so it changes even
            // when the request is then refused.
            _secsGemUsingFablinkProcessJobService.ProcessJobOrder = controlJobCreateRequest.ProcessOrderManagement;
            foreach (var processJob in controlJobCreateRequest.ProcessJobs)
            {
                // Item1 of each tuple is matched against the process job id, and the first unknown
                // id refuses the whole control job. An empty ProcessJobs list passes this loop.
                if (!_secsGemUsingFablinkProcessJobService.CarrierAndRecipeAndSlotsCountAndMetaDataByProcessJob.Any(c => c.Item1 == processJob.ProcessJobIdentifier))
                {
                    Utils.ReportProgress($"There is no process job with process job id : {processJob.ProcessJobIdentifier}");
                    Utils.ReportProgress($"Control job with control job id : {controlJobCreateRequest.JobIdentifier} could not created !");
                    return await Task.FromResult(new ControlJobCreateResponse(controlJobCreateRequest.JobIdentifier, false)).ConfigureAwait(false);
                }
            }
            Utils.ReportProgress($"Control job : {controlJobCreateRequest.JobIdentifier} is created successfully !");
            // The host gets its reply before the manager is read, which is why CheckControlJob
            // retries on a null read.
            Task.Run(async () => { return await CheckControlJob(controlJobCreateRequest.JobIdentifier, cancellationToken).ConfigureAwait(false); });
            return await Task.FromResult(new ControlJobCreateResponse(controlJobCreateRequest.JobIdentifier, true)).ConfigureAwait(false);
        }
        /// <summary>
        /// Only the current job can be deselected. Each of its process jobs is deselected in order,
        /// and the first failure refuses the command while the job stays current. On success the
        /// slot is cleared, and no queued job is promoted.
        /// </summary>
        public async Task<ControlJobDeselectResponse> OnDeselectControlJobFromHostAsync(ControlJobDeselectRequest controlJobDeselectRequest, CancellationToken cancellationToken)
        {
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Control job deselect request was rejected. The secs/gem communication should be under remote mode!");
                return await Task.FromResult(new ControlJobDeselectResponse(controlJobDeselectRequest.JobIdentifier, false)).ConfigureAwait(false);
            }
            if (_currentControlJob != null && _currentControlJob.JobIdentifier == controlJobDeselectRequest.JobIdentifier)
            {
                foreach (var processJob in _currentControlJob.ProcessJobs)
                    if (!await _secsGemUsingFablinkProcessJobService.DeselectProcessJob(processJob.ProcessJobIdentifier, cancellationToken).ConfigureAwait(false))
                    {
                        Utils.ReportProgress($"Deselect request is cancelled for control job id : {_currentControlJob.JobIdentifier} !");
                        return await Task.FromResult(new ControlJobDeselectResponse(controlJobDeselectRequest.JobIdentifier, false)).ConfigureAwait(false);
                    }
                _currentControlJob = null;
                Utils.ReportProgress($"Deselect request is applied for control job id : {controlJobDeselectRequest.JobIdentifier} !");
                return await Task.FromResult(new ControlJobDeselectResponse(controlJobDeselectRequest.JobIdentifier, true)).ConfigureAwait(false);
            }
            Utils.ReportProgress($"Deselect request is cancelled.Current control job id did not match with requested control job id : {controlJobDeselectRequest.JobIdentifier} !");
            return new ControlJobDeselectResponse(controlJobDeselectRequest.JobIdentifier, false);
        }
        /// <summary>
        /// Moves a queued job to index 0 so that it is the next one SelectCJHOQ promotes. Example:
        /// with the list [A, B, C] and a request for C, the index is 2, removal leaves [A, B] and
        /// insertion gives [C, A, B].
        /// </summary>
        public async Task<ControlJobHeadOfQueueResponse> OnHeadOfQueueControlJobFromHostAsync(ControlJobHeadOfQueueRequest controlJobHeadOfQueueRequest, CancellationToken cancellationToken)
        {
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Control job head of queue request was rejected. The secs/gem communication should be under remote mode!");
                return new ControlJobHeadOfQueueResponse(controlJobHeadOfQueueRequest.JobIdentifier, false);
            }
            var selectControlJobRequest = _controlJobList.Where(name => name.JobIdentifier == controlJobHeadOfQueueRequest.JobIdentifier).FirstOrDefault();
            // A job that is not in the list, including the current job, gives a null match and
            // index -1, so the list is unchanged and the reply below is still true.
            var index = _controlJobList.IndexOf(selectControlJobRequest);
            if (index >= 0) { _controlJobList.RemoveAt(index); _controlJobList.Insert(0, selectControlJobRequest); }
            return await Task.FromResult(new ControlJobHeadOfQueueResponse(controlJobHeadOfQueueRequest.JobIdentifier, true)).ConfigureAwait(false);
        }
        /// <summary>
        /// Pauses every process job of the current job in order, but only when the id is non-empty
        /// and matches the current job.
        /// </summary>
        public async Task<ControlJobPauseResponse> OnPauseControlJobFromHostAsync(ControlJobPauseRequest controlJobPauseRequest, CancellationToken cancellationToken)
        {
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Control job pause request was rejected. The secs/gem communication should be under remote mode!");
                return await Task.FromResult(new ControlJobPauseResponse(controlJobPauseRequest.JobIdentifier, false)).ConfigureAwait(false);
            }
            if (!string.IsNullOrEmpty(controlJobPauseRequest.JobIdentifier))
            {
                if (_currentControlJob != null && _currentControlJob.JobIdentifier == controlJobPauseRequest.JobIdentifier)
                {
                    foreach (var processJob in _currentControlJob.ProcessJobs)
                    {
                        var pauseProcessJobResponse = await _secsGemUsingFablinkProcessJobService.PauseProcessJob(processJob.ProcessJobIdentifier, cancellationToken).ConfigureAwait(false);
                        // The first process job that cannot be paused ends the loop with false,
                        // and the process jobs before it stay paused.
                        if (!pauseProcessJobResponse) { Utils.ReportProgress($"Pause request is cancelled for control job id : {_currentControlJob.JobIdentifier} !"); return await Task.FromResult(new ControlJobPauseResponse(controlJobPauseRequest.JobIdentifier, pauseProcessJobResponse)).ConfigureAwait(false); }
                    }
                    Utils.ReportProgress($"Pause request is applied for control job id : {_currentControlJob.JobIdentifier} !");
                    return await Task.FromResult(new ControlJobPauseResponse(controlJobPauseRequest.JobIdentifier, true)).ConfigureAwait(true);
                }
                Utils.ReportProgress($"Pause request is cancelled.Current control job id did not match with requested control job id : {controlJobPauseRequest.JobIdentifier} !");
                return await Task.FromResult(new ControlJobPauseResponse(controlJobPauseRequest.JobIdentifier, false)).ConfigureAwait(false);
            }
            Utils.ReportProgress("Pause request is cancelled.Control job id should not be empty or null !");
            return await Task.FromResult(new ControlJobPauseResponse(controlJobPauseRequest.JobIdentifier, false)).ConfigureAwait(false);
        }
        /// <summary>
        /// Resumes every process job of the current job in order, under the same non-empty and
        /// matching-id checks as pause.
        /// </summary>
        public async Task<ControlJobResumeResponse> OnResumeControlJobFromHostAsync(ControlJobResumeRequest controlJobResumeRequest, CancellationToken cancellationToken)
        {
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Control job resume request was rejected. The secs/gem communication should be under remote mode!");
                return await Task.FromResult(new ControlJobResumeResponse(controlJobResumeRequest.JobIdentifier, false)).ConfigureAwait(false);
            }
            if (!string.IsNullOrEmpty(controlJobResumeRequest.JobIdentifier))
            {
                if (_currentControlJob != null && _currentControlJob.JobIdentifier == controlJobResumeRequest.JobIdentifier)
                {
                    foreach (var processJob in _currentControlJob.ProcessJobs)
                    {
                        var resumeProcessJobResponse = await _secsGemUsingFablinkProcessJobService.ResumeProcessJob(processJob.ProcessJobIdentifier, cancellationToken).ConfigureAwait(false);
                        // The first process job that cannot be resumed ends the loop with false,
                        // and the process jobs before it stay resumed.
                        if (!resumeProcessJobResponse) { Utils.ReportProgress($"Resume request is cancelled for control job id : {_currentControlJob.JobIdentifier} !"); return await Task.FromResult(new ControlJobResumeResponse(controlJobResumeRequest.JobIdentifier, resumeProcessJobResponse)).ConfigureAwait(false); }
                    }
                    Utils.ReportProgress($"Resume request is applied for control job id : {_currentControlJob.JobIdentifier} !");
                    return await Task.FromResult(new ControlJobResumeResponse(controlJobResumeRequest.JobIdentifier, true)).ConfigureAwait(false);
                }
                Utils.ReportProgress($"Resume request is cancelled.Current control job id did not match with requested control job id : {controlJobResumeRequest.JobIdentifier} !");
                return await Task.FromResult(new ControlJobResumeResponse(controlJobResumeRequest.JobIdentifier, false)).ConfigureAwait(false);
            }
            Utils.ReportProgress("Resume request is cancelled.Control job id should not be empty or null !");
            return await Task.FromResult(new ControlJobResumeResponse(controlJobResumeRequest.JobIdentifier, false)).ConfigureAwait(false);
        }
        /// <summary>
        /// Starts the current job's process jobs in a background task and replies true at once, so
        /// the reply only says that the id matched, not that the process jobs started. On the first
        /// failed start the background run aborts with RemoveJobs and promotes the next job. When
        /// every process job starts, it marks the job Completed and promotes the next job.
        /// </summary>
        public async Task<ControlJobStartResponse> OnStartControlJobFromHostAsync(ControlJobStartRequest controlJobStartRequest, CancellationToken cancellationToken)
        {
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Control job start request was rejected. The secs/gem communication should be under remote mode!");
                return await Task.FromResult(new ControlJobStartResponse(controlJobStartRequest.JobIdentifier, false)).ConfigureAwait(false);
            }
            if (!string.IsNullOrEmpty(controlJobStartRequest.JobIdentifier))
            {
                if (_currentControlJob != null && _currentControlJob.JobIdentifier == controlJobStartRequest.JobIdentifier)
                {
                    Task.Run(async () =>
                    {
                        bool isProcessJobsStartedCorrectly = true;
                        foreach (var processJob in _currentControlJob.ProcessJobs)
                        {
                            if (!await _secsGemUsingFablinkProcessJobService.StartProcessJobAsync(processJob.ProcessJobIdentifier, cancellationToken).ConfigureAwait(false))
                            { Utils.ReportProgress($"Starting request is cancelled for process job id : {processJob.ProcessJobIdentifier} ! Aborting process is starting for control job id : {_currentControlJob.JobIdentifier}"); var abortJobResponse = await _controlJobManager.AbortJobAsync(new ControlJobAbortRequest(_currentControlJob.JobIdentifier, ProcessJobDispositionAction.RemoveJobs), cancellationToken).ConfigureAwait(false); if (!abortJobResponse.Acknowledge) { Utils.ReportProgress($"Aborting request is cancelled for control job id : {_currentControlJob.JobIdentifier} !"); _secsGemUsingFablinkCarrierManagementService.FablinkResponseModelErrorHandler(abortJobResponse.ErrorList, "AbortJobAsync"); } _currentControlJob = null; _ = Task.Run(async () => { return await SelectCJHOQ(cancellationToken).ConfigureAwait(false); }).ConfigureAwait(false); isProcessJobsStartedCorrectly = false; break; }
                        }
                        if (isProcessJobsStartedCorrectly)
                        {
                            // A failed Completed change is only reported, and the slot is cleared
                            // and the next job promoted either way.
                            isProcessJobsStartedCorrectly = await StateChangeAsync(_currentControlJob.JobIdentifier, ControlJobState.Completed, cancellationToken).ConfigureAwait(false);
                            if (!isProcessJobsStartedCorrectly) Utils.ReportProgress($"Completing request is cancelled for control job id : {_currentControlJob.JobIdentifier} !");
                            _currentControlJob = null;
                            _ = Task.Run(async () => { return await SelectCJHOQ(cancellationToken).ConfigureAwait(false); }).ConfigureAwait(false);
                        }
                    });
                    return await Task.FromResult(new ControlJobStartResponse(controlJobStartRequest.JobIdentifier, true)).ConfigureAwait(false);
                }
                Utils.ReportProgress($"Start request is cancelled.Current control job id did not match with requested control job id : {controlJobStartRequest.JobIdentifier} !");
                return await Task.FromResult(new ControlJobStartResponse(controlJobStartRequest.JobIdentifier, false)).ConfigureAwait(false);
            }
            Utils.ReportProgress("Start request is cancelled.Control job id should not be empty or null !");
            return await Task.FromResult(new ControlJobStartResponse(controlJobStartRequest.JobIdentifier, false)).ConfigureAwait(false);
        }
        /// <summary>
        /// Host stop follows the same flow as abort and cancel, passing the command name StopJob.
        /// The slot is cleared after the progress message.
        /// </summary>
        public async Task<ControlJobStopResponse> OnStopControlJobFromHostAsync(ControlJobStopRequest controlJobStopRequest, CancellationToken cancellationToken)
        {
            if (!_secsGemImplUsingFabLink._bondTester.OnlineRemote)
            {
                Utils.ReportProgress("Control job stop request was rejected. The secs/gem communication should be under remote mode!");
                return await Task.FromResult(new ControlJobStopResponse(controlJobStopRequest.JobIdentifier, false)).ConfigureAwait(false);
            }
            if (!string.IsNullOrEmpty(controlJobStopRequest.JobIdentifier))
            {
                Task.Run(async () => { await _secsGemUsingFablinkProcessJobService.AbortAndCancelAndStopProcessJobFromHostAsync(ControlJobCommand.StopJob.ToString(), cancellationToken).ConfigureAwait(false); });
                Utils.ReportProgress($"Stop request is applied for control job id : {controlJobStopRequest.JobIdentifier} !");
                _currentControlJob = null;
                return await Task.FromResult(new ControlJobStopResponse(controlJobStopRequest.JobIdentifier, true)).ConfigureAwait(false);
            }
            Utils.ReportProgress("Stop request is cancelled.Control job id should not be empty or null !");
            return await Task.FromResult(new ControlJobStopResponse(controlJobStopRequest.JobIdentifier, false)).ConfigureAwait(false);
        }
        /// <summary>
        /// Sends one state change to the manager and returns its Acknowledge flag. Both outcomes go
        /// through Utils.ReportProgress, and the error list of a refused change goes to the carrier
        /// management service's handler tagged with this method's name. Callers therefore only need
        /// the boolean.
        /// </summary>
        public async Task<bool> StateChangeAsync(string jobId, ControlJobState controlJobState, CancellationToken cancellationToken)
        {
            var controlJobStateChangedSuccessfully = await _controlJobManager.StateChangeAsync(new ControlJobStateChangeArguments(jobId, controlJobState), cancellationToken).ConfigureAwait(false);
            if (!controlJobStateChangedSuccessfully.Acknowledge) { Utils.ReportProgress($"Control job id : {jobId}'s state could not change as {controlJobState}!"); _secsGemUsingFablinkCarrierManagementService.FablinkResponseModelErrorHandler(controlJobStateChangedSuccessfully.ErrorList, nameof(StateChangeAsync)); }
            else { Utils.ReportProgress($"Control job id : {jobId}'s state changed as {controlJobState}!"); }
            return controlJobStateChangedSuccessfully.Acknowledge;
        }
    }
}
