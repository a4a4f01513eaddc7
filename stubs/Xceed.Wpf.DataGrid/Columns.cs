// Stand-in for the column types of Xceed's "DataGrid for WPF" (ColumnBase, Column, MergedColumn, MergedHeader,
// their collections, ColumnWidth and DataGridBindingInfo), which no registry here serves. Plain objects that
// tell the grid when they change; only the members the code base uses.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public abstract class ColumnBase : FrameworkContentElement, INotifyPropertyChanged
    {
        private string _fieldName;
        private object _title;
        private bool _visible = true;
        private int _visiblePosition = -1;
        private ColumnWidth _width = 125d;
        private DataTemplate _cellContentTemplate;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FieldName { get { return _fieldName; } set { Set(ref _fieldName, value); } }
        public object Title { get { return _title; } set { Set(ref _title, value); } }
        public bool Visible { get { return _visible; } set { Set(ref _visible, value); } }
        public int VisiblePosition { get { return _visiblePosition; } set { Set(ref _visiblePosition, value); } }
        public ColumnWidth Width { get { return _width; } set { Set(ref _width, value); } }
        public DataTemplate CellContentTemplate { get { return _cellContentTemplate; } set { Set(ref _cellContentTemplate, value); } }

        /// <summary>Kept with the column; the stand-in grid shows group values as plain text.</summary>
        public DataTemplate GroupValueTemplate { get; set; }
        public bool ShowInColumnChooser { get; set; } = true;
        public bool AllowAutoFilter { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public bool AllowGroup { get; set; } = true;

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class Column : ColumnBase
    {
        /// <summary>How a cell gets its value from the item; null binds to FieldName.</summary>
        public DataGridBindingInfo DisplayMemberBindingInfo { get; set; }
    }

    /// <summary>A header column spanning the columns named in ChildColumnNames (comma separated).</summary>
    public class MergedColumn : ColumnBase
    {
        public string ChildColumnNames { get; set; }
    }

    public class MergedHeader
    {
        public MergedColumnCollection MergedColumns { get; } = new MergedColumnCollection();
    }

    public class ColumnCollection : ObservableCollection<ColumnBase>
    {
    }

    public class MergedColumnCollection : ObservableCollection<ColumnBase>
    {
    }

    /// <summary>A column width in pixels.</summary>
    public struct ColumnWidth
    {
        public ColumnWidth(double value) { Value = value; }

        public double Value { get; }

        public static implicit operator ColumnWidth(double value) => new ColumnWidth(value);
    }

    public class DataGridBindingInfo
    {
        public PropertyPath Path { get; set; }
        public IValueConverter Converter { get; set; }
        public bool BindsDirectlyToSource { get; set; }
        public bool ReadOnly { get; set; }
    }
}
