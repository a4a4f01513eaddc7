namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// exception: automation edit or run window open
    /// </summary>
    public class AutomationEditOrRunWindowOpenException : RunAutomationException
    {
        /// <summary>
        /// custom exception: automation edit or run window open
        /// </summary>
        public AutomationEditOrRunWindowOpenException(string message, AutomationApplicationErrors error)
            : base(message, error)
        {
        }
        
    }
}
