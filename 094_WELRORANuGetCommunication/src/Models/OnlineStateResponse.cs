/*
 * Result type of online-state handlers; the shown services discard it.
 */
namespace WELRORA.NuGet.Communication.Models
{
    public class OnlineStateResponse
    {
        public bool Online { get; set; }

        public OnlineStateResponse()
        { }
    }
}
