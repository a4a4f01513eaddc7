namespace WELRORA.Methods.Model
{
    /// <summary>
    /// The kind of force gauge the calibration reads: a Chatillon gauge over a serial port, or a
    /// GSV amplifier through its native library (MEGSV.dll).
    /// </summary>
    public enum ForceGaugeOutputType
    {
        Chatillon,
        GSV
    }
}
