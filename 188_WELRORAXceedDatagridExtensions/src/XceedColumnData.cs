using System.Windows;
using System.Windows.Data;

using Xceed.Wpf.DataGrid;

namespace WELRORA.XceedDatagridExtensions
{
    /// <summary>
    /// Description of one grid column that a view model hands to XCeedDataGridWithDynamicColumns (through its
    /// ColumnCollection), which turns it into a Column, optionally under a merged header column.
    /// </summary>
    public class XceedColumnData
    {
        public XceedColumnData()
        {
        }

        /// <summary>Takes over the description of an existing grid column.</summary>
        public XceedColumnData(ColumnBase column)
        {
            FieldName = column.FieldName;
            Title = column.Title?.ToString();
            Width = column.Width.Value;
            CellContentTemplate = column.CellContentTemplate;
            AllowGroup = column.AllowGroup;
            Converter = (column as Column)?.DisplayMemberBindingInfo?.Converter;
        }

        public string FieldName { get; set; }
        public string Title { get; set; }
        public double Width { get; set; } = 125d;
        public IValueConverter Converter { get; set; }
        public DataTemplate CellContentTemplate { get; set; }
        public bool AllowGroup { get; set; } = true;

        /// <summary>Field name of the merged header column this column is shown under.</summary>
        public string MergedColumnFieldName { get; set; }
        public string MergedColumnTitle { get; set; }
        public int? MergedVisiblePosition { get; set; }
    }
}
