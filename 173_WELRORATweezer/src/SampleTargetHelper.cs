/*
 * Plain data holder for one sample target: a position and two forces in raw counts, plus a text
 * description.
 */
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Tweezer
{
    public class SampleTargetHelper
    {
        public short PositionInCounts { get; set; }
        public short ForceThresholdInAdCounts { get; set; }
        public short ForceInAdCounts { get; set; }
        public string Description { get; set; }
    }
}
