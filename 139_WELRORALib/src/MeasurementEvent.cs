using System;
using System.Linq;
using System.Text;

namespace WELRORA.Lib
{
    /// <summary>
    /// One marked event during an operation, stamped with seconds since its start.
    /// </summary>
    public class MeasurementEvent
    {
        
        /// <summary>
        /// The time in seconds, from the beginning of an operation.
        /// </summary>
        public double Time { get; set; }

        public Checkmark Event { get; set; }
        /// <summary>
        /// Format an event as its time and the event, separated by a comma
        /// </summary>
        public override string ToString()
        {
            // Time 90.5 prints as "00:01:30.5000000,<event>", using TimeSpan's constant format.
            StringBuilder sb = new StringBuilder();
            TimeSpan t = TimeSpan.FromSeconds(Time);
            sb.Append(t);
            sb.Append(",");
            sb.Append(Event);
            return sb.ToString();
        }
    }
}
