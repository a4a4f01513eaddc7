/*
 * A BindingList that raises its ListChanged events through the SynchronizationContext that was
 * current when the list was built, so changes made from another thread are reported on the
 * creating thread. AddRange turns off per-item notifications while it adds items and then sends
 * one reset notification for the whole batch.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace WELRORA.UtilsManaged
{
    public class AsyncBindingList<T> : BindingList<T>
    {
        /// <summary>
        /// Captured by the field initializer on the constructing thread. It is null when that
        /// thread has no context, and in that case OnListChanged takes the direct branch only for
        /// callers that also have no context.
        /// </summary>
        private SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public AsyncBindingList()
        {
        }

        public AsyncBindingList(IList<T> list)
            : base(list)
        {
        }

        public void AddRange(IEnumerable<T> values)
        {
            bool oldRaiseListChangedEvents = base.RaiseListChangedEvents;
            // Without this, each Add would raise its own ItemAdded event. The finally block
            // restores the caller's setting even if enumeration or Add throws, and ResetBindings
            // then raises a single Reset event.
            base.RaiseListChangedEvents = false;
            try
            {
                foreach (T obj in values)
                {
                    Add(obj);
                }
            }
            finally
            {
                base.RaiseListChangedEvents = oldRaiseListChangedEvents;
                ResetBindings();
            }
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            // Override to marshal back to the list's synchronization context
            // if necessary
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                RaiseListChangedEvents(e);
            }
            else
            {
                // Send is synchronous, so the changing thread blocks until every handler has run
                // on the captured context.
                _synchronizationContext.Send(RaiseListChangedEvents, e);
            }
        }

        private void RaiseListChangedEvents(object param)
        {
            base.OnListChanged((ListChangedEventArgs) param);
        }
    }
}
