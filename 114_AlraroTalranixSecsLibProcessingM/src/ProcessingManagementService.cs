/*
 * Receives host messages about process and control jobs through an active message queue and sends
 * replies while the equipment is communicating. ProcessMessage picks a handler by stream and
 * function, and each handler builds a secondary message and sends it through the handler from
 * SetMessageHandler. Job objects live in the shared OssObjectService singleton, while the two job
 * queues track the active and head-of-queue jobs. State changes made through StateTransition are
 * checked against allowed from/to tables and raise state-changed events. Events such as
 * ControlJobCommandRequest let the application accept or reject a request through Acka before the
 * service acts on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alraro.Talranix.SecsLib.CarrierManagement;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Gem.Behavior;
using Alraro.Talranix.SecsLib.Gem.Behavior.Communication;
using Alraro.Talranix.SecsLib.Gem.Behavior.Events;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.ObjectServices;
using Alraro.Talranix.SecsLib.ProcessingManagement.ControlJob;
using Alraro.Talranix.SecsLib.ProcessingManagement.ProcessJob;
using Alraro.Logger;

namespace Alraro.Talranix.SecsLib.ProcessingManagement
{
    /// <summary>
    /// Construction runs the private constructor first, which registers services and fills the
    /// transition tables, and then the public one, which creates the logger and the message queue.
    /// The order matters because Init and the handlers rely on both being in place.
    /// </summary>
    public class ProcessingManagementService : IDisposable,
        IMessageConsumer,
        IProcessJobManagement,
        IControlJobManagement
    {
        #region Members

        public event EventHandler<ControlJobCommandEventArgs> ControlJobCommandRequest;
        public event EventHandler<ControlJobAckEventArgs> ControlJobCreateRequest;
        public event EventHandler<ControlJobQueueChangedEventArgs> ControlJobQueueChanged;
        public event EventHandler<ProcessJobCommandEventArgs> ProcessJobCommandRequest;
        public event EventHandler<ProcessJobAckEventArgs> ProcessJobCreateRequest;
        public event EventHandler<ControlJobStateEventArgs> ControlJobStateChanged;
        public event EventHandler<ProcessJobStateEventArgs> ProcessJobStateChanged;

        /// <summary>
        /// Provides ActiveJob, HeadOfQueue and a searchable sequence of process jobs.
        /// MaterialArrived and the MATCHUPSEND check read this queue.
        /// </summary>
        private IProcessJobQueue processJobQueue = new ProcessJobQueue();
        /// <summary>
        /// Control job queue whose ActiveJob and HeadOfQueue decide what runs next. It is also
        /// passed whole to ControlJobQueueChanged listeners.
        /// </summary>
        private IControlJobQueue controlJobQueue = new ControlJobQueue();
        /// <summary>
        /// Set only by SelectJob when a control job starts executing at once.
        /// StateTransition(ControlJobState) acts on this job.
        /// </summary>
        private ControlJobObject _currentCJ = null;
        /// <summary>
        /// Process job most recently moved to SettingUp by SelectJob or StartJob.
        /// StateTransition(ProcessJobState) acts on it, and the CreateJob command compares against
        /// it.
        /// </summary>
        private ProcessJobObject _currentPJ = null;
        /// <summary>
        /// Allowed control job state changes as from/to pairs. StateTransition rejects any pair
        /// that is not listed here.
        /// </summary>
        private StateTransitions<ControlJobState> controlJobTransitions = new StateTransitions<ControlJobState>();
        private StateTransitions<ProcessJobState> processJobTransitions = new StateTransitions<ProcessJobState>();
        private ILogger logger = null;
        /// <summary>
        /// True only while an AbortJob or HOQStop cancels jobs. It stops ControlJob_StateChanged
        /// from starting or selecting the next job partway through the cancellation.
        /// </summary>
        private bool abortStop = false;

        /// <summary>
        /// Set through SetMessageHandler. Every reply goes through it, so it must be set before any
        /// message is handled while communicating.
        /// </summary>
        private MessageHandler messageHandler;

        /// <summary>
        /// Created in Init and nulled by Dispose. PostSecsMessage ignores posts while this is null
        /// or stopped.
        /// </summary>
        private ActiveMessageQueue messageQueue;

        #endregion

        #region Constructors

        /// <summary>
        /// EventStyle is stored before Init so that it is available once the queue exists. The
        /// logger must exist before the final Info call.
        /// </summary>
        public ProcessingManagementService(EventStyle style, int max) : this()
        {
            EventStyle = style;
            logger = LogManager.GetInstance().CreateLogger("ProcessManagement");
            Init();
            logger.Info("Processing manager service created");
        }

        /// <summary>
        /// Runs before the public constructor through this(). It wires the service to the object
        /// service and defines every transition that StateTransition will accept.
        /// </summary>
        private ProcessingManagementService()
        {
            //register services
            OssObjectService.Instance.RegisterService<ProcessJobObject, JobQueue>(new JobQueue());
            OssObjectService.Instance.RegisterService<ControlJobObject, JobQueue>(new JobQueue());

            // Fires for every object the shared service creates, including objects made by other
            // code. For control jobs this leads to auto-selection in
            // OssObjectService_ObjectCreated.
            OssObjectService.Instance.ObjectCreated += new EventHandler<OssObjectEventArgs>(OssObjectService_ObjectCreated);

            // Each Add names a from state, a to state and a number. StateTransition checks only
            // the from/to pair of the job's current state against these entries.
            controlJobTransitions.Add(ControlJobState.Null, ControlJobState.Queued, 1);
            controlJobTransitions.Add(ControlJobState.Queued, ControlJobState.Null, 2);
            controlJobTransitions.Add(ControlJobState.Queued, ControlJobState.Selected, 3);
            controlJobTransitions.Add(ControlJobState.Selected, ControlJobState.Queued, 4);
            controlJobTransitions.Add(ControlJobState.Selected, ControlJobState.Executing, 5);
            controlJobTransitions.Add(ControlJobState.Selected, ControlJobState.WaitingForStart, 6);
            controlJobTransitions.Add(ControlJobState.WaitingForStart, ControlJobState.Executing, 7);
            controlJobTransitions.Add(ControlJobState.Executing, ControlJobState.Paused, 8);
            controlJobTransitions.Add(ControlJobState.Paused, ControlJobState.Executing, 9);
            controlJobTransitions.Add(ControlJobState.Executing, ControlJobState.Completed, 10);
            controlJobTransitions.Add(ControlJobState.Active, ControlJobState.Completed, 11);
            controlJobTransitions.Add(ControlJobState.Active, ControlJobState.Completed, 12);
            controlJobTransitions.Add(ControlJobState.Completed, ControlJobState.Null, 13);

            // Process job transitions are checked against PRJobState in
            // StateTransition(ProcessJobState, ProcessJobObject). A pair missing from this list
            // makes that call return false.
            processJobTransitions.Add(ProcessJobState.Null, ProcessJobState.Queued, 1);
            processJobTransitions.Add(ProcessJobState.Queued, ProcessJobState.SettingUp, 2);
            processJobTransitions.Add(ProcessJobState.SettingUp, ProcessJobState.WaitingForStart, 3);
            processJobTransitions.Add(ProcessJobState.SettingUp, ProcessJobState.Processing, 4);
            processJobTransitions.Add(ProcessJobState.WaitingForStart, ProcessJobState.Processing, 5);
            processJobTransitions.Add(ProcessJobState.Processing, ProcessJobState.ProcessComplete, 6);
            processJobTransitions.Add(ProcessJobState.PostActive, ProcessJobState.Null, 7);
            processJobTransitions.Add(ProcessJobState.Executing, ProcessJobState.Pausing, 8);
            processJobTransitions.Add(ProcessJobState.Pausing, ProcessJobState.Paused, 9);
            processJobTransitions.Add(ProcessJobState.Pause, ProcessJobState.Executing, 10);
            processJobTransitions.Add(ProcessJobState.Executing, ProcessJobState.Stopping, 11);
            processJobTransitions.Add(ProcessJobState.Pause, ProcessJobState.Stopping, 12);
            processJobTransitions.Add(ProcessJobState.Executing, ProcessJobState.Aborting, 13);
            processJobTransitions.Add(ProcessJobState.Stopping, ProcessJobState.Aborting, 14);
            processJobTransitions.Add(ProcessJobState.Pause, ProcessJobState.Aborting, 15);
            processJobTransitions.Add(ProcessJobState.Aborting, ProcessJobState.Aborted, 16);
            processJobTransitions.Add(ProcessJobState.Stopping, ProcessJobState.Stopped, 17);
            processJobTransitions.Add(ProcessJobState.Queued, ProcessJobState.Null, 18);
        }

        #endregion

        #region Event Handling
        /// <summary>
        /// Advances the control job queue when a job completes, but not during abort or stop. It
        /// dequeues the next job and sends it StartJob, then selects the head of queue if nothing
        /// is active. For example, if job A completes with B queued, B is dequeued and started.
        /// </summary>
        private void ControlJob_StateChanged(object sender, ControlJobStateEventArgs e)
        {
            if (e.Job == null) return;

            // The abortStop check keeps the cancellation loops in
            // PerformCommand(ControlJobCommand) from starting new jobs while they are still
            // running.
            if (e.Current == ControlJobState.Completed && !abortStop)
            {
                ControlJobObject h = controlJobQueue.Dequeue();

                if (h != null) PerformCommand(ControlJobCommand.StartJob, h);

                // SelectJob returns false for a null head or a head that is not Queued. An empty
                // queue therefore leaves nothing selected.
                if (controlJobQueue.ActiveJob == null) SelectJob(controlJobQueue.HeadOfQueue);
            }            
        }

        /// <summary>
        /// Entry point for received transactions. Every host message handled by this service goes
        /// through ProcessMessage from here.
        /// </summary>
        private void messageQueue_NewMessageReceived(object sender, MessageQueueEventArgs e)
        {
            ProcessMessage(e.Transaction);
        }

        private void messageQueue_SendMessageEvent(object sender, MessageQueueEventArgs e)
        {
            // The message is sent only while communicating. Otherwise it is dropped without an
            // error.
            if (CommunicationStateModel.Instance.IsCommunicating) messageHandler.SendMessage(e.Transaction, 5000);
        }

        /// <summary>
        /// Completes a control job once all of its process jobs have reached PostActive. The owning
        /// job is the first Active control job whose CurrentPRJob contains this process job.
        /// </summary>
        private void ProcessJob_StateChanged(object sender, ProcessJobStateEventArgs e)
        {
            ProcessJobObject pj = e.Job;

            if (pj == null) return;

            if (pj.IsInState(ProcessJobState.PostActive))
            {
                ControlJobObject cj = controlJobQueue.FirstOrDefault(p => p.IsInState(ControlJobState.Active) && p.CurrentPRJob.Contains(pj));

                // For example, with PJ1 and PJ2 under one control job, PJ1 reaching PostActive
                // does nothing. When PJ2 also arrives there, the control job is moved to
                // Completed, if the table allows that change from its current state.
                if (cj != null && cj.ProcessingCtrlSpec.Keys.All(p => p.IsInState(ProcessJobState.PostActive))) this.StateTransition(ControlJobState.Completed, cj);
            }
        }

        /// <summary>
        /// Handles objects created in the object service. Only control jobs are handled here; other
        /// object types are ignored.
        /// </summary>
        private void OssObjectService_ObjectCreated(object sender, OssObjectEventArgs e)
        {
            if (e.Object is ControlJobObject)
            {
                // A new control job is moved to Selected only when no queued job is already
                // Selected. StateTransition also needs the new job's current state to allow that
                // change.
                if (!controlJobQueue.Any(p => p.State == ControlJobState.Selected)) this.StateTransition(ControlJobState.Selected, e.Object as ControlJobObject);

                // The create request event is raised whether or not the selection above succeeded.
                this.OnControlJobCreateRequest(new ControlJobAckEventArgs(e.Object as ControlJobObject));
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The On* methods raise their events only when a handler is attached. A subclass can
        /// override them to intercept or add to the notifications.
        /// </summary>
        protected virtual void OnControlJobCommandRequest(ControlJobCommandEventArgs e)
        {
            if (ControlJobCommandRequest != null) ControlJobCommandRequest(this, e);
        }

        protected virtual void OnControlJobCreateRequest(ControlJobAckEventArgs e)
        {
            if (ControlJobCreateRequest != null) ControlJobCreateRequest(this, e);
        }

        protected virtual void OnControlJobQueueChanged(ControlJobQueueChangedEventArgs e)
        {
            if (ControlJobQueueChanged != null) ControlJobQueueChanged(this, e);
        }

        protected virtual void OnProcessJobCommandRequest(ProcessJobCommandEventArgs e)
        {
            if (ProcessJobCommandRequest != null) ProcessJobCommandRequest(this, e);
        }

        protected virtual void OnProcessJobCreateRequest(ProcessJobAckEventArgs e)
        {
            if (ProcessJobCreateRequest != null) ProcessJobCreateRequest(this, e);
        }

        protected virtual void OnControlJobStateChanged(ControlJobStateEventArgs e)
        {
            if (ControlJobStateChanged != null) ControlJobStateChanged(this, e);
        }

        protected virtual void OnProcessJobStateChanged(ProcessJobStateEventArgs e)
        {
            if (ProcessJobStateChanged != null) ProcessJobStateChanged(this, e);
        }



        #endregion

        #region Public Methods



        /// <summary>
        /// Applies the same selection rule as object creation. The job is not put into any queue
        /// here.
        /// </summary>
        public void AddControlJob(ControlJobObject job)
        {
            if (!controlJobQueue.Any(p => p.State == ControlJobState.Selected)) this.StateTransition(ControlJobState.Selected, job);
        }

        public void AddProcessJob(ProcessJobObject job)
        {
        }

        /// <summary>
        /// After this call messageQueue is null, so PostSecsMessage ignores later transactions.
        /// </summary>
        public void Dispose()
        {
            if (messageQueue != null)
                messageQueue.Dispose();
            messageQueue = null;

        }

        /// <summary>
        /// Set once in the public constructor and read-only from outside.
        /// </summary>
        public EventStyle EventStyle { get; private set; }

        /// <summary>
        /// Reads from the object service rather than the queues, so it returns every registered job
        /// whatever its state.
        /// </summary>
        public IEnumerable<ControlJobObject> GetAllControlJobs()
        {
            return OssObjectService.Instance.GetObjects<ControlJobObject>();
        }

        public IEnumerable<ProcessJobObject> GetAllProcessJobs()
        {
            return OssObjectService.Instance.GetObjects<ProcessJobObject>();
        }

        /// <summary>
        /// Tells the message routing which kind of messages this consumer takes.
        /// </summary>
        public MessageIdentifier GetIdentifier()
        {
            return MessageIdentifier.CommunicationProcessing;
        }

        /// <summary>
        /// Runs queue-wide control job commands. It returns false when control jobs are disabled or
        /// the command is not handled here. AbortJob and HOQStop take the same steps: they deselect
        /// every Queued job, and if the active job is still Selected or WaitingForStart, cancel its
        /// process jobs and complete it.
        /// </summary>
        public bool PerformCommand(ControlJobCommand cmd)
        {
            if (!UseControlJobs) return false;

            ControlJobObject h = null;

            switch (cmd)
            {
                case ControlJobCommand.AbortJob:
                    // Set before the cancelling starts and cleared after it, so completions raised
                    // in between do not advance the queue.
                    abortStop = true;
                    CancelAllControlJobs();
                    h = controlJobQueue.ActiveJob;

                    if (h != null && (h.State == ControlJobState.Selected || h.State == ControlJobState.WaitingForStart))
                    {
                        foreach (var kv in h.ProcessingCtrlSpec)
                        {
                            PerformCommand(ProcessJobCommand.CancelJob, kv.Key);
                        }
                        // Calls Transition directly, so the transition table is not consulted and
                        // this class raises no ControlJobStateChanged event.
                        h.Transition(ControlJobState.Completed);
                    }
                    abortStop = false;

                    break;
                case ControlJobCommand.HOQStop:
                    abortStop = true;
                    CancelAllControlJobs();
                    h = controlJobQueue.ActiveJob;

                    if (h != null && (h.IsInState(ControlJobState.Selected) || h.IsInState(ControlJobState.WaitingForStart)))
                    {
                        foreach (var kv in h.ProcessingCtrlSpec)
                        {
                            PerformCommand(ProcessJobCommand.CancelJob, kv.Key);
                        }
                        h.Transition(ControlJobState.Completed);
                    }
                    abortStop = false;

                    break;
                case ControlJobCommand.StartJob:
                    // Starts the first control job found in WaitingForStart. Its first process job
                    // goes to SettingUp and becomes the current process job.
                    h = OssObjectService.Instance.GetObject<ControlJobObject>(p => p.IsInState(ControlJobState.WaitingForStart));
                    if (h == null) return false;

                    // First() throws InvalidOperationException if the job has no process jobs, so
                    // an empty spec ends in an exception rather than a false result.
                    ProcessJobObject j = h.ProcessingCtrlSpec.First().Key;
                    if (j == null) return false;

                    h.Transition(ControlJobState.Executing);
                    j.Transition(ProcessJobState.SettingUp);
                    this._currentPJ = j;

                    break;
                case ControlJobCommand.DeselectJobs:
                    // Deselects only the jobs that are still Queued, and does nothing to the
                    // active job.
                    CancelAllControlJobs();

                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts four commands without changing any state and rejects all others.
        /// </summary>
        public bool PerformCommand(ProcessJobCommand cmd)
        {
            switch (cmd)
            {
                case ProcessJobCommand.CreateJob:
                case ProcessJobCommand.PauseJob:
                case ProcessJobCommand.Resume:
                case ProcessJobCommand.StopJob:
                    // Maximum scope!
                    break;
                default:
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Runs a command for one control job and returns whether it was carried out. HOQStop and
        /// AbortJob ignore the job argument, run the queue-wide version, and report a queue change
        /// only on success.
        /// </summary>
        public bool PerformCommand(ControlJobCommand cmd, ControlJobObject job)
        {
            if (!UseControlJobs) return false;

            switch (cmd)
            {
                case ControlJobCommand.HOQStop:
                case ControlJobCommand.AbortJob:
                    if (PerformCommand(cmd))
                    {
                        OnControlJobQueueChanged(new ControlJobQueueChangedEventArgs(controlJobQueue));
                        return true;
                    }
                    else return false;
                case ControlJobCommand.DeselectJobs:
                    // Only Queued or Completed jobs can be deselected. Their process jobs are
                    // cancelled, ignoring each result, and the job is removed from the object
                    // service. Jobs in any other state return false.
                    if (job.IsInState(ControlJobState.Queued))
                    {
                        foreach (var kv in job.ProcessingCtrlSpec) PerformCommand(ProcessJobCommand.CancelJob, kv.Key);
                        OssObjectService.Instance.Remove(job);
                        OnControlJobQueueChanged(new ControlJobQueueChangedEventArgs(controlJobQueue));
                    }
                    else if (job.IsInState(ControlJobState.Completed))
                    {
                        foreach (var kv in job.ProcessingCtrlSpec) PerformCommand(ProcessJobCommand.CancelJob, kv.Key);
                        OssObjectService.Instance.Remove(job);
                        OnControlJobQueueChanged(new ControlJobQueueChangedEventArgs(controlJobQueue));
                    }
                    else return false;
                    break;
                case ControlJobCommand.SelectloadedJobs:
                    // Sends a Selected job back to Queued and then makes it head of queue.
                    if (job.IsInState(ControlJobState.Selected))
                    {
                        job.Transition(ControlJobState.Queued);
                        SetHeadOfQueue(job);
                    }
                    else return false;
                    break;
                case ControlJobCommand.SetHOQ:
                    SetHeadOfQueue(job);
                    break;
                // Succeeds only if the given job is the one waiting for start. Because &&
                // short-circuits, the global StartJob runs only after that check passes.
                case ControlJobCommand.StartJob: return job == OssObjectService.Instance.GetObject<ControlJobObject>(p => p.IsInState(ControlJobState.WaitingForStart)) && PerformCommand(cmd);
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Drops the error list returned by the full overload, so callers get only the true or
        /// false result.
        /// </summary>
        public bool PerformCommand(ProcessJobCommand cmd, ProcessJobObject job)
        {
            Dictionary<ErrorCode, string> errorList;
            return PerformCommand(cmd, job, out errorList);
        }

        /// <summary>
        /// Resolves the id through the object service and then uses the object-based overload.
        /// </summary>
        public bool PerformCommand(ControlJobCommand cmd, string jobID)
        {
            return PerformCommand(cmd, OssObjectService.Instance.GetObject<ControlJobObject>(jobID));
        }

        public bool PerformCommand(ProcessJobCommand cmd, string jobID)
        {
            return PerformCommand(cmd, OssObjectService.Instance.GetObject<ProcessJobObject>(jobID));
        }

        public bool PerformCommand(ProcessJobCommand cmd, string jobID, out Dictionary<ErrorCode, string> errorList)
        {
            return PerformCommand(cmd, OssObjectService.Instance.GetObject<ProcessJobObject>(jobID), out errorList);
        }

        /// <summary>
        /// Checks whether a process job command can apply, and for CreateJob and CancelJob removes
        /// jobs. errorList always comes back as a new empty dictionary. PauseJob, Resume and
        /// StopJob only check the job's state and change nothing.
        /// </summary>
        public bool PerformCommand(ProcessJobCommand cmd, ProcessJobObject job, out Dictionary<ErrorCode, string> errorList)
        {
            errorList = new Dictionary<ErrorCode,string>();
            ProcessJobObject activeProcessJob = processJobQueue.ActiveJob;

            switch (cmd)
            {
                case ProcessJobCommand.CreateJob:
                    // For CreateJob, a Queued job is removed. Any other job, including the current
                    // process job, is left alone, and the call still returns true.
                    if (job.IsInState(ProcessJobState.Queued)) OssObjectService.Instance.Remove(job);
                    else if (job == _currentPJ){}
                    break;
                case ProcessJobCommand.CancelJob:
                    // CancelJob removes only Queued or PostActive jobs. For example, a Processing
                    // job makes it return false and stay registered.
                    if (job.IsInState(ProcessJobState.Queued)) OssObjectService.Instance.Remove(job);
                    else if (job.IsInState(ProcessJobState.PostActive)) OssObjectService.Instance.Remove(job);
                    else return false;
                    break;
                case ProcessJobCommand.PauseJob:
                    if (!job.IsInState(ProcessJobState.Executing) && !job.IsInState(ProcessJobState.Pause)) return false;
                    break;
                case ProcessJobCommand.Resume:
                    if (!job.IsInState(ProcessJobState.Pause)) return false;
                    break;
                case ProcessJobCommand.StopJob:
                    if (!job.IsInState(ProcessJobState.Pause)) return false;
                    break;
                case ProcessJobCommand.MATCHUPSEND:
                    // MATCHUPSEND needs an active process job and the job to belong to the active
                    // control job's processing spec.
                    if (activeProcessJob == null) return false;
                    if (!controlJobQueue.ActiveJob.ProcessingCtrlSpec.ContainsKey(job)) return false;
                    break;
                default:
                    // Maximum scope!
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Hands the transaction to the message queue. The handlers attached in Init deal with its
        /// received and send events.
        /// </summary>
        public void PostSecsMessage(Transaction transaction)
        {
            if (messageQueue != null && !messageQueue.Stopped)
                messageQueue.DispatchMessage(transaction);
        }

        /// <summary>
        /// Selects a Queued control job and then either waits for a start command or begins
        /// executing. It returns false for null, a job that is not Queued, a null first process
        /// job, or a refused Queued-to-Selected change.
        /// </summary>
        public bool SelectJob(ControlJobObject job)
        {
            if (job != null && job.IsInState(ControlJobState.Queued))
            {
                // Only the first process job in the spec is started. First() throws if the spec is
                // empty.
                ProcessJobObject pj = job.ProcessingCtrlSpec.First().Key;
                if (pj == null) return false;

                if (!this.StateTransition(ControlJobState.Selected, job)) return false;

                // With StartMethod true the job goes Selected to WaitingForStart and later needs
                // StartJob. Otherwise it is forced to Executing and its first process job to
                // SettingUp.
                if (job.StartMethod) this.StateTransition(ControlJobState.WaitingForStart, job);
                else
                {
                    job.Transition(ControlJobState.Executing);
                    pj.Transition(ProcessJobState.SettingUp);
                    this._currentPJ = pj;
                    this._currentCJ = job;
                }

                // The queue change is reported on both paths, once the job is selected.
                OnControlJobQueueChanged(new ControlJobQueueChangedEventArgs(controlJobQueue));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing and raises no event when the job is already head of queue, so listeners are
        /// not notified twice.
        /// </summary>
        public void SetHeadOfQueue(ControlJobObject job)
        {
            if (job == controlJobQueue.HeadOfQueue) return;
            controlJobQueue.SetHeadOfQueue(job);
            OnControlJobQueueChanged(new ControlJobQueueChangedEventArgs(controlJobQueue));
        }

        public void SetMessageHandler(MessageHandler handler)
        {
            messageHandler = handler;
        }

        /// <summary>
        /// Acts on _currentCJ, which holds a value only after SelectJob started a job directly.
        /// </summary>
        public bool StateTransition(ControlJobState to)
        {
            return this.StateTransition(to, this._currentCJ);
        }

        public bool StateTransition(ProcessJobState to)
        {
            return this.StateTransition(to, this._currentPJ);
        }

        /// <summary>
        /// Applies a change only when the from/to pair is in the table. For example, Queued to
        /// Selected is allowed, but Queued to Executing returns false and leaves the job as it was.
        /// On success, listeners get the old and new states.
        /// </summary>
        public bool StateTransition(ControlJobState to, ControlJobObject job)
        {
            if (this.controlJobTransitions.Contains(job.State, to))
            {
                ControlJobState from = job.State;
                job.Transition(to);
                OnControlJobStateChanged(new ControlJobStateEventArgs(job, from, to));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works the same way for process jobs using PRJobState. For example, Queued to SettingUp
        /// is allowed, so MaterialArrived can use it.
        /// </summary>
        public bool StateTransition(ProcessJobState to, ProcessJobObject job)
        {
            if (this.processJobTransitions.Contains(job.PRJobState, to))
            {
                ProcessJobState from = job.PRJobState;
                job.Transition(to);
                OnProcessJobStateChanged(new ProcessJobStateEventArgs(job, from, to));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Defaults to false, and while false every control job PerformCommand overload returns
        /// false at once.
        /// </summary>
        public bool UseControlJobs { get; set; }

        /// <summary>
        /// Starts setup for the first queued process job whose material name list contains the id.
        /// If no job matches, or the transition is refused, nothing happens.
        /// </summary>
        public void MaterialArrived(string mtlID)
        {
            ProcessJobObject job = processJobQueue.FirstOrDefault(p => p.PRMtlNameList.Contains(mtlID));

            if (job != null) this.StateTransition(ProcessJobState.SettingUp, job);
        }

        public void MaterialArrived(CarrierObject carrier)
        {
            // The carrier ID is used as the material name when matching process jobs.
            this.MaterialArrived(carrier.CarrierID);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only Queued control jobs are affected. Each goes through DeselectJobs, which cancels its
        /// process jobs and removes it from the object service.
        /// </summary>
        private void CancelAllControlJobs()
        {
            // only stop, if thei are joobs in the queue.
            foreach (ControlJobObject cj in OssObjectService.Instance.GetObjects<ControlJobObject>(p=>p.IsInState(ControlJobState.Queued)))
            {
                PerformCommand(ControlJobCommand.DeselectJobs, cj);
            }
        }

        /// <summary>
        /// Handles a control job command: item 0 is the job id, and item 1 is a one-byte command
        /// cast to ControlJobCommand.
        /// </summary>
        private void ProcessControlJobCommand(Transaction transaction)
        {
            ListItem l = transaction.Primary.Item as ListItem;
            string cjId = (l.Items[0] as AsciiItem).Value;
            ControlJobObject job = OssObjectService.Instance.GetObject<ControlJobObject>(cjId);
            ControlJobCommand cjc = (ControlJobCommand)(l.Items[1] as UInt1Item).Value;

            ControlJobCommandEventArgs args = new ControlJobCommandEventArgs(job, cjc);
            this.OnControlJobCommandRequest(args);
            // The command runs only if a handler set Acka. The reply carries Acka, not the result
            // of PerformCommand.
            if (args.Acka)  this.PerformCommand(cjc, job);

            ControlJobCommandAcknowledgeMessage m = ControlJobCommandAcknowledgeMessage.Create(args.Acka, new ListItem());
            transaction.AddSecondary(m);
            logger.Debug(transaction.Secondary.ToShortString());
            if (CommunicationStateModel.Instance.IsCommunicating) messageHandler.SendMessage(transaction, 5000);
        }

        /// <summary>
        /// Handles a process job dequeue request. A non-empty list removes each named job whatever
        /// its state and lists unknown ids as not acknowledged. An empty list removes every Queued
        /// job and acknowledges them all. For example, [A, X] with only A registered gives ack [A]
        /// and nack [X].
        /// </summary>
        private void ProcessDequeeProcessJobs(Transaction transaction)
        {
            ListItem l = transaction.Primary.Item as ListItem;
            List<AsciiItem> ackList = new List<AsciiItem>();
            List<AsciiItem> nackList = new List<AsciiItem>();
            PRJobDequeueAcknowledgeMessage m = null;


            // Remove only jobs which are in the list
            if (l.Length > 0)
            {
                ProcessJobObject job;
                foreach (AsciiItem i in l.Items)
                {
                    job = OssObjectService.Instance.GetObject<ProcessJobObject>(i.Value);
                    if (job != null)
                    {
                        OssObjectService.Instance.Remove(job);
                        ackList.Add(i);
                    }
                    else nackList.Add(new AsciiItem(i.Value));
                }

            }
            // Remove all Process Jobs
            else
            {
                // The ids are collected before the bulk Remove so that the reply can list the jobs
                // being removed.
                foreach (ProcessJobObject job in OssObjectService.Instance.GetObjects<ProcessJobObject>(p => p.IsInState(ProcessJobState.Queued)))
                {
                    ackList.Add(new AsciiItem(job.ObjId));
                }

                OssObjectService.Instance.Remove<ProcessJobObject>(p => p.IsInState(ProcessJobState.Queued));
            }
            m = PRJobDequeueAcknowledgeMessage.Create(ackList, nackList);
            transaction.AddSecondary(m);
            logger.Debug(transaction.Secondary.ToShortString());
            if (CommunicationStateModel.Instance.IsCommunicating) messageHandler.SendMessage(transaction, 5000);
        }

        /// <summary>
        /// Replies with every registered process job paired with its state, encoded as a one-byte
        /// unsigned item.
        /// </summary>
        private void ProcessGetAllProcessJobs(Transaction transaction)
        {
            
            PRGetAllJobsSendMessage m = null;

            IEnumerable<ProcessJobObject> allPrj = OssObjectService.Instance.GetObjects<ProcessJobObject>();

            Dictionary<AsciiItem, INumericItem> al = new Dictionary<AsciiItem, INumericItem>();
            foreach (var prj in allPrj)
            {
                // Convert.ToByte throws OverflowException for values above 255. ProcessMessage
                // would catch that exception, and no reply would be sent.
                byte prjS = Convert.ToByte(prj.PRJobState.ToAttributeItemValue());
                al.Add(prj.ObjId, new UInt1Item(prjS));
            }
            m = PRGetAllJobsSendMessage.Create(al);
            transaction.AddSecondary(m);
            logger.Debug(transaction.Secondary.ToShortString());
            if (CommunicationStateModel.Instance.IsCommunicating) messageHandler.SendMessage(transaction, 5000);
        }

        /// <summary>
        /// Dispatches on stream 16 function numbers. Unmatched messages get no reply. Any exception
        /// is logged by its message only, and the transaction is left without a reply.
        /// </summary>
        private void ProcessMessage(Transaction transaction)
        {
            try
            {
                if(transaction.Primary.IsMessage(16, 3))
                {
                    this.ProcessProcessJobCreateRequest(transaction);
                }
                else if (transaction.Primary.IsMessage(16, 11))
                {
                    this.ProcessPRJobCreateEnh(transaction);
                }
                else if (transaction.Primary.IsMessage(16, 15))
                {
                    this.ProcessPRJobMultiCreate(transaction);
                }
                else if (transaction.Primary.IsMessage(16, 17))
                {
                    this.ProcessDequeeProcessJobs(transaction);
                }
                else if (transaction.Primary.IsMessage(16, 19))
                {
                    this.ProcessGetAllProcessJobs(transaction);
                }
                else if (transaction.Primary.IsMessage(16, 27))
                {
                    this.ProcessControlJobCommand(transaction);
                }
            }
            catch(Exception e)
            {
                logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Creates a process job under a newly generated id. A handler can veto it through Acka,
        /// and the object service decides whether the Add succeeds. An accepted job's id goes into
        /// the result list. In the reply, the result list is followed by a list of the ack flag and
        /// errors.
        /// </summary>
        private void ProcessProcessJobCreateRequest(Transaction transaction)
        {
            ListItem l = transaction.Primary.Item as ListItem;
            
            ListItem resl = new ListItem();

            bool ackaObj = true;
            ErrorCollection errorList = new ErrorCollection();
            string prJobId = ProcessJobObject.GenerateID();
            string recipeId = l[1].Value.ToString();

            ProcessJobObject prJob = new ProcessJobObject(prJobId, l, 16, 3);
            ProcessJobAckEventArgs args = new ProcessJobAckEventArgs(prJob, ackaObj, errorList);

            // An id that already exists forces a negative ack without asking the handlers.
            if (OssObjectService.Instance.GetObject<ProcessJobObject>(prJobId) != null)
            {
                ackaObj = false;
            }
            else
            {
                this.OnProcessJobCreateRequest(args);
                ackaObj = args.Acka && OssObjectService.Instance.Add(args.Job);
            }

            if (ackaObj)
            {
                resl.AddItem(new AsciiItem(args.Job.ObjId));
            }
            else
            {
                args.Errors.Add(new ErrorItem(ErrorCode.AlreadyExistsControlJob, "ProcessJobObject with ID '" + args.Job.ObjId + "' already exists"));

            }

            PRJobCreateEnhAcknowledgeMessage m = PRJobCreateEnhAcknowledgeMessage.Create(new ListItem(resl, new ListItem(new BooleanItem(ackaObj), errorList.ToListItem())));
            transaction.AddSecondary(m);
            logger.Debug(transaction.Secondary.ToShortString());
            if (CommunicationStateModel.Instance.IsCommunicating) messageHandler.SendMessage(transaction, 5000);
        }

        /// <summary>
        /// Parses the job id from item 1 and the command name from item 2, case-insensitively.
        /// Enum.Parse throws ArgumentException for unknown names. The command runs whatever Acka
        /// the handler set, and the reply reports Acka.
        /// </summary>
        private void ProcessPRJobCommand(Transaction transaction)
        {
            ListItem l = transaction.Primary.Item as ListItem;
            
            string prjId = (l[1] as AsciiItem).Value;
            ProcessJobCommand prjc = (ProcessJobCommand)Enum.Parse(typeof(ProcessJobCommand), (l[2] as AsciiItem).Value, true);

            ProcessJobObject job = OssObjectService.Instance.GetObject<ProcessJobObject>(prjId);
            ProcessJobCommandEventArgs args = null;

            if ((l[3] as ListItem).Length > 0)
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                foreach (ListItem li in (l[3] as ListItem).Items)
                {
                    param.Add((li[0] as AsciiItem).Value, li[1].ToString());
                }
                args = new ProcessJobCommandEventArgs(job, prjc);
            }
            else
            {
                args = new ProcessJobCommandEventArgs(job, prjc);
            }

            this.OnProcessJobCommandRequest(args);
            this.PerformCommand(prjc, job);

            ControlJobCommandAcknowledgeMessage m = ControlJobCommandAcknowledgeMessage.Create(args.Acka, new ListItem());
            transaction.AddSecondary(m);
            logger.Debug(transaction.Secondary.ToShortString());
            if (CommunicationStateModel.Instance.IsCommunicating) messageHandler.SendMessage(transaction, 5000);
        }

        /// <summary>
        /// Handles an enhanced process job create. The first element is removed in place from the
        /// received list, so the job id is read from what was the second element. The object is
        /// built from the items that remain.
        /// </summary>
        private void ProcessPRJobCreateEnh(Transaction transaction)
        {
            ListItem l = transaction.Primary.Item as ListItem;
            
            ListItem resl = new ListItem();

            bool ackaObj = true;
            ErrorCollection errorList = new ErrorCollection();
            
            l.RemoveItem(l[0]);
            string jobID = null;
            jobID = l[0].Value.ToString();
            ProcessJobObject prJob;
            if (jobID != null)
            {
                prJob = new ProcessJobObject(jobID, l, 16, 11);
            }
            else
            {
                throw new Common.CustomException.SecsLibException("Can't find any ObjID in Item");
            }

            ProcessJobAckEventArgs args = new ProcessJobAckEventArgs(prJob, ackaObj, errorList);
            this.OnProcessJobCreateRequest(args);
            ackaObj = args.Acka;

            // The object service is asked to add the job only when the handler accepted it, and a
            // failed Add turns the ack negative.
            if (args.Acka)
            {
                ackaObj = OssObjectService.Instance.Add(args.Job);
                if (ackaObj)
                {
                    resl.AddItem(new AsciiItem(args.Job.ObjId));
                }
                else
                {
                    args.Errors.Add(new ErrorItem(ErrorCode.AlreadyExistsControlJob, "ProcessJobObject with ID '" + args.Job.ObjId + "' already exists"));

                }
            }
            
            PRJobCreateEnhAcknowledgeMessage m = PRJobCreateEnhAcknowledgeMessage.Create(new ListItem(resl, new ListItem(new BooleanItem(ackaObj), errorList.ToListItem())));
            transaction.AddSecondary(m);
            
            logger.Debug(transaction.Secondary.ToShortString());
            if (CommunicationStateModel.Instance.IsCommunicating) messageHandler.SendMessage(transaction, 5000);
        }

        /// <summary>
        /// Creates several jobs from the request list, the second element of the primary, one per
        /// inner list whose first item is the id. One rejection makes the overall ack false. For
        /// example, with jobs 1, 2 and 3 where 2 is rejected, ids 1 and 3 are returned and the ack
        /// is false.
        /// </summary>
        private void ProcessPRJobMultiCreate(Transaction transaction)
        {

            ListItem REQ = (transaction.Primary.Item as ListItem).Items[1] as ListItem;

            ListItem resl = new ListItem();

            bool ackaObj = true;
            ErrorCollection errorList = new ErrorCollection();

            foreach (Item i in (REQ as ListItem).Items)
            {
                string jobID = null;


                jobID = ((i as ListItem)[0].Value).ToString();
                
                ProcessJobObject prJob;
                if (jobID != null)
                {
                    prJob = new ProcessJobObject(jobID, i, 16, 15);
                }
                else
                {
                    // Throwing here ends the whole message with no reply, but jobs added earlier
                    // in the loop stay registered.
                    throw new Common.CustomException.SecsLibException("Can't find any ObjID in Item");
                }


                ProcessJobAckEventArgs args = new ProcessJobAckEventArgs(prJob);

                this.OnProcessJobCreateRequest(args);

                // Errors from a rejected job are not collected. Only accepted jobs add their
                // errors, including a failed Add, to the reply.
                if (!args.Acka)
                {
                    ackaObj = false;
                }
                else
                {
                    if (args.Acka)
                    {
                        if (OssObjectService.Instance.Add(args.Job))
                        {
                            resl.AddItem(new AsciiItem(args.Job.ObjId));
                        }
                        else
                        {
                            args.Errors.Add(new ErrorItem(ErrorCode.AlreadyExistsControlJob, "ProcessJobObject with ID '" + args.Job.ObjId + "' already exists"));
                        }
                    }
                    errorList.AddRange(args.Errors);
                }
            }

            PRJobMultiCreateAcknowledgeMessage m = PRJobMultiCreateAcknowledgeMessage.Create((new ListItem(resl, new ListItem(new BooleanItem(ackaObj), errorList.ToListItem()))));

            transaction.AddSecondary(m);
            logger.Debug(transaction.Secondary.ToShortString());
            if (CommunicationStateModel.Instance.IsCommunicating) messageHandler.SendMessage(transaction, 5000);
        }

        #endregion
    

        #region IStandardModule Members

        /// <summary>
        /// Called from the public constructor. It creates the queue and attaches the receive and
        /// send handlers that drive ProcessMessage and outgoing messages.
        /// </summary>
        public void Init()
        {
            messageQueue = new ActiveMessageQueue();
            messageQueue.NewMessageReceived += new EventHandler<MessageQueueEventArgs>(messageQueue_NewMessageReceived);
            messageQueue.SendMessageEvent += new EventHandler<MessageQueueEventArgs>(messageQueue_SendMessageEvent);
        }

        #endregion

    }

}
