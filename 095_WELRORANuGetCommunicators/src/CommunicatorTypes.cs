/*
 * Names the kinds of communicator; TCP_CLIENT and Tcp are aliases carrying TcpClientCommunicator's
 * value.
 */
namespace WELRORA.NuGet.Communicators
{
    public enum CommunicatorTypes
    {
        NamedPipeServerCommunicator,
        NamedPipeClientCommunicator,
        TcpListenerCommunicator,
        TcpClientCommunicator,
        TCP_CLIENT = TcpClientCommunicator,
        Tcp = TcpClientCommunicator
    }
}
