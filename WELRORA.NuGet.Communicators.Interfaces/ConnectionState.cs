namespace WELRORA.NuGet.Communicators.Interfaces
{
    /// <summary>
    /// State of a link as the communicators report it: None (idle or closed for good), Connecting
    /// (an attempt is running), Connected, Disconnected (the peer went away).
    /// </summary>
    public enum ConnectionState
    {
        None,
        Connecting,
        Connected,
        Disconnected
    }
}
