using System.Collections.Generic;
using System.Threading;

namespace Alraro.Common
{
    /// <summary>
    /// Thread-safe blocking queue: Dequeue waits until an item is there. Null items may be
    /// queued; consumers use them (or a sentinel) to wake up and leave.
    /// </summary>
    public class SyncQueue<T>
    {
        private readonly Queue<T> queue = new Queue<T>();

        public void Enqueue(T item)
        {
            lock (queue)
            {
                queue.Enqueue(item);
                Monitor.Pulse(queue);
            }
        }

        /// <summary>
        /// Blocks until an item is queued.
        /// </summary>
        public T Dequeue()
        {
            lock (queue)
            {
                while (queue.Count == 0)
                    Monitor.Wait(queue);

                return queue.Dequeue();
            }
        }

        public int GetCount()
        {
            lock (queue)
                return queue.Count;
        }

        public void Clear()
        {
            lock (queue)
                queue.Clear();
        }
    }
}
