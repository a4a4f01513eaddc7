namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Joystick rights of a user. The levels are compared by order (Zero: no joystick, One: slow
    /// moves, Two: limited speed, Three: full speed); the other names are the same levels under the
    /// names some callers use.
    /// </summary>
    public enum OperatorJoystickSpeedLevel
    {
        Zero = 0,
        Disabled = Zero,
        One = 1,
        JoystickDisabled = One,
        Two = 2,
        LimitedSpeed = Two,
        Three = 3,
        Full = Three,
        FullSpeed = Three,
        Max = Three,
    }

    /// <summary>
    /// The joystick speed a caller asks for; the axis combines it with the user's
    /// <see cref="OperatorJoystickSpeedLevel"/> to give the speed that is allowed.
    /// </summary>
    public enum OperatorJoystickSpeedRequestLevel
    {
        Off = 0,
        MechanicalOnly,
        BacksideOnly,
        AuxUi,
        CheckinAutomationHandler,
        CheckinHandler,
        LowSpeed,
        NormalSpeed,
        LimitedSpeed,
        FullSpeed,
        SuperSpeed,
        DualSpeed,
        VeryFast,
        LiveView,
        UseOperatorLevel,
        OperatorWithMachineMoveAndAccess,
        X_Y_Z_Axis_MIN,
        Z_Axis_MAX,
    }
}
