namespace WELRORA.NuGet.Communication
{
    public enum CommunicationType
    {
        None,
        NamedPipeClient,
        NamedPipeServer,
        TcpIpClient,
        TcpIpServer,
        /// <summary>
        /// Has its own value, distinct from NamedPipeServer.
        /// </summary>
        SerialPort,
        /// <summary>
        /// The TCP/IP client as the application resolves it (SocketClientCommunicationServiceAsync).
        /// </summary>
        Socket_Client = TcpIpClient
    }
}
