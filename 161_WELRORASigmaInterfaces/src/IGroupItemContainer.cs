/*
 * One group: its name and a read-only observable list of items.
 */
using System.Collections.ObjectModel;

namespace WELRORA.SigmaInterfaces
{
    public interface IGroupItemContainer
    {
        ReadOnlyObservableCollection<object> Items { get; }
        object Name { get; }
    }
}
