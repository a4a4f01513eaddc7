// Stand-in for the item properties of Xceed's "DataGrid for WPF" (DataGridItemPropertyBase,
// DataGridUnboundItemProperty and its QueryValue event arguments), which no registry here serves.
using System;
using System.Collections;
using System.ComponentModel;

namespace Xceed.Wpf.DataGrid
{
    /// <summary>A named value of the grid's items, with its type.</summary>
    public abstract class DataGridItemPropertyBase
    {
        public string Name { get; set; }
        public Type DataType { get; set; }

        /// <summary>Whether the auto-filter lists the distinct values of this property.</summary>
        public bool CalculateDistinctValues { get; set; } = true;

        internal abstract object GetValue(object item);
    }

    /// <summary>A property that the items do not have: each value is asked for through QueryValue.</summary>
    public class DataGridUnboundItemProperty : DataGridItemPropertyBase
    {
        public event EventHandler<DataGridItemPropertyQueryValueEventArgs> QueryValue;

        /// <summary>Kept with the property; this stand-in does not sort on it.</summary>
        public IComparer SortComparer { get; set; }

        internal override object GetValue(object item)
        {
            var args = new DataGridItemPropertyQueryValueEventArgs(item);
            QueryValue?.Invoke(this, args);
            return args.Value;
        }
    }

    /// <summary>A property read from the item itself (a field of a DataRowView, a CLR property).</summary>
    internal sealed class DataGridItemProperty : DataGridItemPropertyBase
    {
        internal override object GetValue(object item) => item == null ? null : TypeDescriptor.GetProperties(item)[Name]?.GetValue(item);
    }

    public class DataGridItemPropertyQueryValueEventArgs : EventArgs
    {
        internal DataGridItemPropertyQueryValueEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
        public object Value { get; set; }
    }
}
