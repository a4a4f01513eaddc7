/*
 * Read-side view of one error entry in a received S2F46: its VID, its LVACK byte item, and each
 * failing LID mapped to its reason byte.
 */
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring.Messages
{
    public class InvalidParameter
    {
        public INumericItem Vid { get; set; }
        public BinaryItem Lvack { get; set; }
        public Dictionary<BinaryItem, BinaryItem> LimitDictionary { get; set; }
        public InvalidParameter()
        {
            LimitDictionary = new Dictionary<BinaryItem, BinaryItem>();
        }
    }
}
