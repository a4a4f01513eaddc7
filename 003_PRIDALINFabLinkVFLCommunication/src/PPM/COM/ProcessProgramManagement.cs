namespace PRIDALIN.FabLink.VFLCommunication.PPM.COM
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;

    /// <summary>
    /// A class for process program management from an external system to IAP. 
    /// </summary>
    [ComVisible(true)]
    [Guid("C5154DD9-E7A1-499E-83F2-3CB4E1E5C6DF")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IProcessProgramManagement))]
    [ComSourceInterfaces(typeof(IProcessProgramManagementEvents))]
    [ProgId("PRIDALIN.FabLink.VFLCommunication.PPM.COM.ProcessProgramManagement")]
    public class ProcessProgramManagement : IProcessProgramManagement, IDisposable
    {
        /// <summary>
        /// The s7 f1 future dataId object completion source.
        /// </summary>
        private TaskCompletionSource<ProcessProgramLoadInquireReply> s7F1CompletionSource;

        /// <summary>
        /// The s7 f3 future dataId object completion source.
        /// </summary>
        private TaskCompletionSource<UnformattedProcessProgramTransferReply> s7F3CompletionSource;

        /// <summary>
        /// The s7 f5 future dataId object completion source.
        /// </summary>
        private TaskCompletionSource<UnformattedProcessProgramQueryReply> s7F5CompletionSource;

        /// <summary>
        /// The s7 f17 future dataId object completion source.
        /// </summary>
        private TaskCompletionSource<ProcessProgramDeleteReply> s7F17CompletionSource;

        /// <summary>
        /// The s7 f19 future dataId object completion source.
        /// </summary>
        private TaskCompletionSource<ProcessProgramDirectoryReply> s7F19CompletionSource;

        /// <summary>
        /// The s7 f33 future dataId object completion source.
        /// </summary>
        private TaskCompletionSource<ProcessProgramAvailabilityReply> s7F33CompletionSource;

        /// <summary>
        /// The lock object.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessProgramManagement"/> class.
        /// </summary>
        /// <param name="communicationClient">
        /// A <see cref="IVFLCommunicationClient"/> for the process program management.
        /// </param>
        public ProcessProgramManagement(IVFLCommunicationClient communicationClient)
        {
            // Checked before the cast below so a null client surfaces as ArgumentNullException
            // rather than an InvalidCastException or a null reference.
            if (communicationClient == null)
            {
                throw new ArgumentNullException(paramName: "communicationClient");
            }

            // The client must also implement IHostInterfaceCommunication; any other implementation
            // throws InvalidCastException here.
            var hostFacetProvider = (IHostInterfaceCommunication)communicationClient;
            this.Ppm = new PRIDALIN.FabLink.VFLCommunication.PPM.ProcessProgramManagement(hostFacetProvider.MessageProvider, hostFacetProvider.Logger);

            // Runs after Ppm is assigned because SubscribeToHostRequests registers the host
            // request handlers on Ppm.
            this.SubscribeToHostRequests();
        }

        /// <summary>
        /// Occurs when process program download is received from host.
        /// </summary>
        public event ProcessProgramDownloadInquireHandler ProcessProgramDownloadInquired;

        /// <summary>
        /// Occurs when process program upload is acknowledged by host.
        /// </summary>
        public event ProcessProgramUploadInquireAcknowledgeHandler ProcessProgramUploadInquireAcknowledged;

        /// <summary>
        /// Occurs when unformatted process program is received from host.
        /// </summary>
        public event UnformattedProcessProgramDownloadHandler UnformattedProcessProgramDownloaded;

        /// <summary>
        /// Occurs when unformatted process program is received from host.
        /// </summary>
        public event UnformattedPpWithBodyFormatDownloadHandler UnformattedPpWithBodyFormatDownloaded;

        /// <summary>
        /// Occurs when process program upload is acknowledged by host.
        /// </summary>
        public event ProcessProgramUploadAcknowledgeHandler ProcessProgramUploadAcknowledged;

        /// <summary>
        /// Occurs when unformatted process program query is received from host.
        /// </summary>
        public event ProcessProgramUploadRequestHandler ProcessProgramUploadRequested;

        /// <summary>
        /// Occurs when unformatted process program is received from host (as a response to request).
        /// </summary>
        public event RequestedUnformattedProcessProgramDownloadHandler RequestedUnformattedProcessProgramDownloaded;

        /// <summary>
        /// Occurs when unformatted process program is received from host (as a response to request).
        /// </summary>
        public event RequestedUnformattedPpWithBodyFormatDownloadHandler RequestedUnformattedPpWithBodyFormatDownloaded;

        /// <summary>
        /// Occurs when request for the deletion of the process program(s) is received from host.
        /// </summary>
        public event DeleteProcessProgramHandler DeleteProcessProgramRequested;

        /// <summary>
        /// Occurs when request for the process program directory is received from host.
        /// </summary>
        public event ProcessProgramDirectoryRequestHandler ProcessProgramDirectoryRequested;

        /// <summary>
        /// Occurs when process program availability is requested from host.
        /// </summary>
        public event ProcessProgramAvailabilityRequestHandler ProcessProgramAvailableRequested;

        /// <summary>
        /// Occurs when process program availability data are received from host.
        /// </summary>
        public event ProcessProgramAvailabilityDataHandler ProcessProgramAvailabilityData;

        /// <summary>
        /// On error handler
        /// </summary>
        /// <param name="message">
        /// A <see cref="string"/> for the message.
        /// </param>
        public event ErrorHandler ErrorOccurred;

        /// <summary>
        /// Gets or sets the underlying process program management service.
        /// </summary>
        internal PRIDALIN.FabLink.VFLCommunication.PPM.IProcessProgramManagement Ppm { get; set; }

        /// <summary>
        /// The inquire process program upload.
        /// </summary>
        /// <param name="processProgramName">
        /// A <see cref="string"/> for the process program name.
        /// </param>
        /// <param name="processProgramLength">
        /// A <see cref="int"/> value for the process program length.
        /// </param>
        public void InquireProcessProgramUpload(string processProgramName, int processProgramLength)
        {
            // A blank or whitespace-only name is reported through ErrorOccurred instead of
            // throwing, so COM callers get no exception and no message is sent.
            if (string.IsNullOrWhiteSpace(processProgramName))
            {
                this.ErrorOccurred?.Invoke("Invalid process program name");
                return;
            }

            this.Ppm
                .InquireProcessProgramUpload(new ProcessProgramLoadInquireRequest(processProgramName, processProgramLength))
                .ContinueWith(
                    task =>
                        {
                            // Only completion and fault raise events; a cancelled task falls
                            // through the switch and the caller is never notified.
                            switch (task.Status)
                            {
                                case TaskStatus.RanToCompletion:
                                    this.ProcessProgramUploadInquireAcknowledged?.Invoke(task.Result.AcknowledgeCode);
                                    break;
                                case TaskStatus.Faulted:
                                    // The innermost exception is unwrapped so the COM client sees
                                    // the original cause rather than an AggregateException
                                    // message.
                                    this.ErrorOccurred?.Invoke(task.Exception.GetInnermostException().Message);
                                    break;
                            }
                        });
        }

        /// <summary>
        /// The acknowledge process program downloadInquire.
        /// </summary>
        /// <param name="acknowledgeCode">
        /// A <see cref="ProcessProgramLoadInquireAcknowledgeCode"/> message.
        /// </param>
        public void AcknowledgeProcessProgramDownloadInquire(ProcessProgramLoadInquireAcknowledgeCode acknowledgeCode)
        {
            // The same lock guards the handler that creates the completion source, so
            // acknowledging cannot race a new S7F1 arriving from the host.
            lock (this.lockObject)
            {
                // Null means no S7F1 is waiting for a reply, either because none arrived or
                // because it has already been answered.
                if (this.s7F1CompletionSource == null)
                {
                    this.ErrorOccurred?.Invoke("Unexpected acknowledge (no S7F1 from host)");
                    return;
                }

                // Completing the source releases the task returned to Ppm by
                // OnS7F1ReceivedFromHost, which carries this code back as the host's reply.
                this.s7F1CompletionSource.SetResult(new ProcessProgramLoadInquireReply(acknowledgeCode));
                // Cleared so a second acknowledge is reported as unexpected instead of throwing on
                // SetResult of a completed source.
                this.s7F1CompletionSource = null;
            }
        }

        /// <summary>
        /// The upload unformatted process program.
        /// </summary>
        /// <param name="processProgramName">
        /// A <see cref="string"/> for the process program name.
        /// </param>
        /// <param name="processProgramContent">
        /// The content of unformatted process program.
        /// </param>
        public void UploadUnformattedProcessProgram(string processProgramName, byte[] processProgramContent)
        {
            if (string.IsNullOrWhiteSpace(processProgramName))
            {
                this.ErrorOccurred?.Invoke("Invalid process program name");
                return;
            }

            // An empty array passes this check; only null is rejected.
            if (processProgramContent == null)
            {
                this.ErrorOccurred?.Invoke("Process program content is null");
                return;
            }

            this.Ppm
                .UploadProcessProgram(
                    new UnformattedProcessProgramTransferRequest(
                        processProgramName,
                        processProgramContent))
                .ContinueWith(
                    task =>
                        {
                            switch (task.Status)
                            {
                                case TaskStatus.RanToCompletion:
                                    this.ProcessProgramUploadAcknowledged?.Invoke(task.Result.AcknowledgeCode);
                                    break;
                                case TaskStatus.Faulted:
                                    this.ErrorOccurred?.Invoke(task.Exception.GetInnermostException().Message);
                                    break;
                            }
                        });
        }

        /// <summary>
        /// The upload unformatted process program.
        /// </summary>
        /// <param name="processProgramName">
        /// A <see cref="string"/> for the process program name.
        /// </param>
        /// <param name="processProgramContent">
        /// The content of unformatted process program.
        /// </param>
        /// <param name="bodyFormat">
        /// Body format of the process program
        /// </param>
        public void UploadUnformattedPpWithBodyFormat(string processProgramName, byte[] processProgramContent, ProcessProgramBodyFormat bodyFormat)
        {
            if (string.IsNullOrWhiteSpace(processProgramName))
            {
                this.ErrorOccurred?.Invoke("Invalid process program name");
                return;
            }

            if (processProgramContent == null)
            {
                this.ErrorOccurred?.Invoke("Process program content is null");
                return;
            }

            // Same as the plain upload except that the request carries a body format; both raise
            // ProcessProgramUploadAcknowledged.
            this.Ppm
                .UploadProcessProgram(
                    new UnformattedProcessProgramTransferRequest(
                        processProgramName,
                        processProgramContent)
                    {
                        BodyFormat = bodyFormat
                    })
                .ContinueWith(
                    task =>
                        {
                            switch (task.Status)
                            {
                                case TaskStatus.RanToCompletion:
                                    this.ProcessProgramUploadAcknowledged?.Invoke(task.Result.AcknowledgeCode);
                                    break;
                                case TaskStatus.Faulted:
                                    this.ErrorOccurred?.Invoke(task.Exception.GetInnermostException().Message);
                                    break;
                            }
                        });
        }

        /// <summary>
        /// The acknowledge process program download.
        /// </summary>
        /// <param name="acknowledgeCode">
        /// A <see cref="ProcessProgramTransferAcknowledgeCode"/> code.
        /// </param>
        public void AcknowledgeProcessProgramDownload(
            ProcessProgramTransferAcknowledgeCode acknowledgeCode)
        {
            lock (this.lockObject)
            {
                // Null means no S7F3 download is waiting for an acknowledge.
                if (this.s7F3CompletionSource == null)
                {
                    this.ErrorOccurred?.Invoke("Unexpected acknowledge (no S7F3 from host)");
                    return;
                }

                this.s7F3CompletionSource.SetResult(
                    new UnformattedProcessProgramTransferReply(acknowledgeCode));
                // Cleared so that only one acknowledge is ever sent per received S7F3.
                this.s7F3CompletionSource = null;
            }
        }

        /// <summary>
        /// Requests the unformatted process program download.
        /// </summary>
        /// <param name="processProgramName">
        /// A <see cref="string"/> for the process program name.
        /// </param>
        public void RequestUnformattedProcessProgramDownload(string processProgramName)
        {
            if (string.IsNullOrWhiteSpace(processProgramName))
            {
                this.ErrorOccurred?.Invoke("Invalid process program name");
                return;
            }

            this.Ppm
                .DownloadProcessProgram(
                    new UnformattedProcessProgramQueryRequest(processProgramName))
                .ContinueWith(
                    task =>
                        {
                            switch (task.Status)
                            {
                                case TaskStatus.RanToCompletion:

                                    var args = task.Result;
                                    // Both events fire for every reply, so a client that
                                    // subscribes to both receives the same content twice.
                                    this.RequestedUnformattedProcessProgramDownloaded?.Invoke(processProgramName, args.Content);
                                    this.RequestedUnformattedPpWithBodyFormatDownloaded?.Invoke(processProgramName, args.Content, args.BodyFormat);
                                    break;
                                case TaskStatus.Faulted:
                                    this.ErrorOccurred?.Invoke(task.Exception.GetInnermostException().Message);
                                    break;
                            }
                        });
        }

        /// <summary>
        /// The upload requested unformatted process program.
        /// </summary>
        /// <param name="processProgramName">
        /// A <see cref="string"/> for the process program name.
        /// </param>
        /// <param name="processProgramContent">
        /// The content of unformatted process program.
        /// </param>
        public void UploadRequestedUnformattedProcessProgram(string processProgramName, byte[] processProgramContent)
        {
            if (string.IsNullOrWhiteSpace(processProgramName))
            {
                this.ErrorOccurred?.Invoke("Invalid process program name");
                return;
            }

            if (processProgramContent == null)
            {
                this.ErrorOccurred?.Invoke("Process program content is null");
                return;
            }

            // Validation happens outside the lock; only the check and completion of the pending
            // S7F5 are done under it.
            lock (this.lockObject)
            {
                if (this.s7F5CompletionSource == null)
                {
                    this.ErrorOccurred?.Invoke("Unrequested upload (no S7F5 from host)");
                    return;
                }

                // The name passed here goes into the reply as given and is not compared with the
                // name the host asked for.
                this.s7F5CompletionSource.SetResult(new UnformattedProcessProgramQueryReply(processProgramName, processProgramContent));
                this.s7F5CompletionSource = null;
            }
        }

        /// <summary>
        /// The upload requested unformatted process program.
        /// </summary>
        /// <param name="processProgramName">
        /// A <see cref="string"/> for the process program name.
        /// </param>
        /// <param name="processProgramContent">
        /// The content of unformatted process program.
        /// </param>
        /// <param name="bodyFormat">
        /// Body format of the process program
        /// </param>
        public void UploadRequestedUnformattedPpWithBodyFormat(string processProgramName, byte[] processProgramContent, ProcessProgramBodyFormat bodyFormat)
        {
            if (string.IsNullOrWhiteSpace(processProgramName))
            {
                this.ErrorOccurred?.Invoke("Invalid process program name");
                return;
            }

            if (processProgramContent == null)
            {
                this.ErrorOccurred?.Invoke("Process program content is null");
                return;
            }

            // Shares the single S7F5 slot with UploadRequestedUnformattedProcessProgram, so
            // whichever call comes first answers the request.
            lock (this.lockObject)
            {
                if (this.s7F5CompletionSource == null)
                {
                    this.ErrorOccurred?.Invoke("Unrequested upload (no S7F5 from host)");
                    return;
                }

                this.s7F5CompletionSource.SetResult(new UnformattedProcessProgramQueryReply(processProgramName, processProgramContent)
                    {
                        BodyFormat = bodyFormat
                    });
                this.s7F5CompletionSource = null;
            }
        }

        /// <summary>
        /// The acknowledge process program deletion.
        /// </summary>
        /// <param name="acknowledgeCode">
        /// A <see cref="ProcessProgramDeleteAcknowledgeCode"/> code.
        /// </param>
        public void AcknowledgeDeleteProcessProgram(ProcessProgramDeleteAcknowledgeCode acknowledgeCode)
        {
            lock (this.lockObject)
            {
                // Null means no S7F17 delete request is waiting for an acknowledge.
                if (this.s7F17CompletionSource == null)
                {
                    this.ErrorOccurred?.Invoke("Unexpected acknowledge (no S7F17 from host)");
                    return;
                }

                this.s7F17CompletionSource.SetResult(new ProcessProgramDeleteReply(acknowledgeCode));
                this.s7F17CompletionSource = null;
            }
        }

        /// <summary>
        /// The send process program directory
        /// </summary>
        /// <param name="processProgramNames">
        /// A <see cref="string"/> array containing list of names of process programs.
        /// </param>
        public void SendProcessProgramDirectory(string[] processProgramNames)
        {
            // An empty directory is rejected, so a host S7F19 cannot be answered with zero names
            // through this method.
            if (processProgramNames == null || processProgramNames.Length == 0)
            {
                this.ErrorOccurred?.Invoke("Empty list of process programs");
                return;
            }

            lock (this.lockObject)
            {
                // Null means the host has not sent an S7F19 or it has already been answered.
                if (this.s7F19CompletionSource == null)
                {
                    this.ErrorOccurred?.Invoke("Process program directory was not requested (no S7F19 from host)");
                    return;
                }

                this.s7F19CompletionSource.SetResult(new ProcessProgramDirectoryReply(processProgramNames));
                this.s7F19CompletionSource = null;
            }
        }

        /// <summary>
        /// The notify process program deletion.
        /// </summary>
        /// <param name="processProgramName">
        /// A <see cref="string"/> for the process program name.
        /// </param>
        public void NotifyProcessProgramDeletion(string processProgramName)
        {
            // No validation happens here; a null or blank name is handed straight to Ppm.
            this.Ppm.NotifyProcessProgramDeletion(processProgramName);
        }

        /// <summary>
        /// The notify process program creation.
        /// </summary>
        /// <param name="processProgramName">
        /// A <see cref="string"/> for the process program name.
        /// </param>
        public void NotifyProcessProgramCreation(string processProgramName)
        {
            this.Ppm.NotifyProcessProgramCreation(processProgramName);
        }

        /// <summary>
        /// The notify process program modification.
        /// </summary>
        /// <param name="processProgramName">
        /// A <see cref="string"/> for the process program name.
        /// </param>
        public void NotifyProcessProgramModification(string processProgramName)
        {
            this.Ppm.NotifyProcessProgramModification(processProgramName);
        }

        /// <summary>
        /// The notify process program deletion.
        /// </summary>
        /// <param name="processProgramName">
        /// A <see cref="string"/> for the process program name.
        /// </param>
        /// <param name="initiator">
        /// Name of an EAP component (e.g. its type, MRC or EDA) that triggered the request.
        /// </param>
        public void NotifyProcessProgramDeletionWithInitiator(string processProgramName, string initiator)
        {
            this.Ppm.NotifyProcessProgramDeletion(processProgramName, initiator);
        }

        /// <summary>
        /// The notify process program creation.
        /// </summary>
        /// <param name="processProgramName">
        /// A <see cref="string"/> for the process program name.
        /// </param>
        /// <param name="initiator">
        /// Name of an EAP component (e.g. its type, MRC or EDA) that triggered the request.
        /// </param>
        public void NotifyProcessProgramCreationWithInitiator(string processProgramName, string initiator)
        {
            this.Ppm.NotifyProcessProgramCreation(processProgramName, initiator);
        }

        /// <summary>
        /// The notify process program modification.
        /// </summary>
        /// <param name="processProgramName">
        /// A <see cref="string"/> for the process program name.
        /// </param>
        /// <param name="initiator">
        /// Name of an EAP component (e.g. its type, MRC or EDA) that triggered the request.
        /// </param>
        public void NotifyProcessProgramModificationWithInitiator(string processProgramName, string initiator)
        {
            this.Ppm.NotifyProcessProgramModification(processProgramName, initiator);
        }
        
        /// <summary>
        /// The request process program availability.
        /// </summary>
        /// <param name="processProgramName">
        /// A <see cref="string"/> for the process program name.
        /// </param>
        public void RequestProcessProgramAvailable(string processProgramName)
        {
            if (string.IsNullOrWhiteSpace(processProgramName))
            {
                this.ErrorOccurred?.Invoke("Invalid process program name");
                return;
            }

            this.Ppm
                .RequestProcessProgramAvailability(
                    new ProcessProgramAvailabilityRequest(processProgramName))
                .ContinueWith(
                    task =>
                        {
                            switch (task.Status)
                            {
                                case TaskStatus.RanToCompletion:

                                    var args = task.Result;
                                    this.ProcessProgramAvailabilityData?.Invoke(args.ProcessProgramName, args.UnformattedLength, args.FormattedLength);
                                    break;
                                case TaskStatus.Faulted:
                                    this.ErrorOccurred?.Invoke(task.Exception.GetInnermostException().Message);
                                    break;
                            }
                        });
        }

        /// <summary>
        /// The send process program availability.
        /// </summary>
        /// <param name="processProgramName">
        /// A <see cref="string"/> for the process program name.
        /// </param>
        /// <param name="unformattedLength">
        /// A <see cref="ulong"/> for the length of unformatted process program.
        /// </param>
        /// <param name="formattedLength">
        /// A <see cref="ulong"/> for the length of formatted process program.
        /// </param>
        public void SendProcessProgramAvailabilityData(
            string processProgramName,
            ulong unformattedLength,
            ulong formattedLength)
        {
            if (string.IsNullOrWhiteSpace(processProgramName))
            {
                this.ErrorOccurred?.Invoke("Invalid process program name");
                return;
            }

            lock (this.lockObject)
            {
                // The name is not matched against the one the host asked about; any pending S7F33
                // is answered with these values.
                if (this.s7F33CompletionSource == null)
                {
                    this.ErrorOccurred?.Invoke("Process program availability for '" + processProgramName + "' was not requested (no S7F33 from host)");
                    return;
                }

                this.s7F33CompletionSource.SetResult(
                    new ProcessProgramAvailabilityReply(processProgramName, unformattedLength, formattedLength));
                this.s7F33CompletionSource = null;
            }
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            // Only Ppm is disposed; pending completion sources are left as they are and event
            // subscribers are not cleared.
            if (this.Ppm is IDisposable target)
            {
                target.Dispose();
            }
        }

        /// <summary>
        /// The subscribe to host requests.
        /// </summary>
        private void SubscribeToHostRequests()
        {
            // One handler is registered per host message type, and each returns a task that a
            // later public Acknowledge, Upload or Send call completes.
            this.Ppm.Register(this.OnS7F1ReceivedFromHost);
            this.Ppm.Register(this.OnS7F3ReceivedFromHost);
            this.Ppm.Register(this.OnS7F5ReceivedFromHost);
            this.Ppm.Register(this.OnS7F17ReceivedFromHost);
            this.Ppm.Register(this.OnS7F19ReceivedFromHost);
            this.Ppm.Register(this.OnS7F33ReceivedFromHost);
        }

        /// <summary>
        /// The on s 7 f 33 received from host.
        /// </summary>
        /// <param name="request">
        /// A <see cref="ProcessProgramAvailabilityRequest"/> message.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private Task<ProcessProgramAvailabilityReply> OnS7F33ReceivedFromHost(ProcessProgramAvailabilityRequest request)
        {
            Task<ProcessProgramAvailabilityReply> responseTask;
            // A new S7F33 replaces any source still pending, so an earlier unanswered request's
            // task never completes from this class.
            lock (this.lockObject)
            {
                this.s7F33CompletionSource = new TaskCompletionSource<ProcessProgramAvailabilityReply>();
                responseTask = this.s7F33CompletionSource.Task;
            }

            // Raised outside the lock, so a subscriber that replies synchronously through
            // SendProcessProgramAvailabilityData can take the lock without deadlocking.
            this.ProcessProgramAvailableRequested?.Invoke(request.ProcessProgramName);

            return responseTask;
        }

        /// <summary>
        /// The on s 7 f 19 received from host.
        /// </summary>
        /// <param name="request">
        /// A <see cref="ProcessProgramDirectoryRequest"/> message.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private Task<ProcessProgramDirectoryReply> OnS7F19ReceivedFromHost(ProcessProgramDirectoryRequest request)
        {
            Task<ProcessProgramDirectoryReply> responseTask;
            lock (this.lockObject)
            {
                // A repeated S7F19 overwrites the pending source, and only the newest request gets
                // the directory.
                this.s7F19CompletionSource = new TaskCompletionSource<ProcessProgramDirectoryReply>();
                responseTask = this.s7F19CompletionSource.Task;
            }

            this.ProcessProgramDirectoryRequested?.Invoke();

            return responseTask;
        }

        /// <summary>
        /// The on s 7 f 17 received from host.
        /// </summary>
        /// <param name="request">
        /// A <see cref="ProcessProgramDeleteRequest"/> message.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private Task<ProcessProgramDeleteReply> OnS7F17ReceivedFromHost(ProcessProgramDeleteRequest request)
        {
            Task<ProcessProgramDeleteReply> responseTask;
            lock (this.lockObject)
            {
                // Created before the event is raised so an acknowledge sent from inside the
                // handler finds the source already set.
                this.s7F17CompletionSource = new TaskCompletionSource<ProcessProgramDeleteReply>();
                responseTask = this.s7F17CompletionSource.Task;
            }

            this.DeleteProcessProgramRequested?.Invoke(request.ProcessProgramNames);

            return responseTask;
        }

        /// <summary>
        /// The on s 7 f 5 received from host.
        /// </summary>
        /// <param name="request">
        /// A <see cref="UnformattedProcessProgramQueryRequest"/> message.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private Task<UnformattedProcessProgramQueryReply> OnS7F5ReceivedFromHost(
            UnformattedProcessProgramQueryRequest request)
        {
            Task<UnformattedProcessProgramQueryReply> responseTask;
            lock (this.lockObject)
            {
                // Set before raising the event so a synchronous upload from the subscriber
                // completes this request.
                this.s7F5CompletionSource = new TaskCompletionSource<UnformattedProcessProgramQueryReply>();
                responseTask = this.s7F5CompletionSource.Task;
            }

            this.ProcessProgramUploadRequested?.Invoke(request.ProcessProgramName);
            return responseTask;
        }

        /// <summary>
        /// The on s 7 f 3 received from host.
        /// </summary>
        /// <param name="request">
        /// A <see cref="UnformattedProcessProgramTransferRequest"/> message.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private Task<UnformattedProcessProgramTransferReply> OnS7F3ReceivedFromHost(
            UnformattedProcessProgramTransferRequest request)
        {
            Task<UnformattedProcessProgramTransferReply> responseTask;
            lock (this.lockObject)
            {
                // Only one download can be pending; a second S7F3 before acknowledge orphans the
                // first task.
                this.s7F3CompletionSource = new TaskCompletionSource<UnformattedProcessProgramTransferReply>();
                responseTask = this.s7F3CompletionSource.Task;
            }

            // Both events are raised for the same download; subscribers should handle only one of
            // them.
            this.UnformattedProcessProgramDownloaded?.Invoke(request.ProcessProgramName, request.Content);
            this.UnformattedPpWithBodyFormatDownloaded?.Invoke(request.ProcessProgramName, request.Content, request.BodyFormat);

            return responseTask;
        }

        /// <summary>
        /// The on s 7 f 1 received from host.
        /// </summary>
        /// <param name="request">
        /// A <see cref="ProcessProgramLoadInquireRequest"/> message.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private Task<ProcessProgramLoadInquireReply> OnS7F1ReceivedFromHost(
            ProcessProgramLoadInquireRequest request)
        {
            Task<ProcessProgramLoadInquireReply> responseTask;
            lock (this.lockObject)
            {
                // Created under the lock and before the event so
                // AcknowledgeProcessProgramDownloadInquire called from the subscriber can complete
                // it.
                this.s7F1CompletionSource = new TaskCompletionSource<ProcessProgramLoadInquireReply>();
                responseTask = this.s7F1CompletionSource.Task;
            }

            this.ProcessProgramDownloadInquired?.Invoke(request.ProcessProgramName, request.Length);
            return responseTask;
        }
    }
}
