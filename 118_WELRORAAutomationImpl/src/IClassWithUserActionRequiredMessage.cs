namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// interface for objects which contain a user action required message
    /// </summary>
    public interface IClassWithUserActionRequiredMessage
    {
        /// <summary>
        /// message for user dialog
        /// </summary>
        string UserActionRequiredMessage { get; set; }
    }
}
