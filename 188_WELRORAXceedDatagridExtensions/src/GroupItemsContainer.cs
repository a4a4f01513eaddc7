using System.Collections.ObjectModel;

using WELRORA.SigmaInterfaces;

namespace WELRORA.XceedDatagridExtensions
{
    /// <summary>One group of a grid with its items (sub-groups or items), as XCeedDataGridWithDynamicColumns reports it.</summary>
    public class GroupItemsContainer : IGroupItemContainer
    {
        public GroupItemsContainer(ReadOnlyObservableCollection<object> items, object name)
        {
            Items = items;
            Name = name;
        }

        public ReadOnlyObservableCollection<object> Items { get; }
        public object Name { get; }
    }
}
