/*
 * Supplies the grouping levels and the item containers for the groups.
 */
using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{

    public interface IGroupDataProvider
    {
        List<IGroupLevelInfo> GetGroupLevelsInfo();

        List<IGroupItemContainer> GetGroupItemContainers();
    }
}
