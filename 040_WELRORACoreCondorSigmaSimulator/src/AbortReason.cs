/*
 * Lists the four reasons a run may be aborted, numbered 0 to 3.
 */
namespace WELRORA.CoreCondorSigmaSimulator
{
    internal enum AbortReason
    {
        Emergency = 0,
        Touchdown = 1,
        ForceLimitExceeded = 2,
        EndOfTestDetected = 3,
    }
}
