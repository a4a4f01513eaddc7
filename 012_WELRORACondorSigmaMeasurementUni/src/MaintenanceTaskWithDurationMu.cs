/*
 * Base for maintenance tasks that work on the MU given at construction; Save stores that MU's
 * configuration instead of any task data.
 */
using WELRORA.BaseClasses;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public abstract class MaintenanceTaskWithDurationMu : MaintenanceTaskWithDuration
    {
        protected readonly MU mu;

        public MaintenanceTaskWithDurationMu(MU mu)
        {
            this.mu = mu;
        }

        public override void Save()
        {
            mu.StoreConfiguration();
        }
    }
}
