/*
 * Answers the host's request for all control jobs and implements the tool-side delete. Known job
 * IDs and their stored ControlJobData are offered to the tool through an optional bulk handler.
 * When that handler is not registered, they are offered job by job through an optional single-job
 * handler. The confirmed jobs go back to the host in one GetAllObjects reply. DeleteJobAsync moves
 * a job to Deleting and then refreshes storage, which drops the job because GetJobAsync treats
 * Deleting as missing.
 */
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.JobManagement;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Requests;
using PRIDALIN.FabLink.API.Internal.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRIDALIN.FabLink.API.Internal
{
    internal partial class JobManager
    {
        /// <summary>
        /// Bulk and single-job synchronization handlers. Either may stay null, and each null case
        /// has a fixed fallback in the helpers below.
        /// </summary>
        private Func<SynchronizeControlJobsRequest, System.Threading.CancellationToken, Task<SynchronizeControlJobsResponse>> synchronizeControlJobsRegistration;
        private Func<SynchronizeControlJobRequest, System.Threading.CancellationToken, Task<SynchronizeControlJobResponse>> synchronizeControlJobRegistration;

        #region Control Job Synchronization

        ///  <inheritdoc />
        void IControlJobManager.RegisterSynchronizeJobs(Func<SynchronizeControlJobsRequest, System.Threading.CancellationToken, Task<SynchronizeControlJobsResponse>> handler)
        {
            this.synchronizeControlJobsRegistration = handler;
        }

        /// <inheritdoc />
        void IControlJobManager.RegisterSynchronizeJob(Func<SynchronizeControlJobRequest, System.Threading.CancellationToken, Task<SynchronizeControlJobResponse>> handler)
        {
            this.synchronizeControlJobRegistration = handler;
        }

        /// <inheritdoc />
        async Task<DeleteControlJobResponse> IControlJobManager.DeleteJobAsync(DeleteControlJobRequest request, System.Threading.CancellationToken cancellationToken)
        {
            // Deletion is requested as a state change to Deleting.
            var stateChangeResult = await this.ChangeControlJobStateAsync(request.JobIdentifier, (byte)ControlJobState.Deleting, cancellationToken);

            var succeeded = stateChangeResult.IsSucceeded();
            if (succeeded)
            {
                // On success the refresh queries the job, sees Deleting, and so removes the job
                // from the known list and its data from storage.
                await this.UpdateControlJobStateAsync(request.JobIdentifier, cancellationToken);
            }

            var response = new DeleteControlJobResponse(succeeded);
            response.AddErrors(stateChangeResult);

            return response;
        }

        #endregion Control Job Synchronization

        #region Control Job Synchronization (Helper methods)

        /// <summary>
        /// Answers a GetAllObjects request for control jobs. The reply starts with AckCode 0 and
        /// the request's DATAID, and the bulk result decides which of three answers is sent.
        /// </summary>
        private async Task SynchronizeControlJobsAsync(RequestReplyBase request)
        {
            var reply = new JobManager_GetAllObjects_JmToTool_Reply { DATAID = request.DATAID, AckCode = 0 };

            var knownJobs = PersistentStorage.Load<List<string>>(ControlJobsStorageKey);
            // Every known ID maps to its stored ControlJobData. Two identical strings in the
            // stored list would make ToDictionary throw.
            var jobData = knownJobs.ToDictionary(job => job, job => PersistentStorage.Load<ControlJobData>(job));
            var (acknowledge, confirmedJobs) = await SyncControlJobsWithToolAsync(jobData);
            switch (acknowledge)
            {
                // The tool's handler answered NotImplemented, so the host gets AckCode 1 and no
                // job list.
                case SynchronizationAcknowledge.NotImplemented:
                    {
                        reply.AckCode = 1;
                        await SendReplyAsync(reply);
                        break;
                    }

                case SynchronizationAcknowledge.Later:
                    {
                        // Later sends the reply marked through SetSyncLaterError, with no job
                        // list.
                        reply.SetSyncLaterError();
                        await SendReplyAsync(reply);
                        break;
                    }

                case SynchronizationAcknowledge.Ok:
                // The default branch treats any acknowledge value not listed above like Ok.
                default:
                    {
                        // A non-null list means the bulk handler ran and answered Ok, and that
                        // list is sent as is, even when it is empty. Null means no bulk handler is
                        // registered, and the stored jobs are checked one by one instead.
                        var confirmedJobList = confirmedJobs?.ToList();
                        if (confirmedJobList != null)
                        {
                            reply.Item = new JobManager_GetAllObjects_JmToTool_ReplyCtrlJobList { CtrlJob = confirmedJobList.ToArray() };
                            await SendReplyAsync(reply);
                        }
                        else
                        {
                            confirmedJobList = new List<JobManager_CtrlJobWithState_ToolToJm>();
                            foreach (var job in jobData)
                            {
                                var data = job.Value;
                                // A job is sent when the single-job handler confirms it or when no
                                // such handler exists. SyncControlJobWithToolAsync writes the
                                // handler's state into data, so the entry carries that state. The
                                // change is not saved back to storage here.
                                var confirmed = await SyncControlJobWithToolAsync(job.Key, data);
                                if (confirmed)
                                {
                                    var entry = new JobManager_CtrlJobWithState_ToolToJm
                                    {
                                        ID = job.Key,
                                        State = data.State.ToByte(),
                                        Autostart = data.AutoStart.ToByte(),
                                        Order = data.Order.ToByte(),
                                        CarrierInputSpec = data.Carriers.Select(c => new JobManager_Material { ID = c }).ToArray(),
                                        ProcessingCtrlSpec = data.ProcessJobs.ToXml(),
                                        MtrlOutSpecList = data.MaterialOutByCarrier.Select(s => new JobManager_MtrlOutSpec { SourceMap = s.SourceMap.ToXml(), DestinationMap = s.DestinationMap.ToXml() }).ToArray()
                                    };
                                    confirmedJobList.Add(entry);
                                }
                            }

                            reply.Item = new JobManager_GetAllObjects_JmToTool_ReplyCtrlJobList { CtrlJob = confirmedJobList.ToArray() };
                            await SendReplyAsync(reply);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Offers the stored jobs, with just their states, to the bulk handler. It returns (Ok,
        /// null) when no handler is registered, (acknowledge, null) when the handler did not answer
        /// Ok, and (Ok, entries) built from the handler's jobs otherwise.
        /// </summary>
        private async Task<(SynchronizationAcknowledge acknowledge, IEnumerable<JobManager_CtrlJobWithState_ToolToJm> jobs)> SyncControlJobsWithToolAsync(IReadOnlyDictionary<string, ControlJobData> jobs)
        {
            if (synchronizeControlJobsRegistration == null)
            {
                return (SynchronizationAcknowledge.Ok, default);
            }

            var request = new SynchronizeControlJobsRequest(jobs.ToDictionary(x => x.Key, x => new SynchronizeControlJobsData { State = x.Value.State }));
            // Called with CancellationToken.None, so the manager's own token source cannot cancel
            // it.
            var response = await synchronizeControlJobsRegistration(request, System.Threading.CancellationToken.None);
            if (response.Acknowledge != SynchronizationAcknowledge.Ok)
            {
                return (response.Acknowledge, default);
            }

            var result = new List<JobManager_CtrlJobWithState_ToolToJm>();
            // The result holds the jobs the handler returned, which need not match those offered.
            // Null carriers, process jobs or output specs leave the matching XML fields null.
            foreach (var job in response.ControlJobs)
            {
                var entry = new JobManager_CtrlJobWithState_ToolToJm
                {
                    ID = job.Key,
                    State = job.Value.State.ToByte(),
                    Autostart = job.Value.AutoStart.ToByte(),
                    Order = job.Value.Order.ToByte(),
                    CarrierInputSpec = job.Value.Carriers?.Select(c => new JobManager_Material { ID = c }).ToArray(),
                    ProcessingCtrlSpec = job.Value.ProcessJobs?.ToXml(),
                    MtrlOutSpecList = job.Value.MaterialOutByCarrier?.Select(s => new JobManager_MtrlOutSpec { SourceMap = s.SourceMap.ToXml(), DestinationMap = s.DestinationMap.ToXml() }).ToArray()
                };

                result.Add(entry);
            }

            return (SynchronizationAcknowledge.Ok, result);
        }

        /// <summary>
        /// Returns true when no single-job handler is registered and false when the handler
        /// refuses. Otherwise it returns true after taking the handler's state into data.
        /// </summary>
        private async Task<bool> SyncControlJobWithToolAsync(string jobIdentifier, ControlJobData data)
        {
            if (synchronizeControlJobRegistration == null)
            {
                return true;
            }

            var response = await synchronizeControlJobRegistration(new SynchronizeControlJobRequest(jobIdentifier, data.State), System.Threading.CancellationToken.None);
            if (!response.Acknowledge)
            {
                return false;
            }

            data.State = response.State;

            return true;
        }

        #endregion Control Job Synchronization (Helper methods)
    }
}
