/*
 * Three outcomes for an automation error: retry the step, skip it, or stop.
 */
namespace AutomationModel
{
    public enum ENAutomationErrorResult
    {
        Retry = 0,
        Skip = 1,
        Stop = 2
    }
}
