/*
 * Serializable record of one numbered limit for a variable, with lower and upper boundary items
 * left null until set.
 */
using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring
{
    [Serializable]
    public class Limit
    {
        public byte LimitId { get; set; }
        public Item LowerBoundary { get; set; }
        public Item UpperBoundary { get; set; }

        public Limit(byte limitId)
        {
            LimitId = limitId;
        }
    }
}
