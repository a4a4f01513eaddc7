namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Which logic detects the touchdown of a sensor on the sample: the tester's own force
    /// analysis (Sigma, Inverse, soft-synced), the measurement unit (Internal), an external
    /// touchdown sensor (External, Beckhoff) or an electrical contact.
    /// </summary>
    public enum TouchdownProviderType
    {
        Inverse = 0,
        Sigma,
        Internal,
        External,
        Beckhoff,
        ElectricalContact,
        eTPT_SOFTSYNCED,
    }
}
