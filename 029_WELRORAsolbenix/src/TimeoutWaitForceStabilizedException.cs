/*
 * Message-less ForceOffsetException subtype; only its type identifies the failure.
 */
namespace WELRORA.solbenix
{
    public class TimeoutWaitForceStabilizedException : ForceOffsetException
    {
        public TimeoutWaitForceStabilizedException()
        {
        }
    }
}
