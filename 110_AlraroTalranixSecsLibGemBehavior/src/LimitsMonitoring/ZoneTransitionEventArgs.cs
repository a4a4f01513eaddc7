/*
 * Event data for LimitsMonitoring.ZoneTransitionEvent: which VID crossed which limit, and whether
 * it rose into the upper zone or fell into the lower one.
 */
using System;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring
{
    public class ZoneTransitionEventArgs:EventArgs
    {
        public uint VID { get; private set; }
        public byte LimitId { get; private set; }
        public TransitionType TransitionType { get; private set; }

        public ZoneTransitionEventArgs() { }
        public ZoneTransitionEventArgs(uint vid, byte limitId, TransitionType transitionType)
        {
            this.VID = vid;
            this.LimitId = limitId;
            this.TransitionType = transitionType;
        }
    }

}
