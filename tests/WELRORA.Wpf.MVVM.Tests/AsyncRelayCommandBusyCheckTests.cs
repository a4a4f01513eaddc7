/*
 * Verifies that an AsyncRelayCommandBusyCheck whose work task fails can be executed again. The
 * failure escapes through a synchronization context that records it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.Wpf.MVVM;
using Xunit;

namespace WELRORA.Wpf.MVVM.Tests
{
    public class AsyncRelayCommandBusyCheckTests
    {
        /// <summary>
        /// Keeps the error that escapes the async void Execute, as a UI dispatcher would get it.
        /// </summary>
        private class CatchingContext : SynchronizationContext
        {
            public Exception Error;
            /// <summary>
            /// Post runs the callback at once on the calling thread, so the error is stored before
            /// Execute returns.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { try { d(state); } catch (Exception ex) { Error = ex; } }
        }

        [Fact]
        public void CommandIsFreeAgainAfterItsWorkFailed()
        {
            var command = new AsyncRelayCommandBusyCheck(() => Task.FromException(new InvalidOperationException("work")), "test");
            var context = new CatchingContext();
            var previous = SynchronizationContext.Current;
            // The context must be current before Execute so that the async method captures it. The
            // previous context is restored so that later code on this thread is unaffected.
            SynchronizationContext.SetSynchronizationContext(context);
            try { command.Execute(null); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }

            // With the null-conditional operator, a missing error fails the assertion instead of
            // throwing.
            Assert.Equal("work", context.Error?.Message);
            Assert.True(command.CanExecute(null));
        }
    }
}
