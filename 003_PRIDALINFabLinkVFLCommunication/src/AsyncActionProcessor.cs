namespace PRIDALIN.FabLink.VFLCommunication
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs the action for each enqueued item on a pool thread, one item at a time and in the
    /// order of Enqueue, so the caller never waits. An exception from the action is traced and
    /// the next item still runs.
    /// </summary>
    internal sealed class AsyncActionProcessor<T> : IActionProcessor<T>
    {
        private readonly Action<T> action;
        private readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();
        private int running;

        public AsyncActionProcessor(Action<T> action)
        {
            this.action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public void Enqueue(T item)
        {
            queue.Enqueue(item);
            if (Interlocked.CompareExchange(ref running, 1, 0) == 0)
            {
                Task.Run(() => Drain());
            }
        }

        private void Drain()
        {
            while (true)
            {
                while (queue.TryDequeue(out T item))
                {
                    try
                    {
                        action(item);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("AsyncActionProcessor: {0}", ex);
                    }
                }
                Volatile.Write(ref running, 0);
                // An item enqueued after the queue ran empty but before the flag was cleared has
                // no worker yet: take it over unless a new worker already did.
                if (queue.IsEmpty || Interlocked.CompareExchange(ref running, 1, 0) != 0)
                {
                    return;
                }
            }
        }
    }
}
