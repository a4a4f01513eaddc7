using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// ObservableCollection that can take many items at once: AddRange raises one notification
    /// instead of one per item.
    /// </summary>
    public class ExtendedObservableCollection<T> : ObservableCollection<T>
    {
        public ExtendedObservableCollection()
        {
        }

        public ExtendedObservableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// Adds the items and raises a single Add notification whose new item is the list of added
        /// items; <paramref name="refresh"/> false leaves out the Count and indexer notifications.
        /// </summary>
        public void AddRange(IEnumerable<T> items, bool refresh = true)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            CheckReentrancy();
            var added = new List<T>(items);
            foreach (var item in added)
            {
                Items.Add(item);
            }

            if (refresh)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (object)added));
        }
    }
}
