using Alraro.Talranix.SecsLib.Gem.DataCollection;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Alarms
{
    /// <summary>
    /// Wrapper class for alarm set state events. To avoid several event handlers
    /// due to alarm setting and resetting, the alarm sent event will be created
    /// by the AlarmManager class according to this wrapper.
    /// </summary>
    internal class AlarmSetState
    {
        /// <summary>
        /// Get or set the alarm object
        /// </summary>
        public Alarm Alarm { get; set; }
        /// <summary>
        /// Indicates whether the alarm is set or cleared
        /// </summary>
        public bool Set { get; set; }

        /// <summary>
        /// Set true means the alarm is being raised, false that it is being cleared, so one event
        /// type covers both transitions.
        /// </summary>
        public AlarmSetState(Alarm alarm, bool set)
        {
            Alarm = alarm;
            Set = set;
        }
    }
}
