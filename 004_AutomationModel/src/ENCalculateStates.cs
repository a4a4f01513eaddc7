/*
 * Internal byte-backed states that name which earlier entry a calculation looks up; None means no
 * lookup.
 */
namespace AutomationModel
{
    internal enum ENCalculateStates : byte
    {
        None = 0,
        LookupMoveBeforePattern = 1,
        LookupMoveBeforeSetFiducial = 2,
        LookupSetFiducialBeforeUseFiducial = 3,
        LookupMoveBeforeEntry = 4
    }
}
