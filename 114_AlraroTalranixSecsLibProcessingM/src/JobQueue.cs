/*
 * JobQueue stores jobs in a dictionary keyed by identifier, alongside a separate list of
 * identifiers that gives the processing order. Add puts a job in both. Dequeue takes the head
 * identifier off the order but leaves the job stored, so Enqueue can put it back later. Enqueue
 * accepts only identifiers that are already stored. Count, Keys, Values and key lookups cover
 * every stored job, while the integer indexer, Queue and enumeration follow only the waiting
 * order. Setting by key and CopyTo throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.ObjectServices;

namespace Alraro.Talranix.SecsLib.ProcessingManagement
{
    /// <summary>
    /// A regular dictionary that has a sort of rank defining the order in which the objects should get processed.
    /// </summary>
    internal class JobQueue: IDictionary<string, OssObject>
    {
        /// <summary>
        /// Holds every stored job, including ones that have been dequeued and are no longer
        /// waiting.
        /// </summary>
        Dictionary<string, OssObject> dict = new Dictionary<string, OssObject>();
        /// <summary>
        /// Identifiers of waiting jobs, head first; each one must also be a key in the dictionary.
        /// </summary>
        List<string> queue = new List<string>();
         
        public int Count
        {
            get
            {
                return dict.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public ICollection<string> Keys
        {
            get
            {
                return dict.Keys;
            }
        }

        /// <summary>
        /// Returns the live order list itself, so it reflects later Enqueue, Dequeue and Move
        /// calls.
        /// </summary>
        public IEnumerable<string> Queue
        {
            get
            {
                return queue;
            }
        }

        public OssObject this[string key]
        {
            get
            {
                return dict[key];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Indexes by position in the waiting order, so index 0 is the job Dequeue would return
        /// next.
        /// </summary>
        public OssObject this[int index]
        {
            get
            {
                return dict[queue[index]];
            }
        }

        public ICollection<OssObject> Values
        {
            get
            {
                return dict.Values;
            }
        }

        public void Add(string key, OssObject value)
        {
            dict.Add(key, value);
            queue.Add(key);
        }
        
        public void Add(KeyValuePair<string, OssObject> item)
        {
            dict.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            dict.Clear();
            queue.Clear();
        }

        public bool Contains(KeyValuePair<string, OssObject> item)
        {
            OssObject existing;
            // Matches only when the key is present and the stored job's Equals accepts the given
            // value.
            return dict.TryGetValue(item.Key, out existing) && existing.Equals(item.Value);
        }

        public bool ContainsKey(string key)
        {
            return dict.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<string, OssObject>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the next object that should be processed and removes it from the queue.
        /// </summary>
        /// <returns>The next object in queue.</returns>
        public OssObject Dequeue()
        {
            // An empty order yields null rather than throwing.
            if (queue.Count == 0)
            {
                return null;
            }

            OssObject obj = dict[queue[0]];
            // The job stays in the dictionary, so Count is unchanged and the job can still be
            // fetched by key.
            queue.Remove(obj.ObjId);
            return obj;
        }

        public void Enqueue(OssObject obj)
        {
            // Only jobs already added with Add can be put back in line.
            if (!dict.ContainsKey(obj.ObjId))
            {
                throw new ArgumentException("object with the id '" + obj.ObjId + "' does not exist");
            }

            // A job that is already waiting keeps its place, so the identifier appears in the order
            // only once.
            if (!queue.Contains(obj.ObjId))
            {
                queue.Add(obj.ObjId);
            }
        }

        public IEnumerator<KeyValuePair<string, OssObject>> GetEnumerator()
        {
            // Builds a snapshot in queue order, so enumeration skips jobs not in the order.
            Dictionary<string, OssObject> temp = new Dictionary<string, OssObject>();
            foreach (string key in queue)
            {
                temp.Add(key, dict[key]);
            }

            return temp.GetEnumerator();
        }

        /// <summary>
        /// Moves a <see cref="OssObject"/> to the specified position in the queue.
        /// </summary>
        public void Move(OssObject obj, int index)
        {
            // The position is applied after removal: with order A,B,C, Move(A, 2) gives B,C,A. A
            // job not waiting is simply inserted, and an index past the end throws.
            queue.Remove(obj.ObjId);
            queue.Insert(index, obj.ObjId);
        }

        public bool Remove(string key)
        {
            // Both removals run before the check, so the job leaves both collections. The result
            // is true only if it was stored and waiting; a dequeued job yields false.
            bool removedFromDict = dict.Remove(key);
            bool removedFromQueue = queue.Remove(key);
            return removedFromDict && removedFromQueue;
        }

        public bool Remove(KeyValuePair<string, OssObject> item)
        {
            OssObject existing;
            if (dict.TryGetValue(item.Key, out existing) && existing.Equals(item.Value))
            {
                bool removedFromDict = dict.Remove(item.Key);
                bool removedFromQueue = queue.Remove(item.Key);
                return removedFromDict && removedFromQueue;
            }

            return false;
        }

        public bool TryGetValue(string key, out OssObject value)
        {
            return dict.TryGetValue(key, out value);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
