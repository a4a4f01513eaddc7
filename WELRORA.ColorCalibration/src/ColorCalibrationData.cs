namespace WELRORA.ColorCalibration
{
    /// <summary>
    /// Data of a colour calibration of a camera. 189's calibration screen only creates an instance
    /// (it names the namespace for its colour LUT work); no member is read yet.
    /// </summary>
    public class ColorCalibrationData
    {
    }
}
