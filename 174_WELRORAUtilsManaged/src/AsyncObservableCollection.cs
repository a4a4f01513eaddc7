using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// ObservableCollection that may be changed from any thread: CollectionChanged and
    /// PropertyChanged are raised on the SynchronizationContext captured at construction (the UI
    /// thread when built there), synchronously, so handlers see each change before the next one.
    /// Without a captured context the events are raised on the changing thread.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public AsyncObservableCollection()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_synchronizationContext == null || SynchronizationContext.Current == _synchronizationContext)
            {
                base.OnCollectionChanged(e);
            }
            else
            {
                _synchronizationContext.Send(_ => base.OnCollectionChanged(e), null);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_synchronizationContext == null || SynchronizationContext.Current == _synchronizationContext)
            {
                base.OnPropertyChanged(e);
            }
            else
            {
                _synchronizationContext.Send(_ => base.OnPropertyChanged(e), null);
            }
        }
    }
}
