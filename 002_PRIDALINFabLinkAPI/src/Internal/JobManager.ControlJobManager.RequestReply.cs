/*
 * Implements the control job calls the tool makes. Each call builds an XML request with a fresh
 * DATAID and awaits the reply through RequestAsync. The reply becomes a response whose acknowledge
 * comes from IsSucceeded and whose error list is copied from the reply. UpdateControlJobStateAsync
 * mirrors the job into PersistentStorage by querying it back through GetJobAsync: the ID list goes
 * under ControlJobsStorageKey and a ControlJobData goes under each job's ID. CreateJobAsync,
 * StateChangeAsync and the commands sent through JobCommandAsync refresh storage on success.
 * Start, Pause, Resume and Deselect only change the state.
 */
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.JobManagement;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Notifications;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Requests;
using PRIDALIN.FabLink.API.Internal.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PRIDALIN.FabLink.API.Internal
{
    internal partial class JobManager
    {
        /// <summary>
        /// Storage key of the list of known control job IDs. Each job's own ControlJobData is saved
        /// under the job's ID.
        /// </summary>
        private const string ControlJobsStorageKey = "ControlJobs";

        #region Control Job

        /// <inheritdoc />
        async Task<ControlJobCreateResponse> IControlJobManager.CreateJobAsync(ControlJobCreateRequest request, CancellationToken cancellationToken)
        {
            // Only carrier IDs go out, and the status-based output list is always sent empty.
            var carrierInputSpec = request.CarrierInputSpecification.Select(x => new JobManager_Material { ID = x }).ToArray();
            var processingCtrlSpec = request.ProcessJobs.ToXml();
            var mtrlOutByStatusList = Array.Empty<JobManager_CtrlJobMtrlOutByStatus>();
            var mtrlOutSpecList = request.MaterialOutByCarrier.ToXml();
            var xmlRequest = new JobManager_CtrlJobCreate_ToolToJm_Request
            {
                DATAID = GetNextDataId(),
                CtrlJob = new JobManager_CtrlJob_ToolToJm
                {
                    ID = request.JobIdentifier,
                    Autostart = request.AutoStart.ToByte(),
                    CarrierInputSpec = carrierInputSpec,
                    ProcessingCtrlSpec = processingCtrlSpec,
                    MtrlOutByStatusList = mtrlOutByStatusList,
                    MtrlOutSpecList = mtrlOutSpecList,
                    Order = request.ProcessOrderManagement.ToByte()
                }
            };
            var xmlResponse = await RequestAsync<JobManager_CtrlJobCreate_ToolToJm_Request, JobManager_CtrlJobCreate_ToolToJm_Reply>(xmlRequest, cancellationToken);

            var response = new ControlJobCreateResponse(request.JobIdentifier, xmlResponse.IsSucceeded());
            // The reply's errors are copied into the response whatever the acknowledge.
            xmlResponse.ErrorList.AddErrors(response.ErrorList);

            // Only an accepted job is read back. The one-second wait inside
            // UpdateControlJobStateAsync means an accepted create returns at least a second later.
            if (response.Acknowledge)
            {
                await UpdateControlJobStateAsync(request.JobIdentifier, cancellationToken);
            }

            return response;
        }

        /// <inheritdoc />
        async Task<GetControlJobResponse> IControlJobManager.GetJobAsync(string identifier, CancellationToken cancellationToken)
        {
            // Asks for this single job ID.
            var xmlRequest = new JobManager_CtrlJobsInfo_ToolToJm_Request
            {
                DATAID = GetNextDataId(),
                CtrlJobList = new[]
                {
                    new JobManager_JobBase
                    {
                        ID = identifier
                    }
                }
            };
            var xmlResponse = await RequestAsync<JobManager_CtrlJobsInfo_ToolToJm_Request, JobManager_CtrlJobsInfo_ToolToJm_Reply>(xmlRequest, cancellationToken);
            // The reply is searched by exact string match on the ID, so an entry for another job
            // is never taken.
            var job = xmlResponse.CtrlJobList?.FirstOrDefault(x => x.ID == identifier);
            // Three cases count as failure: no matching entry, an entry carrying errors, or a job
            // in the Deleting state. Treating Deleting as missing is what makes
            // UpdateControlJobStateAsync drop a job from storage after a delete succeeds.
            if (job == null || (job.ErrorList != null && job.ErrorList.Any()) || job.State == (byte)ControlJobState.Deleting)
            {
                var errorResponse = GetControlJobResponse.ForFailure(identifier);
                // For a missing job nothing is copied. For a found job, its errors go into the
                // failure response.
                job?.ErrorList.AddErrors(errorResponse.ErrorList);

                return errorResponse;
            }

            // AutoStart is true only for byte value 1, and any other value reads as false.
            var response = GetControlJobResponse.ForSuccess(identifier, job.State.ToControlJobState(), job.AutoStart == 1, job.Order.ToProcessJobOrder());
            response.ProcessJobs.AddFromXml(job.ProcessingCtrlSpec);
            job.CarrierInputSpec?.ForEach(spec => response.CarrierInputSpecification.Add(spec.ID));
            response.MaterialOutByCarrier.AddFromXml(job.MtrlOutSpecList);

            return response;
        }

        /// <inheritdoc />
        async Task<ControlJobDeselectResponse> IControlJobManager.DeselectJobAsync(ControlJobDeselectRequest request, CancellationToken cancellationToken)
        {
            // Deselect is done as a state change to Queued, not as a command, and storage is not
            // refreshed here.
            var xmlResponse = await ChangeControlJobStateAsync(request.JobIdentifier, ControlJobState.Queued.ToByte(), cancellationToken);

            var response = new ControlJobDeselectResponse(request.JobIdentifier, xmlResponse.IsSucceeded());
            xmlResponse.ErrorList.AddErrors(response.ErrorList);

            return response;
        }

        /// <inheritdoc />
        async Task<ControlJobStartResponse> IControlJobManager.StartJobAsync(ControlJobStartRequest request, CancellationToken cancellationToken)
        {
            var xmlResponse = await ChangeControlJobStateAsync(request.JobIdentifier, ControlJobState.Executing.ToByte(), cancellationToken);

            var response = new ControlJobStartResponse(request.JobIdentifier, xmlResponse.IsSucceeded());
            xmlResponse.ErrorList.AddErrors(response.ErrorList);

            return response;
        }

        /// <inheritdoc />
        async Task<ControlJobPauseResponse> IControlJobManager.PauseJobAsync(ControlJobPauseRequest request, CancellationToken cancellationToken)
        {
            var xmlResponse = await ChangeControlJobStateAsync(request.JobIdentifier, ControlJobState.Paused.ToByte(), cancellationToken);

            var response = new ControlJobPauseResponse(request.JobIdentifier, xmlResponse.IsSucceeded());
            xmlResponse.ErrorList.AddErrors(response.ErrorList);

            return response;
        }

        /// <inheritdoc />
        async Task<ControlJobResumeResponse> IControlJobManager.ResumeJobAsync(ControlJobResumeRequest request, CancellationToken cancellationToken)
        {
            // Resume asks for the same Executing state as Start.
            var xmlResponse = await ChangeControlJobStateAsync(request.JobIdentifier, ControlJobState.Executing.ToByte(), cancellationToken);

            var response = new ControlJobResumeResponse(request.JobIdentifier, xmlResponse.IsSucceeded());
            xmlResponse.ErrorList.AddErrors(response.ErrorList);

            return response;
        }

        /// <inheritdoc />
        async Task<ControlJobCancelResponse> IControlJobManager.CancelJobAsync(ControlJobCancelRequest request, CancellationToken cancellationToken)
        {
            // JobCommandAsync refreshes storage itself when the command succeeds, so Cancel needs
            // no refresh of its own.
            var xmlResponse = await JobCommandAsync(request.JobIdentifier, ControlJobCommand.Cancel, cancellationToken);

            var response = new ControlJobCancelResponse(request.JobIdentifier, xmlResponse.IsSucceeded());
            xmlResponse.ErrorList.AddErrors(response.ErrorList);

            return response;
        }

        /// <inheritdoc />
        async Task<ControlJobStopResponse> IControlJobManager.StopJobAsync(ControlJobStopRequest request, CancellationToken cancellationToken)
        {
            var xmlResponse = await JobCommandAsync(request.JobIdentifier, ControlJobCommand.Stop, cancellationToken);

            var succeeded = xmlResponse.IsSucceeded();
            var response = new ControlJobStopResponse(request.JobIdentifier, succeeded);
            xmlResponse.ErrorList.AddErrors(response.ErrorList);

            // JobCommandAsync already refreshed the job on success, and this refresh repeats the
            // one-second wait and the query. A successful Stop therefore returns after at least
            // two seconds, and the same holds for Abort below.
            if (succeeded)
            {
                await UpdateControlJobStateAsync(request.JobIdentifier, cancellationToken);
            }

            return response;
        }

        /// <inheritdoc />
        async Task<ControlJobAbortResponse> IControlJobManager.AbortJobAsync(ControlJobAbortRequest request, CancellationToken cancellationToken)
        {
            var xmlResponse = await JobCommandAsync(request.JobIdentifier, ControlJobCommand.Abort, cancellationToken);

            var succeeded = xmlResponse.IsSucceeded();
            var response = new ControlJobAbortResponse(request.JobIdentifier, succeeded);
            xmlResponse.ErrorList.AddErrors(response.ErrorList);

            if (succeeded)
            {
                await UpdateControlJobStateAsync(request.JobIdentifier, cancellationToken);
            }

            return response;
        }

        /// <inheritdoc />
        async Task<ControlJobHeadOfQueueResponse> IControlJobManager.HeadOfQueueAsync(ControlJobHeadOfQueueRequest request, CancellationToken cancellationToken)
        {
            var xmlResponse = await JobCommandAsync(request.JobIdentifier, ControlJobCommand.HeadOfQueue, cancellationToken);

            var response = new ControlJobHeadOfQueueResponse(request.JobIdentifier, xmlResponse.IsSucceeded());
            xmlResponse.ErrorList.AddErrors(response.ErrorList);

            return response;
        }

        /// <inheritdoc />
        async Task<ControlJobStateChangeResult> IControlJobManager.StateChangeAsync(ControlJobStateChangeArguments arguments, CancellationToken cancellationToken)
        {
            // The target state from the arguments is sent as its byte. On success the job is read
            // back and stored. On failure storage is left alone.
            var xmlResponse = await ChangeControlJobStateAsync(arguments.JobIdentifier, arguments.State.ToByte(), cancellationToken);

            var succeeded = xmlResponse.IsSucceeded();
            if (succeeded)
            {
                await UpdateControlJobStateAsync(arguments.JobIdentifier, cancellationToken);
            }

            var response = new ControlJobStateChangeResult(succeeded);
            response.AddErrors(xmlResponse);

            return response;
        }

        #endregion Control Job

        #region Control Job (Helper Methods)

        /// <summary>
        /// Sends one CtrlJobCommand for the job and returns the raw reply. On success it also
        /// refreshes the stored job, so every caller sees storage updated before it gets the reply.
        /// </summary>
        private async Task<JobManager_CtrlJobCommand_ToolToJm_Reply> JobCommandAsync(string jobIdentifier, ControlJobCommand command, CancellationToken cancellationToken)
        {
            var cancelRequest = new JobManager_CtrlJobCommand_ToolToJm_Request
            {
                DATAID = GetNextDataId(),
                CtrlJob = new JobManager_CtrlJobCommand
                {
                    ID = jobIdentifier,
                    CJCmd = command.ToByte()
                }
            };

            var xmlResponse = await RequestAsync<JobManager_CtrlJobCommand_ToolToJm_Request, JobManager_CtrlJobCommand_ToolToJm_Reply>(cancelRequest, cancellationToken);
            if (xmlResponse.IsSucceeded())
            {
                await UpdateControlJobStateAsync(jobIdentifier, cancellationToken);
            }

            return xmlResponse;
        }

        /// <summary>
        /// Sends a StateChange for a control job, with the target state as a byte, and returns the
        /// raw reply. It never touches storage and leaves that to its callers.
        /// </summary>
        private async Task<JobManager_StateChange_ToolToJm_Reply> ChangeControlJobStateAsync(string jobIdentifier, byte state, CancellationToken cancellationToken)
        {
            var xmlRequest = new JobManager_StateChange_ToolToJm_Request
            {
                DATAID = GetNextDataId(),
                Object = new JobManager_StateChangeObject
                {
                    ID = jobIdentifier,
                    ToState = state,
                    Type = JobManager_ObjectType.ControlJob
                }
            };

            var xmlResponse = await RequestAsync<JobManager_StateChange_ToolToJm_Request, JobManager_StateChange_ToolToJm_Reply>(xmlRequest, cancellationToken);

            return xmlResponse;
        }

        /// <summary>
        /// Mirrors the tool's view of one control job into PersistentStorage. After the wait it
        /// queries the job. On success it adds the ID to the known list and saves a ControlJobData
        /// snapshot under the ID. On failure it removes both the list entry and the stored data.
        /// The list is saved on both paths. If the token is cancelled during the wait, Task.Delay
        /// throws before storage is touched. Example: after a successful delete the query sees
        /// Deleting, fails, and the job drops out of "ControlJobs".
        /// </summary>
        private async Task UpdateControlJobStateAsync(string jobIdentifier, CancellationToken cancellationToken)
        {
            // Wait some time, since we don't know when the job job has been finished processing on the tool.
            await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);

            var response = await ((IControlJobManager)this).GetJobAsync(jobIdentifier, cancellationToken);

            var knownJobs = PersistentStorage.Load<List<string>>(ControlJobsStorageKey);
            if (response.Acknowledge)
            {
                // The same Gem300ObjectIdComparer is used here and for removal, so an ID that
                // comparer treats as already listed is not added twice.
                if (!knownJobs.Contains(jobIdentifier, HostCommunicationClientExtensions.Gem300ObjectIdComparer))
                {
                    knownJobs.Add(jobIdentifier);
                }

                var toolData = new ControlJobData
                {
                    State = response.State,
                    AutoStart = response.AutoStart,
                    Order = response.ProcessOrderManagement,
                    Carriers = response.CarrierInputSpecification.ToList()
                };

                // Each process job is copied with its output and control rule maps. Indexer
                // assignment means a repeated key keeps the last value.
                response.ProcessJobs.ForEach(jobJobs =>
                {
                    var toolJobs = new ControlJobData.ProcessJobInControlJob { ProcessJobIdentifier = jobJobs.ProcessJobIdentifier };
                    jobJobs.OutputRules.ForEach(x => toolJobs.OutputRules[x.Key] = x.Value);
                    jobJobs.ControlRules.ForEach(x => toolJobs.ControlRules[x.Key] = x.Value);

                    toolData.ProcessJobs.Add(toolJobs);
                });

                // Each output spec is copied into a fresh OutByCarrier with its source and
                // destination maps.
                toolData.MaterialOutByCarrier = response.MaterialOutByCarrier.Select(jobMaterial =>
                {
                    var toolMaterial = new ControlJobData.OutByCarrier();
                    jobMaterial.SourceMap.ForEach(x => toolMaterial.SourceMap[x.Key] = x.Value);
                    jobMaterial.DestinationMap.ForEach(x => toolMaterial.DestinationMap[x.Key] = x.Value);

                    return toolMaterial;
                })
                    .ToList();

                PersistentStorage.Save(jobIdentifier, toolData);
            }
            else
            {
                // Every listed ID the comparer matches is removed, not just the first.
                knownJobs.RemoveAll(x => HostCommunicationClientExtensions.Gem300ObjectIdComparer.Equals(jobIdentifier, x));

                PersistentStorage.Remove<ControlJobData>(jobIdentifier);
            }

            PersistentStorage.Save(ControlJobsStorageKey, knownJobs);
        }

        #endregion Control Job (Helper Methods)
    }
}
