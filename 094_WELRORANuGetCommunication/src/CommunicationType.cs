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
        /// Shares the value of NamedPipeServer, so the two cannot be told apart.
        /// </summary>
        SerialPort = NamedPipeServer,
        /// <summary>
        /// The TCP/IP client as the application resolves it (SocketClientCommunicationServiceAsync).
        /// </summary>
        Socket_Client = TcpIpClient
    }
}
