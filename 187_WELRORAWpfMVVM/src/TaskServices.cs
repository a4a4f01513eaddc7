using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using WELRORA.Diagnostics;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// Runs actions on the WPF dispatcher of the application, and named background work on pool
    /// threads. The dispatcher is the application's; without an application it is the dispatcher
    /// of the calling thread, and with none at all the action runs on the calling thread.
    /// Exceptions reach the caller: the dispatcher actions throw them, the tasks fault with them.
    /// </summary>
    public static class TaskServices
    {
        /// <summary>
        /// Names of the busy-checked dispatcher actions that are running now.
        /// </summary>
        private static readonly HashSet<string> _busyOperations = new HashSet<string>();

        /// <summary>
        /// Runs the action on the dispatcher and returns when it has run. On the dispatcher thread
        /// it runs at once. With isBusyCheck, an action whose name is already running (re-entered
        /// while, for example, its dialog is open) is skipped.
        /// </summary>
        public static void PerformInvokeDispatcherAction(Action action, string dispatcherOperationName = null, bool isBusyCheck = false, bool doNotLogIfDispatcherIsUnavailable = false)
        {
            Dispatcher dispatcher = GetDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                if (dispatcher == null && !doNotLogIfDispatcherIsUnavailable)
                {
                    LogDispatcherUnavailable(dispatcherOperationName);
                }
                RunAction(action, dispatcherOperationName, isBusyCheck);
            }
            else
            {
                dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => RunAction(action, dispatcherOperationName, isBusyCheck)));
            }
        }

        /// <summary>
        /// Queues the action on the dispatcher, also when called on the dispatcher thread, and
        /// returns a task that completes when the action has run (faulted if it threw).
        /// </summary>
        public static Task PerformQueueInvokeDispatcherAction(Action action, string dispatcherOperationName = null, bool isBusyCheck = false)
        {
            var completion = new TaskCompletionSource<bool>();
            Action runAndComplete = () =>
            {
                try
                {
                    RunAction(action, dispatcherOperationName, isBusyCheck);
                    completion.SetResult(true);
                }
                catch (Exception ex)
                {
                    completion.SetException(ex);
                }
            };

            Dispatcher dispatcher = GetDispatcher();
            if (dispatcher == null)
            {
                LogDispatcherUnavailable(dispatcherOperationName);
                runAndComplete();
            }
            else
            {
                // A dispatcher that shuts down before the action ran aborts it: the task is cancelled.
                dispatcher.BeginInvoke(DispatcherPriority.Normal, runAndComplete).Aborted += (s, e) => completion.TrySetCanceled();
            }
            return completion.Task;
        }

        /// <summary>
        /// Runs the action on a pool thread and logs its start and end under the task name. The
        /// returned task faults with the action's exception.
        /// </summary>
        public static Task RunTask(string taskName, Action action)
        {
            return Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(taskName);
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    LogTaskFailed(taskName, ex);
                    throw;
                }
                finally
                {
                    Utils45.LogEndBackgroundTask(taskName);
                }
            });
        }

        /// <summary>
        /// Like RunTask for asynchronous work: the returned task ends when the function's task
        /// ends.
        /// </summary>
        public static Task RunTaskAsync(string taskName, Func<Task> function)
        {
            return Task.Run(async () =>
            {
                Utils45.LogStartBackgroundTask(taskName);
                try
                {
                    await function().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    LogTaskFailed(taskName, ex);
                    throw;
                }
                finally
                {
                    Utils45.LogEndBackgroundTask(taskName);
                }
            });
        }

        /// <summary>
        /// RunTask that also logs how long the action took.
        /// </summary>
        public static Task RunStopWatchTask(string taskName, Action action)
        {
            return RunTask(taskName, () =>
            {
                using (new ElapsedTimeLog(taskName))
                {
                    action();
                }
            });
        }

        /// <summary>
        /// Runs the action on a pool thread once the delay has passed.
        /// </summary>
        public static Task RunAfter(string taskName, Action action, TimeSpan delay)
        {
            return RunTaskAsync(taskName, async () =>
            {
                await Task.Delay(delay).ConfigureAwait(false);
                action();
            });
        }

        private static void RunAction(Action action, string dispatcherOperationName, bool isBusyCheck)
        {
            if (!isBusyCheck)
            {
                action();
                return;
            }

            string key = dispatcherOperationName ?? string.Empty;
            lock (_busyOperations)
            {
                if (!_busyOperations.Add(key))
                {
                    Trace.WriteLine(Utils.Timestamp + " Dispatcher action '" + key + "' is still running, call skipped");
                    return;
                }
            }
            try
            {
                action();
            }
            finally
            {
                lock (_busyOperations)
                {
                    _busyOperations.Remove(key);
                }
            }
        }

        /// <summary>
        /// The application's dispatcher, else the calling thread's dispatcher if it has one.
        /// </summary>
        private static Dispatcher GetDispatcher()
        {
            Dispatcher dispatcher = null;
            try
            {
                dispatcher = GetApplicationDispatcher();
            }
            catch (FileNotFoundException)
            {
                // PresentationFramework is not there (a host without WPF, such as Mono): no application.
            }
            return dispatcher ?? Dispatcher.FromThread(Thread.CurrentThread);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher GetApplicationDispatcher()
        {
            return Application.Current?.Dispatcher;
        }

        private static void LogDispatcherUnavailable(string dispatcherOperationName)
        {
            Trace.WriteLine(Utils.Timestamp + " No dispatcher available, '" + dispatcherOperationName + "' runs on the calling thread");
        }

        private static void LogTaskFailed(string taskName, Exception ex)
        {
            Trace.WriteLine(Utils.Timestamp + " Background task '" + taskName + "' failed: " + ex.Message);
        }
    }
}
