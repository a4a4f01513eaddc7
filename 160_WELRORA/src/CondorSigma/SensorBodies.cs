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

        // The names the calibration methods use for the same bodies, smallest first: the jig
        // shear bodies and the weight calibration bodies.
        Apollo = b100gf,
        Atlas = b250gf,
        Gaia = b1kgf,
        Libra = b10kgf,
        Jupiter = b100kgf,
        Mars = b200kgf,
        CondorSigma_W01 = b100gf,
        CondorSigma_WP02 = b250gf,
        CondorSigma_WP03 = b1kgf,
        CondorSigma_WP04 = b10kgf,
        CondorSigma_WP05 = b100kgf,
    }
}
