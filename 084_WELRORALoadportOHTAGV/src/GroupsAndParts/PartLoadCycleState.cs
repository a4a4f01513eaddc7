/*
 * Cycle state with belt-off delay and timeout, defaulting to 1.0 and 10.0.
 */
namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class PartLoadCycleState : PartCycleState
    {
        public double BeltOffDelay { get; set; } = 1.0;

        public double BeltOffTimeout { get; set; } = 10.0;
    }
}
