/*
 * Checks which threads TaskServices runs work on and how its tasks carry results and errors.
 * OnDispatcherThread starts a background thread that runs a WPF dispatcher loop, posts a callback
 * to it, and rethrows any failure on the test thread, so TaskServices sees a dispatcher as it
 * would on a UI thread. Completed awaits a task but fails the test if the task takes more than
 * five seconds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using WELRORA.Wpf.MVVM;
using Xunit;

namespace WELRORA.Wpf.MVVM.Tests
{
    public class TaskServicesTests
    {
        /// <summary>
        /// Runs a callback on a thread that runs a dispatcher, as a UI thread does, and waits for it.
        /// </summary>
        private static void OnDispatcherThread(Action callback)
        {
            Dispatcher dispatcher = null;
            var started = new ManualResetEvent(false);
            // A DispatcherFrame that is never ended keeps the loop processing; IsBackground keeps
            // this thread from holding the process open.
            var thread = new Thread(() => { dispatcher = Dispatcher.CurrentDispatcher; started.Set(); Dispatcher.PushFrame(new DispatcherFrame()); }) { IsBackground = true };
            thread.Start();
            // The dispatcher variable is only read after started is set, so it is assigned by this
            // point.
            Assert.True(started.WaitOne(5000));
            Exception error = null;
            var done = new ManualResetEvent(false);
            dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try { callback(); } catch (Exception ex) { error = ex; } finally { done.Set(); }
            }));
            Assert.True(done.WaitOne(5000));
            // Wrapping keeps the callback's exception as InnerException while failing the test on
            // the test thread.
            if (error != null) throw new Exception("callback failed", error);
        }

        private static async Task Completed(Task task)
        {
            // If the task is not done within 5 seconds, WhenAny returns the delay and Assert.Same
            // fails instead of the test hanging.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            // Awaiting the task again surfaces its own exception, if there is one.
            await task;
        }

        [Fact]
        public async Task WorkRunsOffTheDispatcherAndQueuedActionsRunAfterwardsOnIt()
        {
            int uiThread = 0, taskThread = 0, queuedThread = 0;
            var order = new List<string>();
            Task queued = null;
            OnDispatcherThread(() =>
            {
                uiThread = Thread.CurrentThread.ManagedThreadId;
                // The work must run on a thread other than the dispatcher thread, which is blocked
                // by Wait meanwhile.
                TaskServices.RunTask("test", () => taskThread = Thread.CurrentThread.ManagedThreadId).Wait();
                queued = TaskServices.PerformQueueInvokeDispatcherAction(() => { queuedThread = Thread.CurrentThread.ManagedThreadId; order.Add("queued"); }, "test");
                TaskServices.PerformInvokeDispatcherAction(() => order.Add("invoked"), "test");
                order.Add("caller done");
            });

            await Completed(queued);
            Assert.NotEqual(uiThread, taskThread);
            Assert.Equal(uiThread, queuedThread);
            // The invoked action runs at once, before the caller continues; the queued one runs
            // only after the callback has returned and the dispatcher is free.
            Assert.Equal(new[] { "invoked", "caller done", "queued" }, order);
        }

        [Fact]
        public async Task ErrorsReachTheCallerThroughTheTasks()
        {
            var failing = TaskServices.RunTask("test", () => throw new InvalidOperationException("task"));
            Assert.Equal("task", (await Assert.ThrowsAsync<InvalidOperationException>(() => Completed(failing))).Message);

            Task queuedFailing = null, queuedNext = null;
            OnDispatcherThread(() =>
            {
                // A failing queued action must not stop the next one: queuedNext still completes,
                // and queuedFailing carries the exception.
                queuedFailing = TaskServices.PerformQueueInvokeDispatcherAction(() => throw new InvalidOperationException("queued"));
                queuedNext = TaskServices.PerformQueueInvokeDispatcherAction(() => { });
            });
            await Completed(queuedNext);
            Assert.Equal("queued", (await Assert.ThrowsAsync<InvalidOperationException>(() => Completed(queuedFailing))).Message);
        }
    }
}
