using System;
using System.Collections.Generic;

namespace Alraro.Logger
{
    /// <summary>
    /// Represents a synchronized queue to store all logs not yet displayed in UI 
    /// 
    /// Can not use the Alraro.Common.SyncQueue - Blocking queue, as spooling (replay of logger messages 
    /// on startup) checks queues count first. This blocks the Dequeue method call.
    /// </summary>
    [Serializable]
    class LogQueue : Queue<LogMessage>
    {
        /// <summary>
        /// Guards only the three hiding members below. Count and the other base members run without
        /// it.
        /// </summary>
        object objLock = new object();

        /// <summary>
        /// These hide the base members, so calls made through a Queue&lt;LogMessage&gt; reference
        /// skip the lock.
        /// </summary>
        public new void Clear()
        {
            lock (objLock)
                base.Clear();
        }

        public new void Enqueue(LogMessage item)
        {
            lock (objLock)
                base.Enqueue(item);
        }

        public new LogMessage Dequeue()
        {
            LogMessage retVal = null;
            lock (objLock)
                retVal = base.Dequeue();
            return retVal;
        }
    }
}
