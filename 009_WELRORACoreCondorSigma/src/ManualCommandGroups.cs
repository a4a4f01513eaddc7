/*
 * Groups manual commands; Axes, value zero, is the only group.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    public enum ManualCommandGroups
    {
        Axes = 0,
    }
}
