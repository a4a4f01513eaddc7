/*
 * Read-side view of one VID entry in a received S2F48, holding the VID and its attribute item
 * undecoded.
 */
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring.Messages
{
    public class VariableLimitAttribute
    {
        public INumericItem Vid { get; set; }

        public List<Item> ListOfItems { get; set; }

        public VariableLimitAttribute()
        {
            ListOfItems = new List<Item>();
        }
    }
}
