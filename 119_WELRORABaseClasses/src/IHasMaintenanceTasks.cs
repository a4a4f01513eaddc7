using System.Collections.Generic;

namespace WELRORA.BaseClasses
{
    /// <summary>
    /// A device (tester, measurement unit) that offers maintenance tasks.
    /// </summary>
    public interface IHasMaintenanceTasks
    {
        List<MaintenanceTaskWithDuration> GetMaintenanceTasks();
    }
}
