namespace AutomationModel
{
    /// <summary>
    /// Which editor the joysticks currently serve (<see cref="RunSettings.EditMode"/>).
    /// </summary>
    public enum JoystickEditMode
    {
        None,
        AutomationEditor,
        FiducialEditor,
        WireRecognition,
        Unlimited
    }
}
