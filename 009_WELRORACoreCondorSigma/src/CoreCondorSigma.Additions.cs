namespace WELRORA.CoreCondorSigma
{
    public sealed partial class CoreCondorSigma
    {
        /// <summary>
        /// Warn the operator when the SECS/GEM host connection is lost (the wafer loader's status
        /// line does so when this is set).
        /// </summary>
        public bool EnableHostNotAvailableMessage { get; set; } = true;

        /// <summary>
        /// The buttons the tester itself handles (AddBaseJoystickCommandsForTester): they keep their
        /// commands when a screen replaces the programmable ones, and stay active while only the
        /// always-handled buttons are enabled.
        /// </summary>
        private static JoystickButtons[] GetButtonsHandledAlways()
        {
            return new[]
            {
                JoystickButtons.ApplyVacuum,
                JoystickButtons.BlueSharp2,
                JoystickButtons.Park,
                JoystickButtons.Null,
                JoystickButtons.LowerLimit,
                JoystickButtons.Delete,
                JoystickButtons.BlueDot,
                JoystickButtons.YellowDot,
            };
        }
    }
}
