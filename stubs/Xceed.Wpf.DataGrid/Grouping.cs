// Stand-in for the grouping types of Xceed's "DataGrid for WPF" (DataGridGroupDescription, GroupLevelDescription
// and its collection), which no registry here serves. Grouping itself is WPF's PropertyGroupDescription.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridGroupDescription : PropertyGroupDescription
    {
        public DataGridGroupDescription(string propertyName)
            : base(propertyName)
        {
        }
    }

    /// <summary>One grouping level of a grid: the field grouped on and the title of its column.</summary>
    public class GroupLevelDescription
    {
        internal GroupLevelDescription(string fieldName, object title)
        {
            FieldName = fieldName;
            Title = title;
        }

        public string FieldName { get; }
        public object Title { get; }
    }

    public class GroupLevelDescriptionCollection : ReadOnlyCollection<GroupLevelDescription>
    {
        internal GroupLevelDescriptionCollection(IList<GroupLevelDescription> levels)
            : base(levels)
        {
        }
    }
}
