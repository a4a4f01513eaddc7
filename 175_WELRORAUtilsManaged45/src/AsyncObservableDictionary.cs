/*
 * Wraps a Dictionary<TKey,TValue> so that each change to its content raises PropertyChanged for
 * Count, Item[], Keys and Values, and then CollectionChanged. Writes from Add, the indexer and
 * both Add overloads go through Insert, which chooses between an Add event, a Replace event or no
 * event. Reads pass straight to the inner dictionary. Events are raised on the
 * SynchronizationContext captured when the instance is created, or on the first notification if
 * none existed then. From any other context they are marshalled with Send, so the thread that
 * changed the dictionary blocks until the handlers finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace WELRORA.UtilsManaged45
{
    public class AsyncObservableDictionary<TKey,TValue> : IDictionary<TKey,TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store. Every constructor creates a Dictionary&lt;TKey,TValue&gt;, and AddRange
        /// relies on that when it casts this property to read the comparer. AddRange may also
        /// replace the instance.
        /// </summary>
        protected IDictionary<TKey,TValue> Dictionary { get; private set; }
        
        /// <summary>
        /// Captured on the constructing thread and may be null, for example on a thread without a
        /// context. In that case the two SynchronisationContextFor methods fill it in on first use.
        /// </summary>
        private SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public AsyncObservableDictionary()
        {
            Dictionary = new Dictionary<TKey,TValue>();
        }

        public AsyncObservableDictionary(IDictionary<TKey,TValue> dictionary)
        {
            // Copies the entries, so later changes to the passed dictionary are not seen here and
            // raise no events.
            Dictionary = new Dictionary<TKey,TValue>(dictionary);
        }

        public AsyncObservableDictionary(IEqualityComparer<TKey> comparer)
        {
            Dictionary = new Dictionary<TKey, TValue>(comparer);
        }

        public AsyncObservableDictionary(int capacity)
        {
            Dictionary = new Dictionary<TKey, TValue>(capacity);
        }

        public AsyncObservableDictionary(IDictionary<TKey,TValue> dictionary, IEqualityComparer<TKey> comparer)
        {
            Dictionary = new Dictionary<TKey, TValue>(dictionary, comparer);
        }

        public AsyncObservableDictionary(int capacity, IEqualityComparer<TKey> comparer)
        {
            Dictionary = new Dictionary<TKey, TValue>(capacity, comparer);
        }

        #region Implementation of IDictionary<TKey,TValue>

        public void Add(TKey key, TValue value)
        {
            Insert(key, value, true);
        }

        public bool ContainsKey(TKey key)
        {
            return Dictionary.ContainsKey(key);
        }

        public ICollection<TKey> Keys
        {
            get { return Dictionary.Keys; }
        }

        public bool Remove(TKey key)
        {
            // Null keys are rejected here rather than by the inner dictionary, the same as in
            // Insert.
            if (key == null) throw new ArgumentNullException("key");

            if (Dictionary.ContainsKey(key))
            {
                // The current value is read before removal so that the Remove event can report the
                // full pair.
                var item = new KeyValuePair<TKey, TValue>(key, Dictionary[key]);

                // Removes through ICollection<KeyValuePair>, which matches both key and value. The
                // pair was just read from the dictionary, so it matches.
                Dictionary.Remove(item);
                OnCollectionChanged(NotifyCollectionChangedAction.Remove,item);
                return true;
            }

            return false;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return Dictionary.TryGetValue(key, out value);
        }

        public ICollection<TValue> Values
        {
            get { return Dictionary.Values; }
        }

        public TValue this[TKey key]
        {
            get { return Dictionary[key]; }
            // Passes add=false, so a missing key is added and an existing key has its value
            // replaced, with no exception.
            set { Insert(key, value, false); }
        }

        #endregion

        #region Implementation of INotifyCollectionChanged and INotifyPropertyChanged

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Implementation of ICollection<KeyValuePair<TKey,TValue>>

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Insert(item.Key, item.Value, true);
        }

        public void Clear()
        {
            // Clearing an empty dictionary raises nothing. Otherwise one Reset event is raised,
            // with no item list.
            if (Dictionary.Count > 0)
            {
                Dictionary.Clear();
                OnCollectionChanged(NotifyCollectionChangedAction.Reset);
            }
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return Dictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            Dictionary.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return Dictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return Dictionary.IsReadOnly; }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Both key and value must match. A pair with the right key but a different value
            // returns false and leaves the entry in place.
            if (!Dictionary.Contains(item)) return false;
            return Remove(item.Key);
        }

        #endregion

        #region Implementation of IEnumerable<KeyValuePair<TKey,TValue>>

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return Dictionary.GetEnumerator();
        }

        #endregion

        #region Implementation of IEnumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)Dictionary).GetEnumerator();
        }

        #endregion

        #region Implementation of AddRange

        /// <summary>
        /// Adds the elements of the specified collection to the AsyncObservableDictionary.
        /// </summary>
        public void AddRange(IDictionary<TKey, TValue> items)
        {
            if (items == null) throw new ArgumentNullException("items");

            if (items.Count > 0)
            {
                if (Dictionary.Count > 0)
                {
                    // All keys are checked before any is added, so a single clash throws and
                    // leaves the dictionary unchanged.
                    if (items.Keys.Any((k) => Dictionary.ContainsKey(k)))
                        throw new ArgumentException("An item with the same key has already been added.");
                    else
                    {
                        foreach (var item in items)
                            Dictionary.Add(item);
                    }
                }
                else
                    Dictionary = new Dictionary<TKey,TValue>(items, ((Dictionary<TKey,TValue>)Dictionary).Comparer);

                // One Add event carries every added pair as an array, raised after all of them are
                // stored. An empty items dictionary skips this block and raises nothing.
                OnCollectionChanged(NotifyCollectionChangedAction.Add, items.ToArray());
            }
        }

        #endregion

        #region Index Insert Method Handling Add/Replace

        /// <summary>
        /// Shared path for Add (add=true) and the indexer setter (add=false). Example starting from
        /// {a:1}: Add(a,2) throws; this[a]=1 stores nothing and raises nothing; this[a]=2 stores 2
        /// and raises Replace with new (a,2) and old (a,1); this[b]=3 stores it and raises Add for
        /// (b,3).
        /// </summary>
        private void Insert(TKey key, TValue value, bool add)
        {
            if (key == null) throw new ArgumentNullException("key");

            TValue item;
            if (Dictionary.TryGetValue(key, out item))
            {
                if (add) throw new ArgumentException("An item with the same key has already been added.");

                // Compares with object.Equals, so an equal value, or null replaced by null, raises
                // no event.
                if (Equals(item, value)) return;

                Dictionary[key] = value;

                OnCollectionChanged(NotifyCollectionChangedAction.Replace, new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, item));
            }
            else
            {
                Dictionary[key] = value;

                OnCollectionChanged(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Property name used to announce that values reachable through the indexer have changed.
        /// </summary>
        private const string IndexerName = "Item[]";

        /// <summary>
        /// Runs before every CollectionChanged, so all four names are announced even for Replace,
        /// where Count stays the same.
        /// </summary>
        private void OnPropertyChanged()
        {
            OnPropertyChanged("Count");
            OnPropertyChanged(IndexerName);
            OnPropertyChanged("Keys");
            OnPropertyChanged("Values");
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            SynchronisationContextForPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        private void RaiseCollectionChanged(object param)
        {
            // Raise the CollectionChanged event to any listeners
            if (CollectionChanged != null)
                CollectionChanged(this, (NotifyCollectionChangedEventArgs)param);
        }

        private void RaisePropertyChanged(object param)
        {
            // Raise the PropertyChanged event to any listeners
            if (PropertyChanged != null)
                PropertyChanged(this, (PropertyChangedEventArgs)param);
        }

        private void SynchronisationContextForPropertyChanged(PropertyChangedEventArgs e)
        {
            // Lazy capture. If the object was built without a context, the context of the first
            // thread that raises a notification is used from then on.
            if (_synchronizationContext == null)
                _synchronizationContext = SynchronizationContext.Current;

            // Check it's the same context and we don't need to invoke a marshaller.
            // Execute inline (synchronously).
            if (SynchronizationContext.Current == _synchronizationContext)
                RaisePropertyChanged(e);
            else
                // invoke the marshaller to execute on the proper context (synchronously).
                _synchronizationContext.Send(new SendOrPostCallback(RaisePropertyChanged), e);
        }

        /// <summary>
        /// Same dispatch rule as the property version. The event is raised inline when the current
        /// context is the captured one, including when both are null. Otherwise it is raised
        /// through a blocking Send to the captured context.
        /// </summary>
        private void SynchronisationContextForCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_synchronizationContext == null)
                _synchronizationContext = SynchronizationContext.Current;

            // Check it's the same context and we don't need to invoke a marshaller.
            // Execute inline (synchronously).
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                RaiseCollectionChanged(e);
            }
            else
                // invoke the marshaller to execute on the proper context (synchronously).
                _synchronizationContext.Send(new SendOrPostCallback(RaiseCollectionChanged), e);
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action)
        {
            OnPropertyChanged();
            SynchronisationContextForCollectionChanged(new NotifyCollectionChangedEventArgs(action));
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, KeyValuePair<TKey, TValue> changedItem)
        {
            OnPropertyChanged();
            SynchronisationContextForCollectionChanged(new NotifyCollectionChangedEventArgs(action, changedItem));
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, KeyValuePair<TKey, TValue> newItem, KeyValuePair<TKey, TValue> oldItem)
        {
            OnPropertyChanged();
            SynchronisationContextForCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem, oldItem));
        }

        /// <summary>
        /// Called only from AddRange, with all the new pairs in one list.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedAction action, IList newItems)
        {
            OnPropertyChanged();
            SynchronisationContextForCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItems));
        }

        #endregion
    }
}
