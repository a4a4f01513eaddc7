namespace WELRORA.BaseClasses
{
    /// <summary>
    /// Whatever shows the operator that a production task is running (the set-up screens); a task
    /// sets Busy while it executes.
    /// </summary>
    public interface IBusyIndicator
    {
        bool Busy { get; set; }
    }
}
