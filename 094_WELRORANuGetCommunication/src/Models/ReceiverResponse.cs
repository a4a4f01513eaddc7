/*
 * Result type of receiver handlers; the shown services discard the returned value.
 */
namespace WELRORA.NuGet.Communication.Models
{
    public class ReceiverResponse
    {
        public byte[] SendMessage { get; set; }

        public ReceiverResponse()
        { }
    }
}
