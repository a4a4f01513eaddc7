namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Names encode the sensor body force range; order sets the underlying integer values.
    /// </summary>
    public enum SensorBodies
    {
        b100gf,
        b250gf,
        b1kgf,
        b10kgf,
        b100kgf,
        b200kgf,
    }
}
