/*
 * Implements the process job calls the tool makes and the process job half of synchronization.
 * Tool calls build XML requests with a fresh DATAID and await RequestAsync. They map IsSucceeded
 * and the reply's errors into response objects. Create, Dequeue and StateChange then refresh
 * PersistentStorage through UpdateProcessJobStateAsync, which keeps a ProcessJobData per job under
 * its ID and the ID list under ProcessJobsStorageKey. On a host GetAllObjects request for process
 * jobs, the stored data is offered to the tool's bulk or single-job sync handler, and the
 * confirmed jobs are sent back.
 */
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.JobManagement;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Notifications;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Requests;
using PRIDALIN.FabLink.API.Internal.Messages;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PRIDALIN.FabLink.API.Internal
{
    internal partial class JobManager
    {
        /// <summary>
        /// Storage key of the known process job ID list. Each job's ProcessJobData is saved under
        /// the job's ID.
        /// </summary>
        private const string ProcessJobsStorageKey = "ProcessJobs";
        /// <summary>
        /// Bulk and single-job sync handlers. When the bulk one is null the single-job path runs.
        /// When that one is null too, every stored job is confirmed as stored.
        /// </summary>
        private Func<SynchronizeProcessJobsRequest, CancellationToken, Task<SynchronizeProcessJobsResponse>> synchronizeProcessJobsRegistration;
        private Func<SynchronizeProcessJobRequest, CancellationToken, Task<SynchronizeProcessJobResponse>> synchronizeProcessJobRegistration;

        #region Request Reply

        /// <inheritdoc />
        async Task<ProcessJobCreateResponse> IProcessJobManager.CreateJobAsync(ProcessJobCreateRequestBase request, CancellationToken cancellationToken)
        {
            JobManager_PRJobMatType matType;
            var jobMaterialList = new JobManager_PRJobMaterialList();
            // The material type follows the request's concrete class. Carrier requests send Item0d
            // with carriers, and substrate requests send Item0e with substrates. Any other
            // subclass throws ArgumentException before anything is sent.
            if (request is CarrierJobCreateRequest carrierJobCreateRequest)
            {
                matType = JobManager_PRJobMatType.Item0d;
                jobMaterialList.Items = carrierJobCreateRequest.Carriers.ToXml();
            }
            else if (request is SubstrateJobCreateRequest substrateJobCreateRequest)
            {
                matType = JobManager_PRJobMatType.Item0e;
                jobMaterialList.Items = substrateJobCreateRequest.Substrates.ToXml();
            }
            else
            {
                throw new ArgumentException($"The type of job request ({request.GetType().FullName}) is not supported.");
            }

            var fromHost = new JobManager_PRJobCreate_ToolToJm_Request
            {
                DATAID = GetNextDataId(),
                PRJob = new JobManager_PRJob_ToolToJm
                {
                    ID = request.JobIdentifier,
                    RcpSpec = request.RecipeName,
                    RecMethod = request.RecipeMethod.ToByte(),
                    Autostart = request.AutoStart.ToByte(),
                    RecVariableList = request.RecipeParameters.ToXml(),
                    MatType = matType,
                    MaterialList = jobMaterialList
                }
            };

            var xmlResponse = await RequestAsync<JobManager_PRJobCreate_ToolToJm_Request, JobManager_PRJobCreate_ToolToJm_Reply>(fromHost, cancellationToken);
            var response = new ProcessJobCreateResponse(request.JobIdentifier, xmlResponse.IsSucceeded());
            xmlResponse.ErrorList.AddErrors(response.ErrorList);

            // The job is read back whether or not the tool accepted it. A job the tool does not
            // know fails that query, so it is removed from storage or never added.
            await UpdateProcessJobStateAsync(request.JobIdentifier, cancellationToken);

            return response;
        }

        /// <inheritdoc />
        async Task<DeleteProcessJobResponse> IProcessJobManager.DeleteJobAsync(DeleteProcessJobRequest request, CancellationToken cancellationToken)
        {
            // Delete sends a state change to Deleting with an empty error list, so no ErrorList
            // goes out, and stored data is not refreshed here.
            var stateChangeResult = await ChangeProcessJobStateAsync(request.JobIdentifier, (byte)ProcessJobState.Deleting, new System.Collections.Generic.List<Error>(), cancellationToken);

            var response = new DeleteProcessJobResponse(stateChangeResult.Acknowledge);
            stateChangeResult.ErrorList.ForEach(error => response.ErrorList.Add(error));

            return response;
        }

        /// <inheritdoc />
        async Task<ProcessJobDequeueResponse> IProcessJobManager.DequeueJobAsync(ProcessJobDequeueRequest request, CancellationToken cancellationToken)
        {
            var fromHost = new JobManager_PRJobDequeue_ToolToJm_Request
            {
                DATAID = GetNextDataId(),
                PRJobList = request.Jobs.Select(x => new JobManager_JobBase { ID = x }).ToArray()
            };

            var xmlResponse = await RequestAsync<JobManager_PRJobDequeue_ToolToJm_Request, JobManager_PRJobDequeue_ToolToJm_Reply>(fromHost, cancellationToken);

            // Acknowledge is true only when every returned job has a null or empty error list, and
            // an empty returned list counts as acknowledged. Example: jobs A with no errors and B
            // with one error give false. A is still refreshed below and B is not.
            var response = new ProcessJobDequeueResponse(xmlResponse.PRJobList.All(x => x.ErrorList == null || x.ErrorList.Length == 0));
            xmlResponse.PRJobList.ForEach(x =>
            {
                var jobResponse = new JobResponseItem(x.ID);
                x.ErrorList.AddErrors(jobResponse.ErrorCodes);
                response.Jobs.Add(jobResponse);
            });

            foreach (var job in response.Jobs.Where(x => x.ErrorCodes.Count == 0))
            {
                await UpdateProcessJobStateAsync(job.JobIdentifier, cancellationToken);
            }

            return response;
        }

        /// <inheritdoc />
        async Task<SetRecipeVariableResponse> IProcessJobManager.SetRecipeVariableAsync(SetRecipeVariableRequest request, CancellationToken cancellationToken)
        {
            var jobRecipeVariables = request.RecipeParameters.ToXml();
            var fromHost = new JobManager_PRJobSetRecipeVariable_ToolToJm_Request
            {
                DATAID = GetNextDataId(),
                PRJob = new JobManager_PRJobSetRecipeVariable_ToolToJm_RequestPRJob
                {
                    ID = request.JobIdentifier,
                    RecVariableList = jobRecipeVariables,
                }
            };

            var xmlResponse = await RequestAsync<JobManager_PRJobSetRecipeVariable_ToolToJm_Request, JobManager_PRJobSetRecipeVariable_ToolToJm_Reply>(fromHost, cancellationToken);
            // No refresh follows, so stored recipe parameters keep their old values until another
            // call reads the job back.
            var response = new SetRecipeVariableResponse(xmlResponse.IsSucceeded());
            xmlResponse.ErrorList.AddErrors(response.ErrorCodes);

            return response;
        }

        /// <inheritdoc />
        async Task<GetProcessJobResponseBase> IProcessJobManager.GetJobAsync(string identifier, CancellationToken cancellationToken)
        {
            var xmlRequest = new JobManager_PRJobsInfo_ToolToJm_Request
            {
                DATAID = GetNextDataId(),
                PRJobList = new[]
                {
                    new JobManager_JobBase
                    {
                        ID = identifier
                    }
                }
            };

            var xmlResponse = await RequestAsync<JobManager_PRJobsInfo_ToolToJm_Request, JobManager_PRJobsInfo_ToolToJm_Reply>(xmlRequest, cancellationToken);
            // Anything other than exactly one entry in the reply is a failure with no errors
            // attached. The entry's ID is not compared with the requested one.
            if (xmlResponse.PRJobList == null || xmlResponse.PRJobList.Length != 1)
            {
                return new GetProcessJobResponseBase(false);
            }

            var job = xmlResponse.PRJobList.Single();
            // An entry carrying errors fails, with those errors copied into the response.
            if (job.ErrorList is not null && job.ErrorList.Any())
            {
                var failResponse = new GetProcessJobResponseBase(false);
                job.ErrorList.AddErrors(failResponse.ErrorList);

                return failResponse;
            }

            // Item0d gives a carrier job response and every other MatType a substrate job
            // response. UpdateProcessJobStateAsync relies on this split when it chooses which
            // material to store.
            if (job.MatType == JobManager_PRJobMatType.Item0d)
            {
                var carrierResponse = new GetCarrierJobResponse(job.ID, job.State.ToJobState(), job.RecMethod.ToRecipeMethod(), job.AutoStart.ToBool(), job.RcpSpec);
                carrierResponse.Carriers.AddFromXml(job.MaterialList.Items);
                carrierResponse.RecipeParameters.AddFromXml(job.RecVariableList);

                return carrierResponse;
            }

            var substrateResponse = new GetSubstrateJobResponse(job.ID, job.State.ToJobState(), job.RecMethod.ToRecipeMethod(), job.AutoStart.ToBool(), job.RcpSpec);
            substrateResponse.Substrates.AddFromXml(job.MaterialList.Items);
            substrateResponse.RecipeParameters.AddFromXml(job.RecVariableList);

            return substrateResponse;
        }

        /// <inheritdoc />
        async Task<GetProcessJobsResponse> IProcessJobManager.GetAllJobsAsync(CancellationToken cancellationToken)
        {
            // The request lists no job IDs, and every job in the reply is returned, with the same
            // carrier and substrate split as GetJobAsync.
            var xmlRequest = new JobManager_PRJobsInfo_ToolToJm_Request
            {
                DATAID = GetNextDataId(),
                PRJobList = new JobManager_JobBase[0]
            };

            var xmlReply = await RequestAsync<JobManager_PRJobsInfo_ToolToJm_Request, JobManager_PRJobsInfo_ToolToJm_Reply>(xmlRequest, cancellationToken);
            var response = new GetProcessJobsResponse();
            // A reply without a job list (the tool holds no process jobs) gives an empty result.
            foreach (var job in xmlReply.PRJobList ?? new JobManager_PRJobsInfo_ToolToJm_ReplyPRJob[0])
            {
                if (job.MatType == JobManager_PRJobMatType.Item0d)
                {
                    var carrierResponse = new GetCarrierJobResponse(job.ID, job.State.ToJobState(), job.RecMethod.ToRecipeMethod(), job.AutoStart.ToBool(), job.RcpSpec);
                    carrierResponse.Carriers.AddFromXml(job.MaterialList.Items);
                    carrierResponse.RecipeParameters.AddFromXml(job.RecVariableList);
                    response.Jobs.Add(carrierResponse);
                }
                else
                {
                    var substrateResponse = new GetSubstrateJobResponse(job.ID, job.State.ToJobState(), job.RecMethod.ToRecipeMethod(), job.AutoStart.ToBool(), job.RcpSpec);
                    substrateResponse.Substrates.AddFromXml(job.MaterialList.Items);
                    substrateResponse.RecipeParameters.AddFromXml(job.RecVariableList);
                    response.Jobs.Add(substrateResponse);
                }
            }

            return response;
        }

        /// <inheritdoc />
        async Task<ProcessJobStateChangeResult> IProcessJobManager.StateChangeAsync(ProcessJobStateChangeArguments arguments, CancellationToken cancellationToken)
        {
            // The state change result is returned as is, but the refresh runs either way. The call
            // therefore takes at least one second even when the tool refuses.
            var jobStateChangeResult = await ChangeProcessJobStateAsync(arguments.JobIdentifier, (byte)arguments.State, arguments.ErrorList, cancellationToken);
            await UpdateProcessJobStateAsync(arguments.JobIdentifier, cancellationToken);

            return jobStateChangeResult;
        }

        #endregion Request Reply

        #region Process Job Synchronization

        /// <inheritdoc />
        void IProcessJobManager.RegisterSynchronizeJobs(Func<SynchronizeProcessJobsRequest, System.Threading.CancellationToken, Task<SynchronizeProcessJobsResponse>> handler)
        {
            this.synchronizeProcessJobsRegistration = handler;
        }

        /// <inheritdoc />
        void IProcessJobManager.RegisterSynchronizeJob(Func<SynchronizeProcessJobRequest, System.Threading.CancellationToken, Task<SynchronizeProcessJobResponse>> handler)
        {
            this.synchronizeProcessJobRegistration = handler;
        }

        /// <summary>
        /// Sends a StateChange for a process job. ErrorList is set only when errorList has entries
        /// and is left null otherwise. The result holds IsSucceeded and the reply's errors, and
        /// storage is not touched.
        /// </summary>
        private async Task<ProcessJobStateChangeResult> ChangeProcessJobStateAsync(string processJobIdentifier, byte newState, System.Collections.Generic.IList<Error> errorList, CancellationToken cancellationToken)
        {
            var fromHost = new JobManager_StateChange_ToolToJm_Request
            {
                DATAID = GetNextDataId(),
                Name = JobManager_StateChange_RequestBaseName.StateChange,
                Object = new JobManager_StateChangeObject
                {
                    ID = processJobIdentifier,
                    ToState = newState,
                    Type = JobManager_ObjectType.ProcessJob,
                    ErrorList = errorList.Any() ? errorList.Select(error => new ReplyErrorListError { Code = error.Code, Text = error.Text }).ToArray() : null
                }
            };

            var xmlResponse = await RequestAsync<JobManager_StateChange_ToolToJm_Request, JobManager_StateChange_ToolToJm_Reply>(fromHost, cancellationToken);

            var response = new ProcessJobStateChangeResult(xmlResponse.IsSucceeded());
            xmlResponse.ErrorList.AddErrors(response.ErrorList);

            return response;
        }

        /// <summary>
        /// Mirrors one process job into PersistentStorage in the same way as the control job
        /// version. After the wait it queries the job through GetJobAsync. On success it adds the
        /// ID, compared with Gem300ObjectIdComparer, and saves a fresh ProcessJobData under it. On
        /// failure it removes both the list entry and the stored data. The ID list is saved on both
        /// paths, and a cancelled token stops the method during the wait.
        /// </summary>
        private async Task UpdateProcessJobStateAsync(string jobIdentifier, CancellationToken cancellationToken)
        {
            // Wait some time, since we don't know when the job job has been finished processing on the tool.
            await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);

            var response = await ((IProcessJobManager)this).GetJobAsync(jobIdentifier, cancellationToken);

            var knownJobs = PersistentStorage.Load<System.Collections.Generic.List<string>>(ProcessJobsStorageKey);
            if (response.Acknowledge)
            {
                if (!knownJobs.Contains(jobIdentifier, HostCommunicationClientExtensions.Gem300ObjectIdComparer))
                {
                    knownJobs.Add(jobIdentifier);
                }

                var toolState = new ProcessJobData
                {
                    State = response.State,
                    AutoStart = response.AutoStart,
                    RecipeMethod = response.RecipeMethod,
                    RecipeName = response.RecipeName
                };

                // Recipe parameters are stored as a name-to-value map, so a later parameter with
                // the same name overwrites an earlier one.
                response.RecipeParameters.ForEach(p => toolState.RecipeParameters[p.Name] = p.Value);

                // Only the field matching the response subclass is filled: Carriers for a carrier
                // job, Substrates for a substrate job.
                if (response is GetCarrierJobResponse carrierJobResponse)
                {
                    toolState.Carriers = new SerializableDictionary<string, System.Collections.Generic.List<string>>();
                    carrierJobResponse.Carriers.ForEach(c =>
                    {
                        toolState.Carriers.Add(c.CarrierIdentifier, c.SlotIdentifiers.ToList());
                    });
                }
                if (response is GetSubstrateJobResponse substrateResponse)
                {
                    toolState.Substrates = substrateResponse.Substrates.ToList();
                }

                PersistentStorage.Save(jobIdentifier, toolState);
            }
            else
            {
                knownJobs.RemoveAll(x => HostCommunicationClientExtensions.Gem300ObjectIdComparer.Equals(jobIdentifier, x));

                PersistentStorage.Remove<ProcessJobData>(jobIdentifier);
            }

            PersistentStorage.Save(ProcessJobsStorageKey, knownJobs);
        }

        /// <summary>
        /// Answers a GetAllObjects request for process jobs with the same three outcomes as the
        /// control job version. The host gets AckCode 1 when the bulk handler returns
        /// NotImplemented, a sync-later error for Later, and a job list otherwise.
        /// </summary>
        private async Task SynchronizeProcessJobsAsync(RequestReplyBase request)
        {
            var reply = new JobManager_GetAllObjects_JmToTool_Reply { DATAID = request.DATAID, AckCode = 0 };

            var knownJobs = PersistentStorage.Load<System.Collections.Generic.List<string>>(ProcessJobsStorageKey);
            var jobData = knownJobs.ToDictionary(job => job, job => PersistentStorage.Load<ProcessJobData>(job));
            var (acknowledge, confirmedJobs) = await SyncProcessJobsWithToolAsync(jobData);
            switch (acknowledge)
            {
                case SynchronizationAcknowledge.NotImplemented:
                    {
                        reply.AckCode = 1;
                        await SendReplyAsync(reply);
                        break;
                    }

                case SynchronizationAcknowledge.Later:
                    {
                        reply.SetSyncLaterError();
                        await SendReplyAsync(reply);
                        break;
                    }

                case SynchronizationAcknowledge.Ok:
                default:
                    {
                        // A non-null list is the bulk handler's own answer and is sent as is. Null
                        // means there is no bulk handler, and the overload below builds the list
                        // job by job.
                        var confirmedJobList = confirmedJobs?.ToList();
                        if (confirmedJobList != null)
                        {
                            reply.Item = new JobManager_GetAllObjects_JmToTool_ReplyPRJobList { PRJob = confirmedJobList.ToArray() };
                            await SendReplyAsync(reply);
                        }
                        else
                        {
                            await SynchronizeProcessJobsAsync(jobData, reply);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Builds the reply from the stored jobs. It asks the single-job handler to confirm each
        /// one in dictionary order and sends only confirmed jobs, with any data the handler
        /// updated.
        /// </summary>
        private async Task SynchronizeProcessJobsAsync(System.Collections.Generic.Dictionary<string, ProcessJobData> knownJobs, JobManager_GetAllObjects_JmToTool_Reply reply)
        {
            var confirmedJobs = new System.Collections.Generic.List<JobManager_PRJobWithState>();
            foreach (var job in knownJobs)
            {
                var data = job.Value;
                var confirmed = await SyncProcessJobWithToolAsync(job.Key, data);
                if (confirmed)
                {
                    var entry = new JobManager_PRJobWithState
                    {
                        ID = job.Key,
                        State = data.State.ToByte(),
                        Autostart = data.AutoStart.ToByte(),
                        RecMethod = data.RecipeMethod.ToByte(),
                        RecVariableList = data.RecipeParameters.ToRecipeVariablesXml(),
                        RcpSpec = data.RecipeName
                    };
                    // The material type comes from which list is filled: carriers give Item0d and
                    // substrates give Item0e. When both are filled, the substrate branch runs last
                    // and wins. With neither, MatType and MaterialList keep their defaults.
                    if (data.Carriers?.Count > 0)
                    {
                        entry.MatType = JobManager_PRJobMatType.Item0d;
                        entry.MaterialList = new JobManager_PRJobMaterialList { Items = data.Carriers.ToCarrierSlotsXml() };
                    }

                    if (data.Substrates?.Count > 0)
                    {
                        entry.MatType = JobManager_PRJobMatType.Item0e;
                        entry.MaterialList = new JobManager_PRJobMaterialList { Items = data.Substrates.ToXml() };
                    }

                    confirmedJobs.Add(entry);
                }
            }

            reply.Item = new JobManager_GetAllObjects_JmToTool_ReplyPRJobList { PRJob = confirmedJobs.ToArray() };
            await SendReplyAsync(reply);
        }

        /// <summary>
        /// Offers the stored process jobs to the bulk handler with all their stored fields. It
        /// returns (Ok, null) without a handler, (acknowledge, null) when the handler did not
        /// answer Ok, and (Ok, entries) from the handler's own job set otherwise.
        /// </summary>
        private async Task<(SynchronizationAcknowledge acknowledge, System.Collections.Generic.IEnumerable<JobManager_PRJobWithState> jobs)> SyncProcessJobsWithToolAsync(System.Collections.Generic.IReadOnlyDictionary<string, ProcessJobData> jobs)
        {
            if (synchronizeProcessJobsRegistration == null)
            {
                return (SynchronizationAcknowledge.Ok, default);
            }

            // RecipeParameters and Carriers are passed as Select sequences over the stored data,
            // so they are built only when the handler enumerates them. Each carrier becomes a
            // CarrierSlotList from its slot list.
            var request = new SynchronizeProcessJobsRequest(jobs.ToDictionary(x => x.Key, x => new SynchronizeProcessJobsData
            {
                State = x.Value.State,
                AutoStart = x.Value.AutoStart,
                RecipeMethod = x.Value.RecipeMethod,
                RecipeName = x.Value.RecipeName,
                RecipeParameters = x.Value.RecipeParameters.Select(p => new RecipeParameter(p.Key, p.Value)),
                Carriers = x.Value.Carriers?.Select(c =>
                {
                    var carrierSlotList = new CarrierSlotList(c.Key);
                    c.Value.ForEach(s => carrierSlotList.SlotIdentifiers.Add(s));

                    return carrierSlotList;
                }),
                Substrates = x.Value.Substrates
            }));
            // Called with CancellationToken.None, so the manager's token source cannot cancel it.
            var response = await synchronizeProcessJobsRegistration(request, System.Threading.CancellationToken.None);
            if (response.Acknowledge != SynchronizationAcknowledge.Ok)
            {
                return (response.Acknowledge, default);
            }

            var result = new System.Collections.Generic.List<JobManager_PRJobWithState>();
            foreach (var job in response.ProcessJobs)
            {
                var entry = new JobManager_PRJobWithState
                {
                    ID = job.Key,
                    State = job.Value.State.ToByte(),
                    Autostart = job.Value.AutoStart.ToByte(),
                    RecMethod = job.Value.RecipeMethod.ToByte(),
                    RecVariableList = job.Value.RecipeParameters.ToXml(),
                    RcpSpec = job.Value.RecipeName
                };
                // The same rule applies as for stored jobs: substrates override carriers when both
                // are present. Count() enumerates each sequence to test it.
                if (job.Value.Carriers?.Count() > 0)
                {
                    entry.MatType = JobManager_PRJobMatType.Item0d;
                    entry.MaterialList = new JobManager_PRJobMaterialList { Items = job.Value.Carriers.ToXml() };
                }

                if (job.Value.Substrates?.Count() > 0)
                {
                    entry.MatType = JobManager_PRJobMatType.Item0e;
                    entry.MaterialList = new JobManager_PRJobMaterialList { Items = job.Value.Substrates.ToXml() };
                }

                result.Add(entry);
            }

            return (SynchronizationAcknowledge.Ok, result);
        }

        /// <summary>
        /// Returns true without a handler and false when the handler refuses. Otherwise it returns
        /// true after copying the handler's answer into data.
        /// </summary>
        private async Task<bool> SyncProcessJobWithToolAsync(string jobIdentifier, ProcessJobData data)
        {
            if (synchronizeProcessJobRegistration == null)
            {
                return true;
            }

            var response = await synchronizeProcessJobRegistration(new SynchronizeProcessJobRequest(jobIdentifier, data.State, data.AutoStart, data.RecipeMethod, data.RecipeName, data.RecipeParameters.Select(x => new RecipeParameter(x.Key, x.Value)), data.Carriers?.Select(c =>
            {
                var carrierSlotList = new CarrierSlotList(c.Key);
                c.Value.ForEach(s => carrierSlotList.SlotIdentifiers.Add(s));

                return carrierSlotList;
            }), data.Substrates), System.Threading.CancellationToken.None);
            if (!response.Acknowledge)
            {
                return false;
            }

            // State, AutoStart, recipe method and recipe name are replaced outright.
            data.State = response.State;
            data.AutoStart = response.AutoStart;
            data.RecipeMethod = response.RecipeMethod;
            data.RecipeName = response.RecipeName;
            // Recipe parameters are merged. Returned names overwrite stored values, and stored
            // names the handler left out remain.
            response.RecipeParameters.ForEach(p => data.RecipeParameters[p.Name] = p.Value);
            // Carriers and substrates are replaced only when the handler returns a non-empty list,
            // and a null or empty list keeps the stored material. None of these changes to data is
            // saved to storage here.
            if (response.Carriers != null && response.Carriers.Any())
            {
                data.Carriers = new SerializableDictionary<string, System.Collections.Generic.List<string>>();
                response.Carriers.ForEach(c => data.Carriers.Add(c.CarrierIdentifier, c.SlotIdentifiers.ToList()));
            }

            if (response.Substrates != null && response.Substrates.Any())
            {
                data.Substrates = response.Substrates.ToList();
            }

            return true;
        }

        #endregion Process Job Synchronization

        #region Process Job (Helper Methods)

        /// <inheritdoc />
        void IProcessJobServices.RegisterCreate(Func<ProcessJobCreateRequestBase, System.Threading.CancellationToken, Task<ProcessJobCreateResponse>> handler)
        {
            this.createRegistration = handler;
        }

        /// <inheritdoc />
        void IProcessJobServices.RegisterCommand(Func<ProcessJobCommandRequest, System.Threading.CancellationToken, Task<ProcessJobCommandResponse>> handler)
        {
            this.commandRegistration = handler;
        }

        /// <inheritdoc />
        void IProcessJobServices.RegisterDequeue(Func<ProcessJobDequeueRequest, System.Threading.CancellationToken, Task<ProcessJobDequeueResponse>> handler)
        {
            this.dequeueRegistration = handler;
        }

        /// <inheritdoc />
        void IProcessJobServices.RegisterSetRecipeVariable(Func<SetRecipeVariableRequest, System.Threading.CancellationToken, Task<SetRecipeVariableResponse>> handler)
        {
            this.setRecipeVariableRegistration = handler;
        }

        /// <inheritdoc />
        void IProcessJobServices.RegisterSetStartMethod(Func<SetStartMethodRequest, System.Threading.CancellationToken, Task<SetStartMethodResponse>> handler)
        {
            this.setStartMethodRegistration = handler;
        }

        /// <inheritdoc />
        void IProcessJobServices.RegisterSetMaterialOrder(Func<SetMaterialOrderRequest, System.Threading.CancellationToken, Task<SetMaterialOrderResponse>> handler)
        {
            this.setMaterialOrderRegistration = handler;
        }

        /// <summary>
        /// Forwards to the manager's StateChangeAsync, so a state change through the services
        /// interface also refreshes storage.
        /// </summary>
        Task<ProcessJobStateChangeResult> IProcessJobServices.StateChangeAsync(ProcessJobStateChangeArguments arguments, CancellationToken cancellationToken)
        {
            return ((IProcessJobManager)this).StateChangeAsync(arguments, cancellationToken);
        }

        #endregion Process Job (Helper Methods)
    }
}
