/*
 * Holds the online flag that IsOnline reads and online handlers receive.
 */
namespace WELRORA.NuGet.Communication.Models
{
    public class OnlineStateRequest
    {
        public bool OnlineState { get; set; }

        public OnlineStateRequest()
        { }
    }
}
