using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WELRORA.ImageProcessing.Generics
{
    /// <summary>
    /// A dictionary that owns its values: disposing it disposes every value that is IDisposable
    /// (for example the HTuple results of an operator) and empties it.
    /// </summary>
    public class DisposableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDisposable
    {
        public DisposableDictionary() { }
        public DisposableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }

        public void Dispose()
        {
            foreach (var value in Values)
                (value as IDisposable)?.Dispose();
            Clear();
        }
    }

    /// <summary>
    /// A read-only sequence that owns its items: disposing it disposes every item that is
    /// IDisposable (for example the HObject channels of an image).
    /// </summary>
    public class DisposableEnumerable<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> _items;

        public DisposableEnumerable(IEnumerable<T> items) { _items = new List<T>(items); }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            foreach (var item in _items)
                (item as IDisposable)?.Dispose();
            _items.Clear();
        }
    }

    /// <summary>
    /// An observable collection that owns its items: Dispose disposes every item that is
    /// IDisposable but leaves them in the collection (callers clear it afterwards).
    /// </summary>
    public class DisposableObservableCollection<T> : ObservableCollection<T>, IDisposable
    {
        public void Dispose()
        {
            foreach (var item in Items)
                (item as IDisposable)?.Dispose();
        }
    }
}
