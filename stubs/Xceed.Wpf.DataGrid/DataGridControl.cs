// Stand-in for Xceed.Wpf.DataGrid.DataGridControl and Row of Xceed's "DataGrid for WPF", which no registry
// here serves. Built on a plain WPF ItemsControl: rows show one cell per visible column, clicking selects,
// grouping, sorting and the column layout go through the items' collection view.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.DataGrid.Settings;
using Xceed.Wpf.DataGrid.Views;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid.Views")]

namespace Xceed.Wpf.DataGrid
{
    public class DataGridControl : ItemsControl
    {
        private readonly StackPanel _header = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly ObservableCollection<object> _selectedItems = new ObservableCollection<object>();
        private bool _rebuildPending;

        static DataGridControl()
        {
            // Header row above the rows, both in one scroll viewer.
            var scroll = new FrameworkElementFactory(typeof(ScrollViewer));
            scroll.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(HeaderPanel)) { RelativeSource = RelativeSource.TemplatedParent });
            panel.AppendChild(header);
            panel.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            scroll.AppendChild(panel);
            TemplateProperty.OverrideMetadata(typeof(DataGridControl),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(DataGridControl)) { VisualTree = scroll }));
        }

        public DataGridControl()
        {
            Columns = new ColumnCollection();
            MergedHeaders = new ObservableCollection<MergedHeader>();
            View = new TableflowView();
            AutoCreateColumns = true;
            SelectionMode = SelectionMode.Extended;
            Columns.CollectionChanged += Columns_CollectionChanged;
            _selectedItems.CollectionChanged += SelectedItems_CollectionChanged;
            ((INotifyCollectionChanged)Items).CollectionChanged += (s, e) => { CreateMissingColumns(); };

            var groupHeader = new FrameworkElementFactory(typeof(TextBlock));
            groupHeader.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            groupHeader.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            GroupStyle.Add(new GroupStyle { HeaderTemplate = new DataTemplate { VisualTree = groupHeader } });
        }

        public ColumnCollection Columns { get; }
        public ObservableCollection<MergedHeader> MergedHeaders { get; }
        public Views.ViewBase View { get; set; }
        public bool AutoCreateColumns { get; set; }
        /// <summary>
        /// Stored but never read. Cells bind one way and this stub has no cell editing, while
        /// Xceed's ReadOnly decides whether the user may edit cells.
        /// </summary>
        public bool ReadOnly { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public ColumnBase CurrentColumn { get; set; }
        public object CurrentItem { get; set; }

        /// <summary>The header row the template shows above the rows.</summary>
        public Panel HeaderPanel => _header;

        public IList SelectedItems => _selectedItems;

        public object SelectedItem
        {
            get { return _selectedItems.Count > 0 ? _selectedItems[0] : null; }
            set
            {
                if (_selectedItems.Count == 1 && Equals(_selectedItems[0], value))
                    return;
                _selectedItems.Clear();
                if (value != null)
                    _selectedItems.Add(value);
            }
        }

        public int SelectedIndex
        {
            get { return SelectedItem == null ? -1 : Items.IndexOf(SelectedItem); }
            set { SelectedItem = (value >= 0 && value < Items.Count) ? Items[value] : null; }
        }

        /// <summary>One entry per grouping level of the items, titled after the grouped column.</summary>
        public GroupLevelDescriptionCollection GroupLevelDescriptions
        {
            get
            {
                var levels = Items.GroupDescriptions
                    .OfType<PropertyGroupDescription>()
                    .Select(g => new GroupLevelDescription(g.PropertyName,
                        Columns.FirstOrDefault(c => c.FieldName == g.PropertyName)?.Title ?? g.PropertyName));
                return new GroupLevelDescriptionCollection(levels.ToList());
            }
        }

        public event EventHandler ItemsSourceChangeCompleted;
        public event EventHandler<DataGridSelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// Works only for items whose row container already exists. For any other item it returns
        /// false and scrolls nothing, whereas Xceed's grid brings items into view even when their
        /// rows are not yet created.
        /// </summary>
        public bool BringItemIntoView(object item)
        {
            var row = ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            row?.BringIntoView();
            return row != null;
        }

        /// <summary>Commits the item being edited through the items' collection view.</summary>
        public void EndEdit()
        {
            IEditableCollectionView editable = Items;
            if (editable.IsEditingItem)
                editable.CommitEdit();
        }

        public bool CollapseGroup(CollectionViewGroup group) => SetGroupVisibility(group, Visibility.Collapsed);
        public bool ExpandGroup(CollectionViewGroup group) => SetGroupVisibility(group, Visibility.Visible);

        public void SaveUserSettings(SettingsRepository repository, UserSettings settings)
        {
            repository.Save(this, settings);
        }

        public void LoadUserSettings(SettingsRepository repository, UserSettings settings)
        {
            repository.Load(this, settings);
            RebuildRows();
        }

        protected override DependencyObject GetContainerForItemOverride() => new Row();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is Row;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var row = (Row)element;
            row.Owner = this;
            row.IsSelected = _selectedItems.Contains(item);
            row.Content = CreateCells();
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            _selectedItems.Clear();
            CreateMissingColumns();
            ItemsSourceChangeCompleted?.Invoke(this, EventArgs.Empty);
        }

        internal void OnRowClicked(Row row, ColumnBase column)
        {
            object item = ItemContainerGenerator.ItemFromContainer(row);
            if (item == DependencyProperty.UnsetValue)
                return;
            CurrentItem = item;
            if (column != null)
                CurrentColumn = column;
            // Shift gives no range selection here. In Extended mode only Ctrl toggles, and a
            // Shift-click selects just the clicked item, unlike Xceed's Extended mode, which
            // selects the range up to that item.
            bool toggle = SelectionMode == SelectionMode.Multiple
                          || (SelectionMode == SelectionMode.Extended && (Keyboard.Modifiers & ModifierKeys.Control) != 0);
            if (!toggle)
                SelectedItem = item;
            else if (_selectedItems.Contains(item))
                _selectedItems.Remove(item);
            else
                _selectedItems.Add(item);
        }

        /// <summary>
        /// Collapsing here only hides the row containers that exist at the call. It leaves the
        /// group header shown, does not reach rows created later and returns true for any non-null
        /// group, whereas Xceed collapses the group itself.
        /// </summary>
        private bool SetGroupVisibility(CollectionViewGroup group, Visibility visibility)
        {
            if (group == null)
                return false;
            foreach (object item in group.Items)
            {
                if (item is CollectionViewGroup subgroup)
                    SetGroupVisibility(subgroup, visibility);
                else if (ItemContainerGenerator.ContainerFromItem(item) is UIElement row)
                    row.Visibility = visibility;
            }
            return true;
        }

        /// <summary>With AutoCreateColumns, adds a column for every item property the grid has no column for.</summary>
        private void CreateMissingColumns()
        {
            if (!AutoCreateColumns)
                return;
            var names = (ItemsSource as DataGridCollectionViewBase)?.ItemProperties.Select(p => p.Name).ToList() ?? new System.Collections.Generic.List<string>();
            object first = Items.Count > 0 ? Items[0] : null;
            if (first != null && !(first is CollectionViewGroup))
                names.AddRange(TypeDescriptor.GetProperties(first).Cast<PropertyDescriptor>().Select(p => p.Name));
            foreach (string name in names.Distinct().Where(n => Columns.All(c => c.FieldName != n)))
                Columns.Add(new Column { FieldName = name, Title = name });
        }

        private UIElement CreateCells()
        {
            var cells = new StackPanel { Orientation = Orientation.Horizontal };
            var properties = (ItemsSource as DataGridCollectionViewBase)?.ItemProperties;
            foreach (ColumnBase column in VisibleColumns())
            {
                var cell = new ContentPresenter { Width = column.Width.Value, ContentTemplate = column.CellContentTemplate, Tag = column };
                var unbound = properties?.OfType<DataGridUnboundItemProperty>().FirstOrDefault(p => p.Name == column.FieldName);
                DataGridBindingInfo info = (column as Column)?.DisplayMemberBindingInfo;
                Binding binding = unbound != null
                    ? new Binding { Converter = new UnboundValueConverter(unbound) }
                    : new Binding { Path = info?.Path ?? new PropertyPath(column.FieldName), Converter = info?.Converter, Mode = BindingMode.OneWay };
                cell.SetBinding(ContentPresenter.ContentProperty, binding);
                cells.Children.Add(cell);
            }
            return cells;
        }

        private ColumnBase[] VisibleColumns() => Columns.Where(c => c.Visible).OrderBy(c => c.VisiblePosition).ToArray();

        /// <summary>Builds the header and the cells of every shown row again (once) after the columns changed.</summary>
        internal void RebuildRows()
        {
            if (_rebuildPending)
                return;
            _rebuildPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                _rebuildPending = false;
                RebuildRowsNow();
            }));
        }

        private void RebuildRowsNow()
        {
            _header.Children.Clear();
            foreach (ColumnBase column in VisibleColumns())
                _header.Children.Add(new TextBlock { Text = Convert.ToString(column.Title ?? column.FieldName), Width = column.Width.Value, FontWeight = FontWeights.Bold });
            foreach (object item in Items)
                if (ItemContainerGenerator.ContainerFromItem(item) is Row row)
                    row.Content = CreateCells();
        }

        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (ColumnBase column in e.OldItems)
                    column.PropertyChanged -= Column_PropertyChanged;
            if (e.NewItems != null)
                foreach (ColumnBase column in e.NewItems)
                {
                    column.PropertyChanged += Column_PropertyChanged;
                    if (column.VisiblePosition < 0)
                        column.VisiblePosition = Columns.IndexOf(column);
                }
            RebuildRows();
        }

        private void Column_PropertyChanged(object sender, PropertyChangedEventArgs e) => RebuildRows();

        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (object item in Items)
                if (ItemContainerGenerator.ContainerFromItem(item) is Row row)
                    row.IsSelected = _selectedItems.Contains(item);
            SelectionChanged?.Invoke(this, new DataGridSelectionChangedEventArgs());
        }

        private sealed class UnboundValueConverter : IValueConverter
        {
            private readonly DataGridUnboundItemProperty _property;
            public UnboundValueConverter(DataGridUnboundItemProperty property) { _property = property; }
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => _property.GetValue(value);
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => Binding.DoNothing;
        }
    }

    /// <summary>Stand-in for Xceed's Row: the container of one item in the grid.</summary>
    public class Row : ContentControl
    {
        private bool _isSelected;

        static Row()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            TemplateProperty.OverrideMetadata(typeof(Row), new FrameworkPropertyMetadata(new ControlTemplate(typeof(Row)) { VisualTree = border }));
        }

        internal DataGridControl Owner { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                Background = value ? SystemColors.HighlightBrush : Brushes.Transparent;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            var cell = e.OriginalSource as DependencyObject;
            while (cell != null && !(cell is ContentPresenter presenter && presenter.Tag is ColumnBase))
                cell = cell is Visual ? VisualTreeHelper.GetParent(cell) : LogicalTreeHelper.GetParent(cell);
            Owner?.OnRowClicked(this, (cell as ContentPresenter)?.Tag as ColumnBase);
        }
    }

    /// <summary>
    /// Carries no data in this stub, unlike Xceed's arguments, which describe what was added to and
    /// removed from the selection. Handlers here must read SelectedItems instead.
    /// </summary>
    public class DataGridSelectionChangedEventArgs : EventArgs
    {
    }
}
