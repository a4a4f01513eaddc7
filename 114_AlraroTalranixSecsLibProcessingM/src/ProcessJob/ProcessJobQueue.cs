/*
 * Presents the process jobs held by the shared object service as a queue. Enqueue, Dequeue and the
 * indexer go to the service's JobQueue for the process-job type, while Count and ActiveJob query
 * the service directly. Enumeration returns a snapshot list taken under a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alraro.Talranix.SecsLib.ObjectServices;

namespace Alraro.Talranix.SecsLib.ProcessingManagement.ProcessJob
{
    public class ProcessJobQueue : IProcessJobQueue
    {
        /// <summary>
        /// The shared service instance, captured once per queue; it holds the actual job storage.
        /// </summary>
        private readonly OssObjectService objectService = OssObjectService.Instance;
        /// <summary>
        /// Taken only by GetEnumerator, so it serializes snapshots from this instance but not calls
        /// to Enqueue or Dequeue.
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// Gets the <see cref="ProcessJobObject"/> at the specified zero-based index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ProcessJobObject this[int index] => (this.objectService[typeof(ProcessJobObject)] as JobQueue)[index] as ProcessJobObject;

        /// <summary>
        /// Returns the job whose state has the Active bit set; any exception from the lookup
        /// becomes null.
        /// </summary>
        public ProcessJobObject ActiveJob
        {
            get
            {
                try
                {
                    return this.objectService.GetObject<ProcessJobObject>(p => p.IsInState(ProcessJobState.Active));
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Counts every process job in the service, whatever its state, and runs a new query on
        /// each call.
        /// </summary>
        public int Count => this.objectService.GetObjects<ProcessJobObject>().Count();

        #region Public Methods

        [Obsolete("Will be done via ObjectServices")]
        public void Enqueue(ProcessJobObject job)
        {
            (this.objectService[typeof(ProcessJobObject)] as JobQueue).Enqueue(job);
        }

        /// <summary>
        /// Dequeues the next <see cref="ProcessJobObject"/> and returns it.
        /// </summary>
        /// <returns></returns>
        public ProcessJobObject Dequeue()
        {
            // The as-cast yields null if the dequeued object is not a process job.
            return (this.objectService[typeof(ProcessJobObject)] as JobQueue).Dequeue() as ProcessJobObject;
        }

        #endregion

        #region IEnumerable Members
        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="ProcessJobObject"/>s in this <see cref="ProcessJobQueue"/>.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<ProcessJobObject> GetEnumerator()
        {
            lock (this.lockObject)
            {
                // Copies the jobs into a new list so the caller can iterate while the service
                // changes; values that are not process jobs appear as null entries.
                var queue = new List<ProcessJobObject>();

                foreach (var kv in this.objectService[typeof(ProcessJobObject)])
                {
                    queue.Add(kv.Value as ProcessJobObject);
                }

                return queue.GetEnumerator();
            }
        }

        /// <summary>
        /// Enumerating through the non-generic interface always throws NotSupportedException, so
        /// callers must use the generic enumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new NotSupportedException();
        }
        #endregion
    }

}
