// Stand-in for Xceed.Utils.Collections.ReadOnlyObservableHashList of Xceed's "DataGrid for WPF", which no
// registry here serves: a read-only, observable list of distinct values.
using System.Collections.ObjectModel;

namespace Xceed.Utils.Collections
{
    public class ReadOnlyObservableHashList : ReadOnlyObservableCollection<object>
    {
        internal ReadOnlyObservableHashList(ObservableCollection<object> list)
            : base(list)
        {
        }
    }
}
