/*
 * Acknowledge codes stored as a byte: 0 Accepted, 1 Denied, 2 TryAgain.
 */
namespace WELRORA.SecsGemUsingFabLink.Helper
{
    public enum CommAck : byte
    {
        Accepted = 0,
        Denied = 1,
        TryAgain = 2
    }
}
