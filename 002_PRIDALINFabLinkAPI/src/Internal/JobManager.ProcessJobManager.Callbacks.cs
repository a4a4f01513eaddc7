/*
 * Turns process job requests from the host into calls on the tool's registered handlers. Every
 * handler keeps one order. It answers not implemented when its handler is null, builds the request
 * from the XML, and awaits the handler with the manager's token. It then sends the reply with
 * AckCode 0 or 1 and the handler's errors, and only after that refreshes stored job data through
 * UpdateProcessJobStateAsync. Refreshes run only on acknowledge, and for list requests only for
 * jobs returned without errors. Setting the material order refreshes nothing.
 */
using PRIDALIN.FabLink.API.GEM300.JobManagement;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Requests;
using PRIDALIN.FabLink.API.Internal.Messages;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PRIDALIN.FabLink.API.Internal
{
    internal partial class JobManager
    {
        /// <summary>
        /// Process job handlers registered through IProcessJobServices. A null field means the
        /// matching host request is answered as not implemented.
        /// </summary>
        private Func<ProcessJobCreateRequestBase, System.Threading.CancellationToken, Task<ProcessJobCreateResponse>> createRegistration;
        private Func<ProcessJobCommandRequest, System.Threading.CancellationToken, Task<ProcessJobCommandResponse>> commandRegistration;
        private Func<ProcessJobDequeueRequest, System.Threading.CancellationToken, Task<ProcessJobDequeueResponse>> dequeueRegistration;
        private Func<SetRecipeVariableRequest, System.Threading.CancellationToken, Task<SetRecipeVariableResponse>> setRecipeVariableRegistration;
        private Func<SetStartMethodRequest, System.Threading.CancellationToken, Task<SetStartMethodResponse>> setStartMethodRegistration;
        private Func<SetMaterialOrderRequest, System.Threading.CancellationToken, Task<SetMaterialOrderResponse>> setMaterialOrderRegistration;

        private async Task ProcessJobCreateFromHostAsync(JobManager_PRJobCreate_JmToTool_Request xmlRequest)
        {
            if (createRegistration == null)
            {
                await SendReplyAsync(new JobManager_PRJobCreate_JmToTool_Reply().NotImplemented(xmlRequest.Name.ToString(), xmlRequest.DATAID));
                return;
            }

            // MatType Item0d builds a carrier job request and every other value builds a substrate
            // job request, the same split CreateJobAsync uses when sending jobs the other way.
            var request = xmlRequest.PRJob.MatType == JobManager_PRJobMatType.Item0d ? xmlRequest.CarrierToTool() : (ProcessJobCreateRequestBase)xmlRequest.SubstrateToTool();
            var response = await createRegistration(request, this.cancellationTokenSource.Token);

            // Unlike the control job create reply, the error array here is sent even when it is
            // empty.
            var xmlResponse = new JobManager_PRJobCreate_JmToTool_Reply
            {
                DATAID = xmlRequest.DATAID,
                AckCode = (byte)(response.Acknowledge ? 0 : 1),
                ErrorList = response.ErrorList.Select(x => new ReplyErrorListError { Code = x.Code, Text = x.Text }).ToArray()
            };
            await SendReplyAsync(xmlResponse);

            if (response.Acknowledge)
            {
                await UpdateProcessJobStateAsync(request.JobIdentifier, this.cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// SimplePRJobCreate shares the create handler with PRJobCreate. Its reply adds the job ID
        /// the handler returns.
        /// </summary>
        private async Task ProcessSimpleJobCreateFromHostAsync(JobManager_SimplePRJobCreate_JmToTool_Request xmlRequest)
        {
            if (createRegistration == null)
            {
                await SendReplyAsync(new JobManager_SimplePRJobCreate_JmToTool_Reply().NotImplemented(xmlRequest.Name.ToString(), xmlRequest.DATAID));
                return;
            }

            var request = xmlRequest.PRJob.MatType == JobManager_PRJobMatType.Item0d ? xmlRequest.CarrierToTool() : (ProcessJobCreateRequestBase)xmlRequest.SubstrateToTool();
            var response = await createRegistration(request, this.cancellationTokenSource.Token);

            var xmlResponse = new JobManager_SimplePRJobCreate_JmToTool_Reply
            {
                DATAID = xmlRequest.DATAID,
                AckCode = (byte)(response.Acknowledge ? 0 : 1)
            };

            // With errors the reply carries only them. Otherwise it carries PRJobId from the
            // response, which may be blank.
            if (response.ErrorList.Any())
            {
                xmlResponse.ErrorList = response.ErrorList.Select(x => new ReplyErrorListError { Code = x.Code, Text = x.Text }).ToArray();
            }
            else
            {
                xmlResponse.PRJob = new JobManager_SimplePRJobCreate_JmToTool_ReplyPRJob { PRJobId = response.JobIdentifier };
            }

            await SendReplyAsync(xmlResponse);

            if (response.Acknowledge)
            {
                // The handler may assign the job ID, and a blank returned ID falls back to the one
                // in the request. Example: request ID "A" and returned ID "" refresh "A", while a
                // returned ID "B" refreshes "B".
                await UpdateProcessJobStateAsync(string.IsNullOrWhiteSpace(response.JobIdentifier) ? request.JobIdentifier : response.JobIdentifier, this.cancellationTokenSource.Token);
            }
        }

        private async Task ProcessJobCommandFromHostAsync(JobManager_PRJobCommand_JmToTool_Request xmlRequest)
        {
            if (commandRegistration == null)
            {
                await SendReplyAsync(new JobManager_PRJobCommand_JmToTool_Reply().NotImplemented(xmlRequest.Name.ToString(), xmlRequest.DATAID));
                return;
            }

            var job = xmlRequest.PRJob;
            // The command byte is converted with ToJobCommand before the handler sees it.
            var jobCommand = job.PRCmd.ToJobCommand();
            var request = new ProcessJobCommandRequest(job.ID, jobCommand);
            var response = await commandRegistration(request, this.cancellationTokenSource.Token);

            var errorList = response.ErrorList.Select(error => new ReplyErrorListError { Code = error.Code, Text = error.Text }).ToArray();

            var xmlResponse = new JobManager_PRJobCommand_JmToTool_Reply
            {
                DATAID = xmlRequest.DATAID,
                AckCode = (byte)(response.Acknowledge ? 0 : 1),
                ErrorList = errorList
            };
            await SendReplyAsync(xmlResponse);
            if (!response.Acknowledge)
            {
                return;
            }

            await UpdateProcessJobStateAsync(request.JobIdentifier, this.cancellationTokenSource.Token);
        }

        private async Task ProcessJobDequeueFromHostAsync(JobManager_PRJobDequeue_JmToTool_Request xmlRequest)
        {
            if (dequeueRegistration == null)
            {
                await SendReplyAsync(new JobManager_PRJobDequeue_JmToTool_Reply().NotImplemented(xmlRequest.Name.ToString(), xmlRequest.DATAID));
                return;
            }

            // One request lists every job the host named. The reply holds one entry per job the
            // handler returned, each with its own errors, or null when it has none.
            var request = new ProcessJobDequeueRequest();
            foreach (var job in xmlRequest.PRJobList)
            {
                request.Jobs.Add(job.ID);
            }

            var response = await dequeueRegistration(request, this.cancellationTokenSource.Token);

            var xmlResponse = new JobManager_PRJobDequeue_JmToTool_Reply
            {
                DATAID = xmlRequest.DATAID,
                AckCode = (byte)(response.Acknowledge ? 0 : 1),
                PRJobList = response.Jobs.Select(job => new JobManager_JobIdWithErrorList
                {
                    ID = job.JobIdentifier,
                    ErrorList = job.ErrorCodes.Any() ? job.ErrorCodes.Select(error => new ReplyErrorListError { Code = error.Code, Text = error.Text }).ToArray() : null
                })
                    .ToArray()
            };
            await SendReplyAsync(xmlResponse);

            if (!response.Acknowledge)
            {
                return;
            }

            // Only jobs with no errors are refreshed, one after another, each with its own
            // one-second wait. Three clean jobs take at least three seconds before this task ends.
            foreach (var job in response.Jobs.Where(x => x.ErrorCodes.Count == 0))
            {
                await UpdateProcessJobStateAsync(job.JobIdentifier, this.cancellationTokenSource.Token);
            }
        }

        private async Task ProcessJobSetRecipeVariableFromHostAsync(JobManager_PRJobSetRecipeVariable_JmToTool_Request xmlRequest)
        {
            if (setRecipeVariableRegistration == null)
            {
                var notImplementedResponse = new JobManager_PRJobSetRecipeVariable_JmToTool_Reply().NotImplemented(xmlRequest.Name.ToString(), xmlRequest.DATAID);
                await SendReplyAsync(notImplementedResponse);
                return;
            }

            var request = new SetRecipeVariableRequest(xmlRequest.PRJob.ID);
            // Each recipe variable becomes a RecipeParameter with its name and value as sent.
            foreach (var recVar in xmlRequest.PRJob.RecVariableList)
            {
                request.RecipeParameters.Add(new GEM300.Common.RecipeParameter(recVar.Name, recVar.Value));
            }

            var response = await setRecipeVariableRegistration(request, this.cancellationTokenSource.Token);

            var xmlResponse = new JobManager_PRJobSetRecipeVariable_JmToTool_Reply
            {
                DATAID = xmlRequest.DATAID,
                AckCode = (byte)(response.Acknowledge ? 0 : 1),
                ErrorList = response.ErrorCodes.Select(error => new ReplyErrorListError { Code = error.Code, Text = error.Text }).ToArray()
            };
            await SendReplyAsync(xmlResponse);

            if (!response.Acknowledge)
            {
                return;
            }

            await UpdateProcessJobStateAsync(request.JobIdentifier, this.cancellationTokenSource.Token);
        }

        /// <summary>
        /// Sets the material order, casting the host's value straight to JobMaterialOrder. The
        /// reply echoes the requested value only on acknowledge. No job is refreshed, since the
        /// request names none.
        /// </summary>
        private async Task ProcessJobSetMaterialOrderFromHostAsync(JobManager_PRJobSetMtrlOrder_JmToTool_Request xmlRequest)
        {
            if (setMaterialOrderRegistration == null)
            {
                await SendReplyAsync(new JobManager_PRJobSetMtrlOrder_JmToTool_Reply().NotImplemented(xmlRequest.Name.ToString(), xmlRequest.DATAID));
                return;
            }

            var request = new SetMaterialOrderRequest((JobMaterialOrder)xmlRequest.MtrlOrder.Value);
            var response = await setMaterialOrderRegistration(request, this.cancellationTokenSource.Token);

            var xmlResponse = new JobManager_PRJobSetMtrlOrder_JmToTool_Reply
            {
                AckCode = (byte)(response.Acknowledge ? 0 : 1),
                DATAID = xmlRequest.DATAID,
                MtrlOrder = response.Acknowledge
                    ? new JobManager_PRJobSetMtrlOrder_JmToTool_ReplyMtrlOrder
                    {
                        Value = xmlRequest.MtrlOrder.Value
                    }
                    : null
            };

            await SendReplyAsync(xmlResponse);
        }

        private async Task ProcessJobSetStartMethodFromHostAsync(JobManager_PRJobSetStartMethod_JmToTool_Request xmlRequest)
        {
            if (setStartMethodRegistration == null)
            {
                await SendReplyAsync(new JobManager_PRJobSetStartMethod_JmToTool_Reply().NotImplemented(xmlRequest.Name.ToString(), xmlRequest.DATAID));
                return;
            }

            // The Autostart value applies to every job listed.
            var request = new SetStartMethodRequest(xmlRequest.PRJobList.Autostart);
            foreach (var jobId in xmlRequest.PRJobList.PRJob)
            {
                request.JobIdentifiers.Add(jobId.ID);
            }

            var response = await setStartMethodRegistration(request, this.cancellationTokenSource.Token);

            var xmlResponse = new JobManager_PRJobSetStartMethod_JmToTool_Reply
            {
                DATAID = xmlRequest.DATAID,
                AckCode = (byte)(response.Acknowledge ? 0 : 1),
                PRJobList = response.Jobs.Select(job => new JobManager_JobIdWithErrorList
                {
                    ID = job.JobIdentifier,
                    ErrorList = job.ErrorCodes.Any() ? job.ErrorCodes.Select(error => new ReplyErrorListError { Code = error.Code, Text = error.Text }).ToArray() : null
                })
                    .ToArray()
            };
            await SendReplyAsync(xmlResponse);

            if (!response.Acknowledge)
            {
                return;
            }

            foreach (var job in response.Jobs.Where(x => x.ErrorCodes.Count == 0))
            {
                await UpdateProcessJobStateAsync(job.JobIdentifier, this.cancellationTokenSource.Token);
            }
        }
    }
}
