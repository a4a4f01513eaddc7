namespace WELRORA.SharedClasses
{
    /// <summary>
    /// How far the linear axes may travel: the sensor's restricted area, the full travel, or the
    /// travel a calibration needs.
    /// </summary>
    public enum WorkAreaMode
    {
        Null,
        Restricted,
        Unrestricted,
        Develop,
        ForCalibration,
        ForJoystickEnablingCalibration,
    }
}
