using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Gem.Behavior.Alarms;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring
{
    /// <summary>
    /// The Transition type of two limit levels.
    /// </summary>
    public enum TransitionType
    {
        /// <summary>
        /// From lower to upper zone.
        /// </summary>
        LowerToUpperZone,
        /// <summary>
        /// From upper to lower zone
        /// </summary>
        UpperToLowerZone
    }
}
