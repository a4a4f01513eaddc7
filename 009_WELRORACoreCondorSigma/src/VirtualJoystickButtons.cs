namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Joystick functions that no physical button has (the physical ones are
    /// WELRORA.TesterInterface.JoystickButtons): raised by the software, e.g. by a fixture or a
    /// trigger input, and mapped to buttons by JoystickButtonMapping.
    /// </summary>
    public enum VirtualJoystickButtons
    {
        None,
        VirtualSigmaStage1,
        VirtualSigmaStage2,
        VirtualSigmaStageUp,
        VirtualSigmaStageDown,
        VirtualMoveToIdlePosition,
        VirtualFanNext,
        VirtualSpecialTestingStarted,
        VirtualSpecialTestingCompleted,
        VirtualSpecialWaitForTrigger,
        VirtualTriggerStartTestingGood,
        VirtualTriggerStartTestingBad,
        VirtualTriggerStopTesting,
    }
}
