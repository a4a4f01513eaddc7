/*
 * Presents the control jobs held by the object service as a queue: it fetches the JobQueue the
 * service keeps for ControlJobObject and forwards indexing, head handling, dequeue and enqueue to
 * it. ActiveJob and Count query the service's objects directly, and enumeration copies the jobs
 * into a list under a lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Alraro.Talranix.SecsLib.ObjectServices;

namespace Alraro.Talranix.SecsLib.ProcessingManagement.ControlJob
{
	public class ControlJobQueue : IControlJobQueue
	{
		private readonly OssObjectService objectService = OssObjectService.Instance;
        private object lockObject = new object();

		public ControlJobObject ActiveJob
		{
			get
			{
                // Any exception from the lookup is swallowed and reported as no active job.
                try
                {
                    return objectService.GetObject<ControlJobObject>(p => p.IsInState(ControlJobState.Active));
                }
                catch
                {
                    return null;
                }
			}
		}

		public ControlJobObject HeadOfQueue
		{
			get
			{
				return ((JobQueue)objectService[typeof(ControlJobObject)])[0] as ControlJobObject;
			}
		}
		
		public int Count
		{
			get
			{
				return objectService.GetObjects<ControlJobObject>().Count();
			}
		}

		public ControlJobObject this[int index]
		{
			get
			{
				return ((JobQueue)objectService[typeof(ControlJobObject)])[index] as ControlJobObject;
			}
		}
		
		public void SetHeadOfQueue(ControlJobObject job)
		{
			// Requires exactly Queued, compared by equality rather than by the flag test.
			if (job.State != ControlJobState.Queued)
			{
				throw new ArgumentException("Job is not in the Queued-State");
			}

			((JobQueue)objectService[typeof(ControlJobObject)]).Move(job, 0);
		}

		public ControlJobObject Dequeue()
		{
			return ((JobQueue)objectService[typeof(ControlJobObject)]).Dequeue() as ControlJobObject;
		}

		[Obsolete("Will be done via ObjectServices")]
		public void Enqueue(ControlJobObject job)
		{
			((JobQueue)objectService[typeof(ControlJobObject)]).Enqueue(job);
		}
		
		public IEnumerator<ControlJobObject> GetEnumerator()
		{
            // The lock belongs to this instance, so it serializes only enumerations through this
            // object; callers get a copy that later queue changes do not affect.
            lock (lockObject)
            {
                var list = new List<ControlJobObject>();

                foreach (var el in objectService[typeof(ControlJobObject)])
                {
                    list.Add(el.Value as ControlJobObject);
                }

                return list.GetEnumerator();
            }
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// Only the generic enumerator is supported.
			throw new NotSupportedException();
		}
	}
}
