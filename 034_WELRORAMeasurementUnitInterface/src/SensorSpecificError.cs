namespace WELRORA.MeasurementUnitInterface
{
    /// <summary>
    /// The one-byte code that the measurement unit's SensorSpecificErrorOccurred event carries
    /// (eventGroupMU.SensorSpecificErrorOccurred); its meaning depends on the sensor in use.
    /// </summary>
    [WELRORA.UtilsManaged.FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    public enum SensorSpecificError : byte
    {
    }
}
