/*
 * Generic queue contract for jobs: indexed access, the active job, enqueue, dequeue and count.
 */
using System.Collections;
using System.Collections.Generic;

namespace Alraro.Talranix.SecsLib.ProcessingManagement
{
	public interface IJobQueue<T> : IEnumerable<T> where T : JobObject
	{
		T this[int index] { get; }
        T ActiveJob { get; }

		T Dequeue();
		void Enqueue(T job);

		int Count { get; }
	}
}
