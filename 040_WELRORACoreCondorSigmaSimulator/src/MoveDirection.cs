/*
 * Names a movement direction whose values -1, 0 and 1 match its sign.
 */
namespace WELRORA.CoreCondorSigmaSimulator
{
    internal enum MoveDirection
    {
        Decreasing = -1,
        Stopped = 0,
        Increasing = 1,
    }
}
