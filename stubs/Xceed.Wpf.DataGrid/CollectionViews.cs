// Stand-in for the collection views of Xceed's "DataGrid for WPF" (DataGridCollectionViewSource and its
// virtualizing variant, with their views), which no registry here serves. Built on WPF's CollectionViewSource
// and ListCollectionView: the plain view filters locally on its auto-filter values; the virtualizing view asks
// its source for the item count and then for the items page by page through the Query... events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Xceed.Utils.Collections;

namespace Xceed.Wpf.DataGrid
{
    public enum AutoFilterMode
    {
        None,
        And,
        Or
    }

    /// <summary>Whether distinct values are taken from all items or only from the items passing the other filters.</summary>
    public enum DistinctValuesConstraint
    {
        All,
        Filtered
    }

    public abstract class DataGridCollectionViewSourceBase : CollectionViewSource
    {
        public ObservableCollection<DataGridItemPropertyBase> ItemProperties { get; } = new ObservableCollection<DataGridItemPropertyBase>();
        public AutoFilterMode AutoFilterMode { get; set; }

        public event EventHandler<DataGridRemovingItemEventArgs> RemovingItem;
        public event EventHandler<DataGridItemRemovedEventArgs> ItemRemoved;

        internal void OnRemovingItem(DataGridRemovingItemEventArgs e) => RemovingItem?.Invoke(e.CollectionView, e);
        internal void OnItemRemoved(DataGridItemRemovedEventArgs e) => ItemRemoved?.Invoke(e.CollectionView, e);

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ViewProperty && e.NewValue is DataGridCollectionViewBase view)
                view.Attach(this);
        }
    }

    public class DataGridCollectionViewSource : DataGridCollectionViewSourceBase
    {
        public DataGridCollectionViewSource()
        {
            CollectionViewType = typeof(DataGridCollectionView);
        }
    }

    public class DataGridVirtualizingCollectionViewSource : DataGridCollectionViewSourceBase
    {
        public DataGridVirtualizingCollectionViewSource()
        {
            CollectionViewType = typeof(DataGridVirtualizingCollectionView);
            Source = new ObservableCollection<object>();
        }

        public event EventHandler<QueryItemCountEventArgs> QueryItemCount;
        public event EventHandler<QueryItemsEventArgs> QueryItems;
        public event EventHandler<QueryItemsEventArgs> AbortQueryItems;
        /// <summary>
        /// No code in this stub raises QueryGroups, so a grouped virtualizing view gets no groups
        /// from its source, unlike Xceed, which queries groups through this event when the view is
        /// grouped.
        /// </summary>
        public event EventHandler<QueryGroupsEventArgs> QueryGroups;
        public event EventHandler<QueryAutoFilterDistinctValuesEventArgs> QueryAutoFilterDistinctValues;

        internal void OnQueryItemCount(QueryItemCountEventArgs e) => QueryItemCount?.Invoke(e.CollectionView, e);
        internal void OnQueryItems(QueryItemsEventArgs e) => QueryItems?.Invoke(e.CollectionView, e);
        internal void OnAbortQueryItems(QueryItemsEventArgs e) => AbortQueryItems?.Invoke(e.CollectionView, e);
        internal void OnQueryAutoFilterDistinctValues(QueryAutoFilterDistinctValuesEventArgs e) => QueryAutoFilterDistinctValues?.Invoke(e.CollectionView, e);
    }

    public abstract class DataGridCollectionViewBase : ListCollectionView
    {
        private readonly Dictionary<string, IList> _autoFilterValues = new Dictionary<string, IList>();

        protected DataGridCollectionViewBase(IList list)
            : base(list)
        {
            DistinctValues = new DistinctValuesDictionary(this);
        }

        internal DataGridCollectionViewSourceBase Owner { get; private set; }

        public ObservableCollection<DataGridItemPropertyBase> ItemProperties => Owner?.ItemProperties ?? new ObservableCollection<DataGridItemPropertyBase>();

        /// <summary>Per item property, the values an item may have to pass the filter; an empty list filters nothing.</summary>
        public IDictionary<string, IList> AutoFilterValues => _autoFilterValues;

        public DistinctValuesDictionary DistinctValues { get; }

        /// <summary>How the filters of several properties combine: the mode of the view's source.</summary>
        public AutoFilterMode AutoFilterMode => Owner?.AutoFilterMode ?? AutoFilterMode.None;

        /// <summary>Removes an item after the source's RemovingItem handlers agreed, then raises ItemRemoved.</summary>
        public new void Remove(object item)
        {
            var removing = new DataGridRemovingItemEventArgs(this, item);
            Owner?.OnRemovingItem(removing);
            if (removing.Cancel)
                return;
            base.Remove(item);
            Owner?.OnItemRemoved(new DataGridItemRemovedEventArgs(this, item));
        }

        internal virtual void Attach(DataGridCollectionViewSourceBase owner)
        {
            Owner = owner;
            owner.ItemProperties.CollectionChanged += (s, e) => AddFilterLists();
            AddFilterLists();
        }

        internal abstract IList ReadDistinctValues(DataGridItemPropertyBase property);

        /// <summary>The auto-filter values of every filtered property, for AutoFilterMode And or Or.</summary>
        internal IEnumerable<KeyValuePair<string, IList>> ActiveFilters => _autoFilterValues.Where(f => f.Value.Count > 0);

        protected void AddItemProperties(object item)
        {
            if (item == null || Owner == null)
                return;
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(item))
                if (ItemProperties.All(p => p.Name != descriptor.Name))
                    ItemProperties.Add(new DataGridItemProperty { Name = descriptor.Name, DataType = descriptor.PropertyType });
        }

        private void AddFilterLists()
        {
            foreach (DataGridItemPropertyBase property in ItemProperties.Where(p => !_autoFilterValues.ContainsKey(p.Name)))
            {
                var values = new ObservableCollection<object>();
                values.CollectionChanged += (s, e) => RefreshOrDefer();
                _autoFilterValues.Add(property.Name, values);
            }
        }
    }

    /// <summary>The distinct values of each item property, read when first asked for after a refresh.</summary>
    public sealed class DistinctValuesDictionary
    {
        private readonly DataGridCollectionViewBase _view;
        private readonly Dictionary<string, ReadOnlyObservableHashList> _values = new Dictionary<string, ReadOnlyObservableHashList>();

        internal DistinctValuesDictionary(DataGridCollectionViewBase view) { _view = view; }

        public ReadOnlyObservableHashList this[string fieldName]
        {
            get
            {
                if (!_values.TryGetValue(fieldName, out ReadOnlyObservableHashList list))
                {
                    DataGridItemPropertyBase property = _view.ItemProperties.FirstOrDefault(p => p.Name == fieldName);
                    if (property == null || !property.CalculateDistinctValues)
                        return null;
                    list = new ReadOnlyObservableHashList(new ObservableCollection<object>(_view.ReadDistinctValues(property).Cast<object>()));
                    _values[fieldName] = list;
                }
                return list;
            }
        }

        internal void Clear() => _values.Clear();
    }

    public class DataGridCollectionView : DataGridCollectionViewBase
    {
        public DataGridCollectionView(IList list)
            : base(list)
        {
            // A BindingList tells of its changes through ListChanged only.
            if (list is IBindingList bindingList && !(list is INotifyCollectionChanged))
                bindingList.ListChanged += (s, e) => RefreshOrDefer();
        }

        internal override void Attach(DataGridCollectionViewSourceBase owner)
        {
            base.Attach(owner);
            AddItemProperties(SourceCollection.Cast<object>().FirstOrDefault());
            Filter = PassesAutoFilter;
        }

        protected override void RefreshOverride()
        {
            DistinctValues?.Clear();
            base.RefreshOverride();
        }

        /// <summary>
        /// This stub takes distinct values from every source item, filtered out or not. Xceed can
        /// also take them only from the items that pass the other filters
        /// (DistinctValuesConstraint.Filtered), a choice this stub's views do not offer.
        /// </summary>
        internal override IList ReadDistinctValues(DataGridItemPropertyBase property)
        {
            return SourceCollection.Cast<object>().Select(property.GetValue).Where(v => v != null && !(v is DBNull)).Distinct().OrderBy(v => v).ToList();
        }

        private bool PassesAutoFilter(object item)
        {
            var filters = ActiveFilters.ToList();
            if (filters.Count == 0 || AutoFilterMode == AutoFilterMode.None)
                return true;
            Func<KeyValuePair<string, IList>, bool> passes = f =>
                f.Value.Contains(ItemProperties.FirstOrDefault(p => p.Name == f.Key)?.GetValue(item));
            return AutoFilterMode == AutoFilterMode.And ? filters.All(passes) : filters.Any(passes);
        }
    }

    /// <summary>
    /// Holds no data of its own: on every refresh it asks the source for the item count, then for the items
    /// in pages of PageSize, and fills itself as each page comes back (on the view's dispatcher).
    /// </summary>
    public class DataGridVirtualizingCollectionView : DataGridCollectionViewBase
    {
        /// <summary>
        /// The page size is fixed here, while Xceed lets the source set it through a PageSize
        /// property.
        /// </summary>
        private const int PageSize = 500;
        private QueryItemsEventArgs _pending;
        private int _expectedCount;
        private bool _loading;

        public DataGridVirtualizingCollectionView(IList list)
            : base(list)
        {
        }

        private DataGridVirtualizingCollectionViewSource VirtualOwner => Owner as DataGridVirtualizingCollectionViewSource;
        private IList Loaded => (IList)SourceCollection;

        internal override void Attach(DataGridCollectionViewSourceBase owner)
        {
            base.Attach(owner);
            Load();
        }

        protected override void RefreshOverride()
        {
            if (!_loading)
                Load();
            base.RefreshOverride();
        }

        internal override IList ReadDistinctValues(DataGridItemPropertyBase property)
        {
            var args = new QueryAutoFilterDistinctValuesEventArgs(this, property);
            VirtualOwner?.OnQueryAutoFilterDistinctValues(args);
            return args.DistinctValues;
        }

        private void Load()
        {
            if (VirtualOwner == null)
                return;
            if (_pending != null)
            {
                QueryItemsEventArgs aborted = _pending;
                _pending = null;
                VirtualOwner.OnAbortQueryItems(aborted);
            }
            DistinctValues?.Clear();
            _loading = true;
            try
            {
                Loaded.Clear(); // the view refreshes on this Reset; _loading keeps that from loading again
            }
            finally
            {
                _loading = false;
            }
            var count = new QueryItemCountEventArgs(this);
            VirtualOwner.OnQueryItemCount(count);
            _expectedCount = count.Count;
            RequestPage();
        }

        /// <summary>
        /// Each completed full page requests the next one until the whole count is loaded, so this
        /// stub ends up holding every item. Xceed instead queries pages as they are needed for
        /// display.
        /// </summary>
        private void RequestPage()
        {
            int start = Loaded.Count;
            if (start >= _expectedCount)
                return;
            _pending = new QueryItemsEventArgs(this, new AsyncQueryInfo(start, Math.Min(PageSize, _expectedCount - start), OnPageEnded));
            VirtualOwner.OnQueryItems(_pending);
        }

        private void OnPageEnded(AsyncQueryInfo info, object[] items)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_pending == null || _pending.AsyncQueryInfo != info)
                    return; // aborted or replaced by a newer load
                _pending = null;
                AddItemProperties(items.FirstOrDefault());
                foreach (object item in items)
                    Loaded.Add(item);
                if (items.Length == info.RequestedItemCount)
                    RequestPage();
            }));
        }
    }
}
