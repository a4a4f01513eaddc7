/*
 * ObservableCollection that raises its CollectionChanged and PropertyChanged notifications through
 * TaskServices.PerformQueueInvokeDispatcherAction, and adds bulk AddRange and RemoveRange
 * operations. A bulk operation changes the list with per-item notifications suppressed. It then
 * queues one Reset on CollectionChanged plus one CollectionChangedMultiItem event carrying the
 * whole list. Single-item changes raise both events with the same arguments.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace WELRORA.Wpf.MVVM
{
    public class DispatchedObservableCollection<T> :  System.Collections.ObjectModel.ObservableCollection<T>
    {
        /// <summary>
        /// Private lock object that serialises this instance's bulk operations while
        /// _blockCollectionChanged is set.
        /// </summary>
        private readonly object _syncObjectLockCollectionChanged = new LockClass();

        private class LockClass
        {

        }

        private bool _blockCollectionChanged = false;

        /// <summary>
        /// Extra event for listeners that need the actual added or removed items, because bulk
        /// changes reach CollectionChanged only as Reset.
        /// </summary>
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChangedMultiItem;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // While a bulk operation holds the block flag, per-item notifications are dropped
            // rather than queued.
            if (_blockCollectionChanged == false)
            {
                TaskServices.PerformQueueInvokeDispatcherAction(() =>
                {
                    // The base call runs inside the queued action, so listeners receive the event
                    // in whatever context PerformQueueInvokeDispatcherAction runs it, not on the
                    // modifying thread.
                    base.OnCollectionChanged(e);
                    if (!addMultipleItems)
                    {
                        CollectionChangedMultiItem?.Invoke(this, e);
                    }
                });
            }
        }
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            TaskServices.PerformQueueInvokeDispatcherAction(() =>
            {
                base.OnPropertyChanged(e);
            });
        }

        private void WrapAroundBlockCollectionChanged(System.Action action)
        {
            lock(_syncObjectLockCollectionChanged)
            {
                _blockCollectionChanged = true;
                try
                {
                    action();
                }
                finally
                {
                    _blockCollectionChanged = false;
                }
            }
        }

        private bool addMultipleItems = false;

        public void AddRange(IList<T> list)
        {
            // Null or empty input returns without touching the collection or raising any event.
            if (list == null || list.Count == 0) return;

            WrapAroundBlockCollectionChanged(() => {
                foreach (var item in list) base.Add(item);
            });

            addMultipleItems = true;

            TaskServices.PerformQueueInvokeDispatcherAction(() =>
            {
                // Reset tells listeners to re-read the whole collection; for example, adding 3
                // items yields one Reset here and one Add carrying all 3 items on
                // CollectionChangedMultiItem.
                base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                CollectionChangedMultiItem?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list));
            });

            addMultipleItems = false;
        }

        public void RemoveRange(IList<T> list)
        {
            if (list == null || list.Count == 0) return;

            WrapAroundBlockCollectionChanged(() => {
                // Remove drops the first equal item for each entry; entries that are not present
                // are skipped silently.
                foreach (var item in list) base.Remove(item);
            });

            addMultipleItems = true;

            TaskServices.PerformQueueInvokeDispatcherAction(() =>
            {
                base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                CollectionChangedMultiItem?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, list));
            });

            addMultipleItems = false;
        }
    }
}
