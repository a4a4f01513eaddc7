// Stand-in for the event arguments of Xceed's "DataGrid for WPF" virtualizing collection view (item count,
// item pages, distinct values, groups, removal), which no registry here serves.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xceed.Wpf.DataGrid
{
    public class QueryItemCountEventArgs : EventArgs
    {
        internal QueryItemCountEventArgs(DataGridVirtualizingCollectionView view) { CollectionView = view; }

        public DataGridVirtualizingCollectionView CollectionView { get; }

        /// <summary>Set by the handler: how many items the source holds under the current filters.</summary>
        public int Count { get; set; }
    }

    public class QueryItemsEventArgs : EventArgs
    {
        internal QueryItemsEventArgs(DataGridVirtualizingCollectionView view, AsyncQueryInfo info)
        {
            CollectionView = view;
            AsyncQueryInfo = info;
        }

        public DataGridVirtualizingCollectionView CollectionView { get; }
        public AsyncQueryInfo AsyncQueryInfo { get; }
    }

    /// <summary>One requested page of items; the handler hands the items back with EndQuery, from any thread.</summary>
    public class AsyncQueryInfo
    {
        private readonly Action<AsyncQueryInfo, object[]> _end;

        internal AsyncQueryInfo(int startIndex, int requestedItemCount, Action<AsyncQueryInfo, object[]> end)
        {
            StartIndex = startIndex;
            RequestedItemCount = requestedItemCount;
            _end = end;
        }

        public int StartIndex { get; }
        public int RequestedItemCount { get; }

        public void EndQuery(object[] items) => _end(this, items ?? new object[0]);
    }

    public class QueryAutoFilterDistinctValuesEventArgs : EventArgs
    {
        internal QueryAutoFilterDistinctValuesEventArgs(DataGridVirtualizingCollectionView view, DataGridItemPropertyBase itemProperty)
        {
            CollectionView = view;
            ItemProperty = itemProperty;
        }

        public DataGridVirtualizingCollectionView CollectionView { get; }
        public DataGridItemPropertyBase ItemProperty { get; }

        /// <summary>Filled by the handler, in ascending order.</summary>
        public IList DistinctValues { get; } = new List<object>();
    }

    public class QueryGroupsEventArgs : EventArgs
    {
        internal QueryGroupsEventArgs(DataGridVirtualizingCollectionView view, string groupFieldName)
        {
            CollectionView = view;
            GroupFieldName = groupFieldName;
        }

        public DataGridVirtualizingCollectionView CollectionView { get; }
        public string GroupFieldName { get; }

        /// <summary>Filled by the handler: each group value with the number of items in it.</summary>
        public IList<KeyValuePair<object, int>> ChildGroupNameCountPairs { get; } = new List<KeyValuePair<object, int>>();
    }

    public class DataGridRemovingItemEventArgs : EventArgs
    {
        internal DataGridRemovingItemEventArgs(DataGridCollectionViewBase view, object item)
        {
            CollectionView = view;
            Item = item;
        }

        public DataGridCollectionViewBase CollectionView { get; }
        public object Item { get; }

        /// <summary>Set by the handler to keep the item.</summary>
        public bool Cancel { get; set; }
    }

    public class DataGridItemRemovedEventArgs : EventArgs
    {
        internal DataGridItemRemovedEventArgs(DataGridCollectionViewBase view, object item)
        {
            CollectionView = view;
            Item = item;
        }

        public DataGridCollectionViewBase CollectionView { get; }
        public object Item { get; }
    }
}
