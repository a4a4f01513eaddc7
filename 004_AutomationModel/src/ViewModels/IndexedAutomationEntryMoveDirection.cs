namespace AutomationModel.ViewModels
{
    /// <summary>
    /// The direction in which an entry is moved in the automation editor.
    /// </summary>
    public enum IndexedAutomationEntryMoveDirection
    {
        Up,
        Down
    }
}
