using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml;

using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Settings;

using WELRORA.UtilsManaged;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.XceedDatagridExtensions
{
    /// <summary>
    /// Helpers for Xceed data grids: unbound item properties and columns made in code, the grid layout kept in
    /// an XML file, and selection by mouse and by scroll position.
    /// </summary>
    public static class UtilsXceed
    {
        private const string SettingsElementName = "DataGridSettings";

        /// <summary>
        /// An item property whose values the items do not hold: each value comes from queryValue. A comparer,
        /// when given, is the property's sort order.
        /// </summary>
        public static DataGridUnboundItemProperty GetColumnProperty(Type dataType, string name,
            EventHandler<DataGridItemPropertyQueryValueEventArgs> queryValue, IComparer sortComparer = null)
        {
            var property = new DataGridUnboundItemProperty { Name = name, DataType = dataType, SortComparer = sortComparer };
            property.QueryValue += queryValue;
            return property;
        }

        /// <summary>A column on fieldName, with one template for its cells and one for its group headers.</summary>
        public static Column GetColumn(string fieldName, string title, bool visible, bool showInColumnChooser,
            DataTemplate cellContentTemplate, DataTemplate groupValueTemplate)
        {
            return new Column
            {
                FieldName = fieldName,
                Title = title,
                Visible = visible,
                ShowInColumnChooser = showInColumnChooser,
                CellContentTemplate = cellContentTemplate,
                GroupValueTemplate = groupValueTemplate
            };
        }

        /// <summary>Writes the grid's column layout, sorting, grouping and fixed columns to fileName as XML.</summary>
        public static void DataGridSaveSettings(DataGridControl dataGrid, string fileName)
        {
            if (dataGrid == null || string.IsNullOrEmpty(fileName))
                return;
            var repository = new SettingsRepository();
            dataGrid.SaveUserSettings(repository, UserSettings.All);
            XmlUtils.XmlWriteWithTypeInfoFile(fileName, SettingsElementName, repository);
        }

        /// <summary>
        /// Applies the layout saved by DataGridSaveSettings. Titles are not part of that layout: the columns
        /// keep the (translated) titles they have. Nothing happens when no file was saved yet.
        /// </summary>
        public static void DataGridLoadSettingsWithoutTitle(DataGridControl dataGrid, string fileName)
        {
            if (dataGrid == null || string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return;
            var repository = new SettingsRepository();
            using (XmlReader reader = XmlReader.Create(fileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                repository.ReadXml(reader);
            dataGrid.LoadUserSettings(repository, UserSettings.All);
        }

        /// <summary>
        /// Selects the row under the mouse in the grid the event happened in. A row that is already part of a
        /// (multiple) selection leaves the selection as it is.
        /// </summary>
        public static void XceedSelectItemFromMouseButtonEventArgs(this MouseButtonEventArgs e)
        {
            Row row = WpfUtils.GetVisualParent<Row>(e.OriginalSource);
            DataGridControl dataGrid = WpfUtils.GetVisualParent<DataGridControl>(row);
            if (row == null || dataGrid == null || row.IsSelected)
                return;
            dataGrid.SelectedItem = row.DataContext;
        }

        /// <summary>
        /// After the grid (the parameter, or the grid a ScrollChanged event came from) scrolled, its current
        /// item becomes the first row in view; with no or one item selected, that row is also selected, while a
        /// selection of several items is kept.
        /// </summary>
        public static void XceedSyncSelectionWithScrollbarPosition(this object parameter)
        {
            object source = (parameter as RoutedEventArgs)?.OriginalSource ?? parameter;
            DataGridControl dataGrid = source as DataGridControl ?? WpfUtils.GetVisualParent<DataGridControl>(source);
            if (dataGrid == null)
                return;
            object firstInView = dataGrid.Items.Cast<object>().FirstOrDefault(item => IsInView(dataGrid, item));
            if (firstInView == null)
                return;
            dataGrid.CurrentItem = firstInView;
            if (dataGrid.SelectedItems.Count <= 1)
                dataGrid.SelectedItem = firstInView;
        }

        private static bool IsInView(DataGridControl dataGrid, object item)
        {
            if (!(dataGrid.ItemContainerGenerator.ContainerFromItem(item) is FrameworkElement row) || !row.IsVisible)
                return false;
            Point top = row.TransformToAncestor(dataGrid).Transform(new Point(0, 0));
            return top.Y >= 0 && top.Y < dataGrid.ActualHeight;
        }
    }
}
