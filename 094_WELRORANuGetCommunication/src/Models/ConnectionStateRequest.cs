/*
 * Holds the connection state passed to connection-state handlers.
 */
namespace WELRORA.NuGet.Communication.Models
{
    public class ConnectionStateRequest
    {
        public ConnectionState ConnectionState { get; set; }

        public ConnectionStateRequest()
        { }
    }
}
