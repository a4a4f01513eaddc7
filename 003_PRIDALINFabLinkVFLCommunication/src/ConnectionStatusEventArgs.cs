namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Collects all information provided with a connection status change
    /// </summary>
    public delegate void ConnectionStatusEventHandler(ConnectionStatusEventArgs args);
}
