namespace WELRORA.SecsGemUsingFabLink.Helper
{
    /// <summary>Whether the load ports are in service for the host (E87 port service state).</summary>
    public enum FabLinkServiceState
    {
        OutOfService,
        InService,
    }
}
