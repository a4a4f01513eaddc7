/*
 * Extends the Xceed WPF data grid so that columns can be added and removed at runtime through a
 * bound change-notifying collection, and reports its grouping state to callers. Setting
 * ColumnCollection subscribes the grid to that collection's change events. Add notifications
 * become read-only columns plus entries under each merged header, while Remove and Reset take
 * columns out again, using two name lists to recall what was created dynamically. When the items
 * source finishes changing and columns are auto-created, the grid restores the fixed column count
 * it captured, clears grouping and sorting, and copies its current columns into the bound
 * collection. Changes to the group descriptions are relayed through GroupingChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Converters;
using Xceed.Wpf.DataGrid.Views;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.XceedDatagridExtensions
{
    public class XCeedDataGridWithDynamicColumns : Xceed.Wpf.DataGrid.DataGridControl, IGroupDataProvider
    {
        /// <summary>
        /// Field names of columns created from Add notifications. Reset removes only these, so
        /// columns declared in markup or auto-created stay in the grid.
        /// </summary>
        List<string> _dynamicFieldNames = new List<string>();
        /// <summary>
        /// Field names of merged columns created from Add notifications. Reset looks each one up
        /// under every merged header.
        /// </summary>
        List<string> _dynamicMergedFieldNames = new List<string>();
        /// <summary>
        /// -1 means no count has been captured yet. The first completed source change with a
        /// TableflowView stores the view's count, and later ones write that value back.
        /// </summary>
        int fixedcolumncount = -1;
        /// <summary>
        /// The change callback subscribes the grid to each new collection assigned here.
        /// </summary>
        public static DependencyProperty ColumnCollectionPropery = DependencyProperty.RegisterAttached("ColumnCollection", typeof(INotifyCollectionChanged),
        typeof(XCeedDataGridWithDynamicColumns), new PropertyMetadata(new PropertyChangedCallback(OnColumnCollectionProperyChanged)));

        public INotifyCollectionChanged ColumnCollection
        {
            get { return (INotifyCollectionChanged)GetValue(ColumnCollectionPropery); }
            set { SetValue(ColumnCollectionPropery, value); }
        }

        public XCeedDataGridWithDynamicColumns()
            : base()
        {
            try
            {
                string FileName = Assembly.GetExecutingAssembly().CodeBase;
                // Each handler is removed before it is added, so the same handler is never
                // attached twice.
                ItemsSourceChangeCompleted -= XCeedDataGridWithDynamicColumns_ItemsSourceChangeCompleted;
                ItemsSourceChangeCompleted += XCeedDataGridWithDynamicColumns_ItemsSourceChangeCompleted;
                this.Items.GroupDescriptions.CollectionChanged -= GroupDescriptions_CollectionChanged;
                this.Items.GroupDescriptions.CollectionChanged += new NotifyCollectionChangedEventHandler(GroupDescriptions_CollectionChanged);
            }
            catch (Exception ex)
            {
                // Setup errors go to Utils.HandleException instead of escaping the constructor.
                Utils.HandleException(ex, false);
            }
        }


        /// <summary>
        /// Runs after every items-source change and does its work only while AutoCreateColumns is
        /// set.
        /// </summary>
        void XCeedDataGridWithDynamicColumns_ItemsSourceChangeCompleted(object sender, EventArgs e)
        {
            Utils45.GetNameOfCallingFunction("XCeedDataGridWithDynamicColumns_ItemsSourceChangeCompleted");
            try
            {
                if (AutoCreateColumns)
                {
                    // If the sender is not this grid type, the view and grouping steps are
                    // skipped, but the column copy below still uses this instance's
                    // ColumnCollection.
                    XCeedDataGridWithDynamicColumns datagrid = sender as XCeedDataGridWithDynamicColumns;
                    ExtendedObservableCollection<XceedColumnData> columnCollection;
                    if (datagrid != null)
                    {
                        TableflowView tableflowview = datagrid.View as TableflowView;
                        if (tableflowview != null)
                        {
                            // Example: on the first load the view has 2 fixed columns, so 2 is
                            // stored. If the view later has 0 and the source changes again, it is
                            // set back to 2.
                            if (fixedcolumncount == -1)
                                fixedcolumncount = tableflowview.FixedColumnCount;
                            else
                                tableflowview.FixedColumnCount = fixedcolumncount;
                            Trace.WriteLine(tableflowview.FixedColumnCount);
                        }

                        // Drops group and sort descriptions left from the previous source.
                        // Clearing the group descriptions also raises GroupingChanged through the
                        // handler attached in the constructor.
                        datagrid.Items.GroupDescriptions.Clear();
                        datagrid.Items.SortDescriptions.Clear();
                    }
                    // Only an ExtendedObservableCollection<XceedColumnData> receives the columns.
                    // Any other bound collection is left untouched.
                    columnCollection = ColumnCollection as ExtendedObservableCollection<XceedColumnData>;

                    if (columnCollection != null)
                    {
                        // Takes a snapshot of every current column, dynamic ones included, wrapped
                        // as XceedColumnData, and passes them in a single AddRange call.
                        List<XceedColumnData> items = new List<XceedColumnData>();
                        foreach (ColumnBase col in Columns)
                            items.Add(new XceedColumnData(col));
                        columnCollection.AddRange(items, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        ~XCeedDataGridWithDynamicColumns()
        {
            // Detaches the same two handlers that the constructor attached.
            ItemsSourceChangeCompleted -= XCeedDataGridWithDynamicColumns_ItemsSourceChangeCompleted;
            this.Items.GroupDescriptions.CollectionChanged -= GroupDescriptions_CollectionChanged;
        }

        #region IGroupDataProvider methods
        /// <summary>
        /// Returns null rather than an empty list when there are no group levels. Otherwise it
        /// returns one entry per level, in the order of GroupLevelDescriptions.
        /// </summary>
        public List<WELRORA.SigmaInterfaces.IGroupLevelInfo> GetGroupLevelsInfo()
        {
            if (base.GroupLevelDescriptions != null && base.GroupLevelDescriptions.Count > 0)
            {
                List<WELRORA.SigmaInterfaces.IGroupLevelInfo> GroupLevelInfos = new List<IGroupLevelInfo>();
                foreach (var gld in base.GroupLevelDescriptions)
                {
                    GroupLevelInfo groupLevelInfo = new GroupLevelInfo
                    {
                        FieldName = gld.FieldName,
                        Title = gld.Title.ToString(),
                    };
                    GroupLevelInfos.Add(groupLevelInfo);
                }
                return GroupLevelInfos;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns null when there are no items or no groups. Only top-level groups that are
        /// CollectionViewGroup become containers, each built from the group's items and name, and
        /// nested subgroups stay inside those items.
        /// </summary>
        public List<IGroupItemContainer> GetGroupItemContainers()
        {
            if (this.Items != null && this.Items.Count > 0)
            {
                ReadOnlyObservableCollection<object> itemGroups = this.Items.Groups;
                if (itemGroups != null && itemGroups.Count > 0)
                {
                    List<IGroupItemContainer> GroupItemContainers = new List<IGroupItemContainer>();
                    foreach (object itemGroup in itemGroups)
                    {
                        CollectionViewGroup collectionViewGroup = itemGroup as CollectionViewGroup;
                        if (collectionViewGroup != null)
                        {
                            GroupItemContainers.Add(new GroupItemsContainer(collectionViewGroup.Items, collectionViewGroup.Name));
                        }
                    }
                    return GroupItemContainers;
                }
            }
            return null;
        }

        public event NotifyCollectionChangedEventHandler GroupingChanged;

        void GroupDescriptions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Passes on the original sender and event args unchanged.
            if (GroupingChanged != null)
                GroupingChanged(sender, e);
        }

        #endregion


        #region ColumnCollection
        /// <summary>
        /// For each non-null new value, attaches a lambda that forwards the action and item lists
        /// to that grid instance. Objects that are not this grid type are ignored.
        /// </summary>
        private static void OnColumnCollectionProperyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            INotifyCollectionChanged observableCollection = e.NewValue as INotifyCollectionChanged;
            if (observableCollection != null)
            {
                XCeedDataGridWithDynamicColumns datagrid = d as XCeedDataGridWithDynamicColumns;
                if (datagrid != null)
                {
                    observableCollection.CollectionChanged += (s, ec) => datagrid.CollectionChanged(ec.Action, ec.NewItems, ec.OldItems);
                }
            }
        }

        /// <summary>
        /// Each element of newitems or olditems must itself be an IList&lt;XceedColumnData&gt;, so
        /// one notification can carry a whole batch of columns. Elements of any other type are
        /// skipped.
        /// </summary>
        private void CollectionChanged(NotifyCollectionChangedAction action, IList newitems, IList olditems)
        {
            try
            {
                switch (action)
                {
                    case NotifyCollectionChangedAction.Add:

                        foreach (var item in newitems)
                        {
                            IList<XceedColumnData> newcoldatacollection = item as IList<XceedColumnData>;
                            if (newcoldatacollection != null)
                            {
                                foreach (XceedColumnData columnData in newcoldatacollection)
                                {
                                    // A column whose field name already exists is skipped
                                    // entirely, including the merged-header bookkeeping below.
                                    if (!Columns.Any(c => c.FieldName == columnData.FieldName))
                                    {
                                        // The column binds to a property path equal to its field
                                        // name and is read-only. It is hidden from the column
                                        // chooser and can always be sorted, while grouping, width,
                                        // title, converter and template come from the column data.
                                        Column col = new Column
                                        {
                                            FieldName = columnData.FieldName,
                                            Width = (ColumnWidth)columnData.Width,
                                            ShowInColumnChooser = false,
                                            DisplayMemberBindingInfo = new DataGridBindingInfo { Path = new PropertyPath(columnData.FieldName), Converter = columnData.Converter, BindsDirectlyToSource = false, ReadOnly = true },
                                            Title = columnData.Title,
                                            CellContentTemplate = columnData.CellContentTemplate,
                                            AllowGroup = columnData.AllowGroup,
                                            AllowSort = true
                                        };
                                        Columns.Add(col);
                                        _dynamicFieldNames.Add(columnData.FieldName);
                                        // Within each merged header, finds the merged column named
                                        // by MergedColumnFieldName. If it is missing, it is
                                        // created with this column as its only child; otherwise
                                        // the column is appended as a child.
                                        foreach (MergedHeader mergedHeader in MergedHeaders)
                                        {
                                            ColumnBase mergedColumn = mergedHeader.MergedColumns.FirstOrDefault(m => m.FieldName == columnData.MergedColumnFieldName);
                                            if (mergedColumn == null)
                                            {
                                                mergedColumn = new MergedColumn
                                                {
                                                    FieldName = columnData.MergedColumnFieldName,
                                                    Title = columnData.MergedColumnTitle,
                                                    ChildColumnNames = columnData.FieldName
                                                };
                                                if (columnData.MergedVisiblePosition != null)
                                                    mergedColumn.VisiblePosition = columnData.MergedVisiblePosition.Value;
                                                mergedColumn.ShowInColumnChooser = false;
                                                mergedHeader.MergedColumns.Add(mergedColumn);
                                                // The name is recorded once for each header where
                                                // the merged column is created. For example, with
                                                // two headers that both lacked it, the name is
                                                // stored twice, and Reset's second lookup in each
                                                // header finds nothing to remove.
                                                _dynamicMergedFieldNames.Add(columnData.MergedColumnFieldName);
                                            }
                                            else
                                            {
                                                MergedColumn mergedColumnDesc = mergedColumn as MergedColumn;
                                                if (mergedColumnDesc != null)
                                                {
                                                    if (mergedColumnDesc.ChildColumnNames == null)
                                                        mergedColumnDesc.ChildColumnNames = columnData.FieldName ?? "";
                                                    else
                                                    {
                                                        // ChildColumnNames is a comma-separated list, and
                                                        // splitting it prevents duplicates. For example,
                                                        // "A,B" plus B stays "A,B", while "A,B" plus C
                                                        // becomes "A,B,C".
                                                        if (!mergedColumnDesc.ChildColumnNames.Split(',').Contains(columnData.FieldName))
                                                            mergedColumnDesc.ChildColumnNames += "," + columnData.FieldName;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    // Removes grid columns by field name and drops those names from
                    // _dynamicFieldNames. Merged columns and their child name lists are not
                    // changed in this branch.
                    case NotifyCollectionChangedAction.Remove:
                        foreach (var item in olditems)
                        {
                            IList<XceedColumnData> oldcoldatacollection = item as IList<XceedColumnData>;
                            if (oldcoldatacollection != null)
                            {
                                foreach (XceedColumnData columnData in oldcoldatacollection)
                                {
                                    ColumnBase column = Columns.FirstOrDefault(c => c.FieldName == columnData.FieldName);
                                    if (column != null)
                                    {
                                        Columns.Remove(column);
                                        _dynamicFieldNames.Remove(columnData.FieldName);
                                    }
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // A Reset notification carries no item lists, so the recorded names are
                        // the only way to find the dynamic columns to remove.
                        if (_dynamicFieldNames.Count > 0)
                        {
                            foreach (string fieldname in _dynamicFieldNames)
                            {
                                ColumnBase column = Columns.FirstOrDefault(c => c.FieldName == fieldname);
                                if (column != null)
                                    Columns.Remove(column);
                            }
                            _dynamicFieldNames.Clear();
                        }
                        if (_dynamicMergedFieldNames.Count > 0)
                        {
                            // Every recorded merged name is searched for under every header,
                            // because the same name may have been created under several of them.
                            foreach (MergedHeader mergedHeader in MergedHeaders)
                            {
                                foreach (string mergedfieldname in _dynamicMergedFieldNames)
                                {
                                    ColumnBase column = mergedHeader.MergedColumns.FirstOrDefault(m => m.FieldName == mergedfieldname);
                                    if (column != null)
                                        mergedHeader.MergedColumns.Remove(column);
                                }
                            }
                            _dynamicMergedFieldNames.Clear();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Records the failing function name before the exception is handled, so a broken
                // notification is logged instead of thrown to the collection's caller.
                Utils45.LogFunctionCall(this, "CollectionChanged");
                Utils.HandleException(ex, false);
            }
        }

        #endregion
    }
}
