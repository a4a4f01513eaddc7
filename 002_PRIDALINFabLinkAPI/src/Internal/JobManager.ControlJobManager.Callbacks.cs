/*
 * Turns control job requests from the host into calls on handlers the tool has registered. It then
 * sends the reply and refreshes the stored copy of the job. Each Register method stores one
 * delegate in a field, and a later call replaces the earlier one. CtrlJobCreate goes through
 * ControlJobCreateFromHostAsync. Every CtrlJobCommand goes through ControlJobCommandFromHostAsync,
 * which picks one per-command helper and turns a missing handler into a not-supported reply. On
 * every path the reply is sent before UpdateControlJobStateAsync runs, so the host is not held up
 * by that method's wait and job query.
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
        /// Handlers set through the IControlJobServices registration methods. Each stays null until
        /// registered, and that null is what the FromHost helpers test before answering not
        /// implemented or not supported. All of them are called with the token of this manager's
        /// own cancellationTokenSource rather than a per-request token.
        /// </summary>
        private Func<ControlJobCreateRequest, System.Threading.CancellationToken, Task<ControlJobCreateResponse>> createControlJobRegistration;
        private Func<ControlJobStartRequest, System.Threading.CancellationToken, Task<ControlJobStartResponse>> controlJobStartRegistration;
        private Func<ControlJobPauseRequest, System.Threading.CancellationToken, Task<ControlJobPauseResponse>> controlJobPauseRegistration;
        private Func<ControlJobResumeRequest, System.Threading.CancellationToken, Task<ControlJobResumeResponse>> controlJobResumeRegistration;
        private Func<ControlJobCancelRequest, System.Threading.CancellationToken, Task<ControlJobCancelResponse>> controlJobCancelRegistration;
        private Func<ControlJobDeselectRequest, System.Threading.CancellationToken, Task<ControlJobDeselectResponse>> controlJobDeselectRegistration;
        private Func<ControlJobStopRequest, System.Threading.CancellationToken, Task<ControlJobStopResponse>> controlJobStopRegistration;
        private Func<ControlJobAbortRequest, System.Threading.CancellationToken, Task<ControlJobAbortResponse>> controlJobAbortRegistration;
        private Func<ControlJobHeadOfQueueRequest, System.Threading.CancellationToken, Task<ControlJobHeadOfQueueResponse>> headOfQueueRegistration;

        #region Control Job

        /// <inheritdoc />
        void IControlJobServices.RegisterCreate(Func<ControlJobCreateRequest, System.Threading.CancellationToken, Task<ControlJobCreateResponse>> handler)
        {
            // A second registration replaces the first, and registering null makes create requests
            // be answered as not implemented again.
            this.createControlJobRegistration = handler;
        }

        /// <inheritdoc />
        void IControlJobServices.RegisterStart(Func<ControlJobStartRequest, System.Threading.CancellationToken, Task<ControlJobStartResponse>> handler)
        {
            this.controlJobStartRegistration = handler;
        }

        /// <inheritdoc />
        void IControlJobServices.RegisterPause(Func<ControlJobPauseRequest, System.Threading.CancellationToken, Task<ControlJobPauseResponse>> handler)
        {
            this.controlJobPauseRegistration = handler;
        }

        /// <inheritdoc />
        void IControlJobServices.RegisterResume(Func<ControlJobResumeRequest, System.Threading.CancellationToken, Task<ControlJobResumeResponse>> handler)
        {
            this.controlJobResumeRegistration = handler;
        }

        /// <inheritdoc />
        void IControlJobServices.RegisterCancel(Func<ControlJobCancelRequest, System.Threading.CancellationToken, Task<ControlJobCancelResponse>> handler)
        {
            this.controlJobCancelRegistration = handler;
        }

        /// <inheritdoc />
        void IControlJobServices.RegisterDeselect(Func<ControlJobDeselectRequest, System.Threading.CancellationToken, Task<ControlJobDeselectResponse>> handler)
        {
            this.controlJobDeselectRegistration = handler;
        }

        /// <inheritdoc />
        void IControlJobServices.RegisterStop(Func<ControlJobStopRequest, System.Threading.CancellationToken, Task<ControlJobStopResponse>> handler)
        {
            this.controlJobStopRegistration = handler;
        }

        /// <inheritdoc />
        void IControlJobServices.RegisterAbort(Func<ControlJobAbortRequest, System.Threading.CancellationToken, Task<ControlJobAbortResponse>> handler)
        {
            this.controlJobAbortRegistration = handler;
        }

        /// <inheritdoc />
        void IControlJobServices.RegisterHeadOfQueue(Func<ControlJobHeadOfQueueRequest, System.Threading.CancellationToken, Task<ControlJobHeadOfQueueResponse>> handler)
        {
            this.headOfQueueRegistration = handler;
        }


        #endregion Control Job

        #region Control Job (Helper methods)

        /// <summary>
        /// Handles CtrlJobCreate from the host. It builds a ControlJobCreateRequest from the XML
        /// job, awaits the registered handler, replies with the handler's acknowledge and errors,
        /// and on acknowledge reads the job back into storage.
        /// </summary>
        private async Task ControlJobCreateFromHostAsync(JobManager_CtrlJobCreate_JmToTool_Request xmlRequest)
        {
            if (createControlJobRegistration == null)
            {
                // Without a handler the host gets a not-implemented reply carrying the request's
                // name and DATAID, and nothing is stored.
                await SendReplyAsync(new JobManager_CtrlJobCreate_JmToTool_Reply().NotImplemented(xmlRequest.Name.ToString(), xmlRequest.DATAID));
                return;
            }

            var request = new ControlJobCreateRequest(xmlRequest.CtrlJob.ID, xmlRequest.CtrlJob.AutoStart, xmlRequest.CtrlJob.Order.ToProcessJobOrder());
            request.ProcessJobs.AddFromXml(xmlRequest.CtrlJob.ProcessingCtrlSpec);
            // CarrierInputSpec may be absent from the XML, and the null-conditional then leaves
            // the carrier list empty. Only the carrier IDs are taken from each entry.
            xmlRequest.CtrlJob.CarrierInputSpec?.Select(x => x.ID).ForEach(c => request.CarrierInputSpecification.Add(c));
            request.MaterialOutByCarrier.AddFromXml(xmlRequest.CtrlJob.MtrlOutSpecList);

            var response = await createControlJobRegistration(request, this.cancellationTokenSource.Token);

            // AckCode is 0 when acknowledged and 1 when refused. An empty handler error list
            // becomes a null ErrorList rather than an empty array.
            var xmlResponse = new JobManager_CtrlJobCreate_JmToTool_Reply
            {
                DATAID = xmlRequest.DATAID,
                AckCode = (byte)(response.Acknowledge ? 0 : 1),
                ErrorList = response.ErrorList.Any() ? response.ErrorList.Select(e => new ReplyErrorListError { Code = e.Code, Text = e.Text }).ToArray() : null
            };
            await SendReplyAsync(xmlResponse);

            // Only an accepted job is looked up and stored, so a refused create leaves storage
            // untouched.
            if (response.Acknowledge)
            {
                await UpdateControlJobStateAsync(xmlRequest.CtrlJob.ID, this.cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Handles every CtrlJobCommand from the host. The command byte picks one helper, and each
        /// helper returns (acknowledge, parameters, errors). A helper whose handler is not
        /// registered throws NotSupportedException, which the catch below turns into a refusal.
        /// </summary>
        private async Task ControlJobCommandFromHostAsync(JobManager_CtrlJobCommand_JmToTool_Request xmlRequest)
        {
            var command = xmlRequest.CtrlJob.CJCmd.ToControlJobCommand();

            bool acknowledge;
            IList<ReplyError> errorList;
            IList<JobManager_CommandParameterListParameter> parameterList;
            // Just one helper is awaited. A command outside the listed cases throws
            // ArgumentOutOfRangeException, which the catch below does not handle, so that
            // exception leaves the method before any reply is sent.
            try
            {
                (acknowledge, parameterList, errorList) = command switch
                {
                    ControlJobCommand.Start => await ControlJobStartFromHostAsync(xmlRequest.CtrlJob),
                    ControlJobCommand.Pause => await ControlJobPauseFromHostAsync(xmlRequest.CtrlJob),
                    ControlJobCommand.Resume => await ControlJobResumeFromHostAsync(xmlRequest.CtrlJob),
                    ControlJobCommand.Cancel => await ControlJobCancelFromHostAsync(xmlRequest.CtrlJob),
                    ControlJobCommand.Deselect => await ControlJobDeselectFromHostAsync(xmlRequest.CtrlJob),
                    ControlJobCommand.Stop => await ControlJobStopFromHostAsync(xmlRequest.CtrlJob),
                    ControlJobCommand.Abort => await ControlJobAbortFromHostAsync(xmlRequest.CtrlJob),
                    ControlJobCommand.HeadOfQueue => await ControlJobHeadOfQueueFromHostAsync(xmlRequest.CtrlJob),
                    _ => throw new ArgumentOutOfRangeException($"The command {command} is not supported.")
                };
            }
            catch (NotSupportedException)
            {
                // Example: Pause with no pause handler registered gives AckCode 1 and one error
                // with code 999 and the text "The command Pause is not supported.", with no
                // parameters.
                acknowledge = false;
                errorList = new List<ReplyError> { new ReplyError(999, $"The command {command} is not supported.") };
                parameterList = new List<JobManager_CommandParameterListParameter>();
            }

            var xmlResponse = new JobManager_CtrlJobCommand_JmToTool_Reply
            {
                DATAID = xmlRequest.DATAID,
                AckCode = (byte)(acknowledge ? 0 : 1),
            };

            // With errors the reply carries only them. The CtrlJob echo with ID, CJCmd and any
            // returned parameters is sent only when the error list is empty, even if acknowledge
            // is false.
            if (errorList.Any())
            {
                xmlResponse.ErrorList = errorList.Select(e => new ReplyErrorListError { Code = e.Code, Text = e.Text }).ToArray();
            }
            else
            {
                xmlResponse.CtrlJob = new JobManager_CtrlJobCommand
                {
                    ID = xmlRequest.CtrlJob.ID,
                    CJCmd = xmlRequest.CtrlJob.CJCmd
                };

                // Among the helpers only Deselect can return a parameter (SelectedControlJob). An
                // empty list leaves ParameterList unset.
                if (parameterList.Any())
                {
                    xmlResponse.CtrlJob.ParameterList = parameterList.ToArray();
                }
            }

            await SendReplyAsync(xmlResponse);

            // A refused command leaves the stored job as it was.
            if (!acknowledge)
            {
                return;
            }

            await UpdateControlJobStateAsync(xmlRequest.CtrlJob.ID, this.cancellationTokenSource.Token);
        }

        /// <summary>
        /// The per-command helpers share one shape. Each checks its handler, builds the request
        /// from the job ID (plus an action or parameter where the command takes one), awaits the
        /// handler with the manager's token, and returns its acknowledge and errors together with
        /// an empty parameter list.
        /// </summary>
        private async Task<(bool acknowledge, IList<JobManager_CommandParameterListParameter> parameter, IList<ReplyError> errors)> ControlJobStartFromHostAsync(JobManager_CtrlJobCommand xmlRequest)
        {
            if (controlJobStartRegistration == null)
            {
                throw new NotSupportedException();
            }

            var response = await controlJobStartRegistration(new ControlJobStartRequest(xmlRequest.ID), cancellationTokenSource.Token);

            return (response.Acknowledge, new List<JobManager_CommandParameterListParameter>(), response.ErrorList);
        }

        private async Task<(bool acknowledge, IList<JobManager_CommandParameterListParameter> parameter, IList<ReplyError> errors)> ControlJobPauseFromHostAsync(JobManager_CtrlJobCommand xmlRequest)
        {
            if (controlJobPauseRegistration == null)
            {
                throw new NotSupportedException();
            }

            var response = await controlJobPauseRegistration(new ControlJobPauseRequest(xmlRequest.ID), cancellationTokenSource.Token);

            return (response.Acknowledge, new List<JobManager_CommandParameterListParameter>(), response.ErrorList);
        }

        private async Task<(bool acknowledge, IList<JobManager_CommandParameterListParameter> parameter, IList<ReplyError> errors)> ControlJobResumeFromHostAsync(JobManager_CtrlJobCommand xmlRequest)
        {
            if (controlJobResumeRegistration == null)
            {
                throw new NotSupportedException();
            }

            var response = await controlJobResumeRegistration(new ControlJobResumeRequest(xmlRequest.ID), cancellationTokenSource.Token);

            return (response.Acknowledge, new List<JobManager_CommandParameterListParameter>(), response.ErrorList);
        }

        private async Task<(bool acknowledge, IList<JobManager_CommandParameterListParameter> parameter, IList<ReplyError> errors)> ControlJobCancelFromHostAsync(JobManager_CtrlJobCommand xmlRequest)
        {
            if (controlJobCancelRegistration == null)
            {
                throw new NotSupportedException();
            }

            // Cancel, Stop and Abort read the optional Action parameter through GetCommandAction.
            var action = GetCommandAction(xmlRequest.ParameterList);
            var response = await controlJobCancelRegistration(new ControlJobCancelRequest(xmlRequest.ID, action), cancellationTokenSource.Token);

            return (response.Acknowledge, new List<JobManager_CommandParameterListParameter>(), response.ErrorList);
        }

        /// <summary>
        /// Maps the host's Action parameter to a disposition for the control job's process jobs.
        /// Only the exact string "1" gives RemoveJobs. "0", any other text, a missing Action entry
        /// or a null parameter array all give SaveJobs. Example: Action "1" gives RemoveJobs, while
        /// Action " 1" gives SaveJobs because nothing is trimmed. The name must match "Action"
        /// exactly.
        /// </summary>
        private static ProcessJobDispositionAction GetCommandAction(JobManager_CommandParameterListParameter[] parameters)
        {
            var value = parameters?.FirstOrDefault(x => x.Name == "Action")?.Value;
            return value == "1" ? ProcessJobDispositionAction.RemoveJobs : ProcessJobDispositionAction.SaveJobs;
        }

        private async Task<(bool acknowledge, IList<JobManager_CommandParameterListParameter> parameter, IList<ReplyError> errors)> ControlJobDeselectFromHostAsync(JobManager_CtrlJobCommand xmlRequest)
        {
            if (controlJobDeselectRegistration == null)
            {
                throw new NotSupportedException();
            }

            // The optional HeadOfQueueControlJob parameter is passed on as
            // HeadOfQueueControlJobId. It is null when that entry or the whole parameter list is
            // missing.
            var response = await controlJobDeselectRegistration(new ControlJobDeselectRequest(xmlRequest.ID) { HeadOfQueueControlJobId = xmlRequest.ParameterList?.FirstOrDefault(x => x.Name == "HeadOfQueueControlJob")?.Value }, cancellationTokenSource.Token);

            var parameterList = new List<JobManager_CommandParameterListParameter>();
            // The handler may name the control job now selected. A null, empty or whitespace ID
            // adds no parameter, so the host then gets the echo without a ParameterList.
            if (!string.IsNullOrWhiteSpace(response.SelectedControlJobId))
            {
                parameterList.Add(new JobManager_CommandParameterListParameter
                {
                    Name = "SelectedControlJob",
                    Value = response.SelectedControlJobId
                });
            }

            return (response.Acknowledge, parameterList, response.ErrorList);
        }

        private async Task<(bool acknowledge, IList<JobManager_CommandParameterListParameter> parameter, IList<ReplyError> errors)> ControlJobStopFromHostAsync(JobManager_CtrlJobCommand xmlRequest)
        {
            if (controlJobStopRegistration == null)
            {
                throw new NotSupportedException();
            }

            var action = GetCommandAction(xmlRequest.ParameterList);
            var response = await controlJobStopRegistration(new ControlJobStopRequest(xmlRequest.ID, action), cancellationTokenSource.Token);

            return (response.Acknowledge, new List<JobManager_CommandParameterListParameter>(), response.ErrorList);
        }

        private async Task<(bool acknowledge, IList<JobManager_CommandParameterListParameter> parameter, IList<ReplyError> errors)> ControlJobAbortFromHostAsync(JobManager_CtrlJobCommand xmlRequest)
        {
            if (controlJobAbortRegistration == null)
            {
                throw new NotSupportedException();
            }

            var action = GetCommandAction(xmlRequest.ParameterList);
            var response = await controlJobAbortRegistration(new ControlJobAbortRequest(xmlRequest.ID, action), cancellationTokenSource.Token);

            return (response.Acknowledge, new List<JobManager_CommandParameterListParameter>(), response.ErrorList);
        }

        /// <summary>
        /// HeadOfQueue takes no parameters, so only the job ID is forwarded.
        /// </summary>
        private async Task<(bool acknowledge, IList<JobManager_CommandParameterListParameter> parameter, IList<ReplyError> errors)> ControlJobHeadOfQueueFromHostAsync(JobManager_CtrlJobCommand xmlRequest)
        {
            if (headOfQueueRegistration == null)
            {
                throw new NotSupportedException();
            }

            var response = await headOfQueueRegistration(new ControlJobHeadOfQueueRequest(xmlRequest.ID), cancellationTokenSource.Token);

            return (response.Acknowledge, new List<JobManager_CommandParameterListParameter>(), response.ErrorList);
        }

        #endregion Control Job (Helper methods)
    }
}
