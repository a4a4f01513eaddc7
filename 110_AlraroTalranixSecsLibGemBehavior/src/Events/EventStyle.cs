namespace Alraro.Talranix.SecsLib.Gem.Behavior.Events
{
    /// <summary>
    /// Behaviors of the event
    /// </summary>
    public enum EventStyle
    {
        /// <summary>
        /// State figure 30: Only send if reports are enabled.
        /// </summary>
        E30,
        /// <summary>
        /// State figure 40: Send if reports are enabled. Save if reports are disabled, 
        /// send if enabled and there are older saved events
        /// </summary>
        E40,
        /// <summary>
        /// State figure 50: Send event and make all reports in CEID linkage visible. Request to enable 
        /// reports in the linked events.
        /// </summary>
        E53
    }
}
