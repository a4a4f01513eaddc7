/*
 * Declares the job manager that the partial files extend: one class serving the control job and
 * process job manager and service interfaces over the message channel of ManagerBase. Incoming
 * host messages are dispatched by their Name attribute to the matching handler. The handler's task
 * is given to UpdateTaskMonitor instead of being awaited. Those handlers pass the token of
 * cancellationTokenSource, which is created here and disposed in Dispose.
 */
using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.JobManagement;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Requests;
using PRIDALIN.FabLink.API.Internal.Messages;
using PRIDALIN.FabLink.VFLCommunication.ExtendedServices;
using PRIDALIN.FabLink.VFLCommunication.Messaging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PRIDALIN.FabLink.API.Internal
{
    internal partial class JobManager
    : ManagerBase<ToolToJobManagerMessage, JobManagerToToolMessage>
        , GEM300.JobManagement.IControlJobManager
        , GEM300.JobManagement.IControlJobServices
        , IDisposable
        , GEM300.JobManagement.IProcessJobManager
        , GEM300.JobManagement.IProcessJobServices
    {
        /// <summary>
        /// Token passed to every handler called for host requests and to the storage refreshes that
        /// follow them. It lives as long as the manager.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public JobManager(IMessageProvider messageProvider, ILoggingMessages loggingMessages, IPersistentStorage persistentStorage)
            : base(messageProvider, loggingMessages, persistentStorage)
        {
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Dispose(true) disposes the token source, and SuppressFinalize follows the usual
            // dispose pattern.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.cancellationTokenSource.Dispose();
            }
        }

        /// <inheritdoc />
        protected override void OnMessageFromHostInterface(IMessageReceived<JobManagerToToolMessage> messageHandle)
        {
            // Each branch calls Deserialize before starting its handler, so the reader is used
            // only within this using block and only the returned task keeps running after it.
            using (var xml = CreateXmlReader(messageHandle.Message.Message))
            {
                var reader = xml.XmlReader;

                // The root element's Name attribute picks the message type. The body is then read
                // with the serializer for that request type.
                var message = reader.GetAttribute("Name");
                switch (message)
                {
                    #region Common
                    case "GetAllObjects":
                        // Handlers are started, not awaited, so this callback returns while the
                        // reply and any storage refresh continue on the task.
                        UpdateTaskMonitor(HandleGetAllObjects(GetXmlSerializer<JobManager_GetAllObjects_JmToTool_Request>("Request").Deserialize(reader)));
                        break;
                    #endregion Common
                    #region PR Jobs
                    case "PRJobCreate":
                        UpdateTaskMonitor(ProcessJobCreateFromHostAsync(GetXmlSerializer<JobManager_PRJobCreate_JmToTool_Request>("Request").Deserialize(reader)));
                        break;
                    case "SimplePRJobCreate":
                        UpdateTaskMonitor(ProcessSimpleJobCreateFromHostAsync(GetXmlSerializer<JobManager_SimplePRJobCreate_JmToTool_Request>("Request").Deserialize(reader)));
                        break;
                    case "PRJobCommand":
                        UpdateTaskMonitor(ProcessJobCommandFromHostAsync(GetXmlSerializer<JobManager_PRJobCommand_JmToTool_Request>("Request").Deserialize(reader)));
                        break;
                    case "PRJobDequeue":
                        UpdateTaskMonitor(ProcessJobDequeueFromHostAsync(GetXmlSerializer<JobManager_PRJobDequeue_JmToTool_Request>("Request").Deserialize(reader)));
                        break;
                    case "PRJobSetRecipeVariable":
                        UpdateTaskMonitor(ProcessJobSetRecipeVariableFromHostAsync(GetXmlSerializer<JobManager_PRJobSetRecipeVariable_JmToTool_Request>("Request").Deserialize(reader)));
                        break;
                    case "PRJobSetStartMethod":
                        UpdateTaskMonitor(ProcessJobSetStartMethodFromHostAsync(GetXmlSerializer<JobManager_PRJobSetStartMethod_JmToTool_Request>("Request").Deserialize(reader)));
                        break;
                    case "PRSetMtrlOrder":
                        UpdateTaskMonitor(ProcessJobSetMaterialOrderFromHostAsync(GetXmlSerializer<JobManager_PRJobSetMtrlOrder_JmToTool_Request>("Request").Deserialize(reader)));
                        break;
                    #endregion  PR Jobs
                    #region Control Jobs
                    case "CtrlJobCreate":
                        UpdateTaskMonitor(ControlJobCreateFromHostAsync(GetXmlSerializer<JobManager_CtrlJobCreate_JmToTool_Request>("Request").Deserialize(reader)));
                        break;
                    case "CtrlJobCommand":
                        UpdateTaskMonitor(ControlJobCommandFromHostAsync(GetXmlSerializer<JobManager_CtrlJobCommand_JmToTool_Request>("Request").Deserialize(reader)));
                        break;
                    // Setting control job attributes is always answered as not implemented. The
                    // request is still deserialized to get its name and DATAID for the reply.
                    case "CtrlJobSetAttribute":
                        var setAttributeRequest = GetXmlSerializer<JobManager_CtrlJobSetAttribute_JmToTool_Request>("Request").Deserialize(reader);
                        var notSupported = SendReplyAsync(new JobManager_CtrlJobSetAttribute_JmToTool_Reply().NotImplemented(setAttributeRequest.Name.ToString(), setAttributeRequest.DATAID));
                        UpdateTaskMonitor(notSupported);
                        break;
                    #endregion Control Jobs
                    // Any other message name throws inside this callback and gets no reply.
                    default:
                        throw new InvalidOperationException($"Unexpected XML message '{message}' received.");
                }
            }
        }

        /// <summary>
        /// Handles the 'GetAllObjects' request from the host.
        /// </summary>
        /// <param name="request">The 'GetAllObjects' request from the host.</param>
        /// <returns>The handling of the 'GetAllObjects' request from the host.</returns>
        private Task HandleGetAllObjects(JobManager_GetAllObjects_JmToTool_Request request)
        {
            // A ControlJob object type goes to control job synchronization, and every other type
            // is answered with process jobs.
            if (request.Object.Type == JobManager_ObjectType.ControlJob)
            {
                return SynchronizeControlJobsAsync(request);
            }

            return SynchronizeProcessJobsAsync(request);
        }

    }
}
