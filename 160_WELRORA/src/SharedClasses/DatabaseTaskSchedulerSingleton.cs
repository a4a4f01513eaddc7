using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Class used to offload database (SQL) access from the UI thread
    /// Requests to store/retrieve data are forwarded to a background task.
    /// 
    /// For a class to be stored or retrieved, it should implement the IDatabasePersistent interface.
    /// 
    /// The HandleException function is a global function and will decide what to do based on the type of exception
    /// 
    /// From a UI standpoint, it can be chosen to don't respond to any changes as long as the Busy indicator is true.
    /// </summary>
    public sealed class DatabaseTaskSchedulerSingleton : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        /// <summary>
        /// Create a singleton instance of the DatabaseTaskSchedulerSingleton
        /// </summary>
        private DatabaseTaskSchedulerSingleton()
        {
        }
        /// <summary>
        /// The singleton instance of this class
        /// </summary>
        public static DatabaseTaskSchedulerSingleton Instance { get; } = new DatabaseTaskSchedulerSingleton();

        /// <summary>
        /// Create a task in the background.
        /// </summary>
        /// <param name="action">The actual task to be executed in the background.</param>
        /// <param name="callername">the name of the caller</param>
        /// <returns>the task that was created to execute the background handling</returns>
        public Task StartDatabaseTask(Action action, string callername)
        {
            // We really need / want to be in control of the databaseTask / Should be the only one to run an action
            StopRunningTask();

            // The previous task has completed by now, because StopRunningTask waits for it;
            // Task.Dispose requires a completed task and throws otherwise.
            if (_runningTask != null)
                _runningTask.Dispose();

            //Create a cancellation token to stop / cancel the background process.
            _databaseActionCancelation = new CancellationTokenSource();

            // Busy is raised before the new task starts, so Finish, which clears it from inside
            // the task, cannot run before this assignment and leave Busy stuck at true.
            Busy = true;    // This implicitly asserts that StopRunningTask has finished.

            // The token is passed only to the Task constructor, so it prevents the action from
            // starting if cancelled before Start; once running, the action has to poll IsCanceled
            // itself to stop early.
            _runningTask = new Task(WrapAroundAction(action, callername), _databaseActionCancelation.Token);
            _runningTask.Start();
            return _runningTask;
        }

        public Task AwaitRunningTask()
        {
            // The caller gets the real task only while it is still marked busy; otherwise it gets
            // a shared completed task, so awaiting never blocks on a finished or absent task.
            if (Busy && _runningTask != null)
                return _runningTask;
            else
                return FlyWeightEmptyTask;
        }

        /// <summary>
        /// Wrap around and retry several times or until successful the given delegate
        /// </summary>
        /// <param name="action"></param>
        /// <param name="callername"></param>
        /// <returns></returns>
        private Action WrapAroundAction(Action action, string callername)
        {
            // Runs the action up to five times, sleeping 100 ms after each failure. Earlier
            // failures are logged as expected warnings and only the fifth one goes through
            // HandleException. Exceptions never leave the delegate, so the returned task does not
            // fault.
            Action result = delegate ()
            {
                Utils45.LogStartBackgroundTask("StartDatabaseTask." + callername, GetType().Name);
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                bool succes = false;
                int tries = 5;
                for (int i = 0; i < tries; i++)
                {
                    try
                    {
                        action();
                        // exit the loop (and never catch any exception)
                        succes = true;
                        break; // don't do anything else.
                    }
                    catch (Exception ex)
                    {
                        // in case we didn't manage to create the database, log the exception
                        if (i < tries - 1)
                            Utils.HandleExpectedException(ex);    // just warning, we will retry
                        else
                            Utils.HandleException(ex);     // the real thing, unsuccessful final try
                    }
                    finally
                    {
                        // Also runs after the fifth failure, so a fully failed run adds one more
                        // 100 ms pause before the delegate ends.
                        if (!succes)
                            Thread.Sleep(100); // try again soon
                    }
                    if (succes)
                    {
                        // Finish is called here on success, and after the loop when all tries
                        // have failed, so Busy is cleared in both cases.
                        Finish();   // set Busy = false, so the databaseTask can start a new task
                        stopwatch.Stop();
                        // The count i + 1 is 1-based; success on the third attempt logs "number of
                        // tries: 3/5".
                        Utils45.LogEndBackgroundTask(string.Format("{0}.{1}, elapsed time: {2} [ms], number of tries: {3}/{4}", nameof(StartDatabaseTask), callername, stopwatch.ElapsedMilliseconds, i + 1, tries), GetType().Name);
                        return;
                    }
                }
                Finish();   // all tries failed; set Busy = false, so a new task can start
            };
            return result;
        }

        /// <summary>
        /// Cancel the current running task.
        /// </summary>
        /// <returns>the task that is running and now processing the cancel request</returns>
        public Task StopRunningTask()
        {
            // did we already cancel?
            if (Busy)
            {
                // request to cancel
                _databaseActionCancelation?.Cancel();
            }
            // We really need / want to be in control of the databaseTask / Should be the only one to run an action
            if (_runningTask != null)
            {
                // Wait until the database task is no longer executing anything
                do
                    Thread.Sleep(5);
                while (!_runningTask.IsCompleted);
                // Busy-waits in 5 ms steps, blocking the calling thread (possibly the UI thread)
                // until the task has completed; the task returned is always already completed.
                return _runningTask;
            }

            // Else, nothing to cancel, return an already completed task
            return FlyWeightEmptyTask;
        }

        /// <summary>
        /// verify if the current in progress database task is being requested to be canceled
        /// </summary>
        /// <returns></returns>
        public bool IsCanceled()
        {
            // Reports cancelled when there is no token source. That is also the state after Finish
            // clears the source on success, so a check made after a successful run reads true.
            return (_databaseActionCancelation == null || _databaseActionCancelation.IsCancellationRequested);
        }

        /// <summary>
        /// Called once the database task has finished
        /// Informs success or explains what went wrong
        /// </summary>
        private void Finish()
        {
            Busy = false;
            // The source is dropped without Dispose; Dispose on this class only reaches a source
            // that is still held.
            _databaseActionCancelation = null;
        }

        public void Dispose()
        {
            _databaseActionCancelation?.Dispose();
        }

        Task _runningTask;
        CancellationTokenSource _databaseActionCancelation;

        // Busy is true when the task is running or when stopping it (there is a delay before it's really processed)
        bool _busy;

        /// <summary>
        /// Raises PropertyChanged only on a real change. The setter runs on the background thread
        /// inside Finish, so UI bindings receive the notification from that thread.
        /// </summary>
        public bool Busy
        {
            get
            {
                return _busy;
            }
            private set
            {
                if (_busy != value)
                {
                    _busy = value;
                    OnPropertyChanged(nameof(Busy));
                }
            }
        }

        /// <summary>
        /// One shared, already completed task, so callers with nothing to wait for do not allocate
        /// a new one each time.
        /// </summary>
        private static readonly Task FlyWeightEmptyTask = Task.FromResult(true);
    }
}
