/*
 * Result type of connection-state handlers; the shown services ignore it.
 */
namespace WELRORA.NuGet.Communication.Models
{
    public class ConnectionStateResponse
    {
        public bool IsConnected { get; set; }

        public ConnectionStateResponse()
        { }
    }
}
