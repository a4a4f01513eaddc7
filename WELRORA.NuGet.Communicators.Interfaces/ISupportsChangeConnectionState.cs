namespace WELRORA.NuGet.Communicators.Interfaces
{
    /// <summary>
    /// A receiver that also wants the connection state of the communicator it is registered with.
    /// </summary>
    public interface ISupportsChangeConnectionState
    {
        void ChangeConnectionState(ConnectionState connectionState);
    }
}
