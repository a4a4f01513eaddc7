/*
 * Process job milestones numbered 1 to 5, and the default value 0 has no name.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum ProcessJobMilestone
    {
        JobSetup=1,
        JobProcessing=2,
        JobProcessingComplete=3,
        JobComplete=4,
        JobWaitingForStart=5
    }
}
