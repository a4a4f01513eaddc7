/*
 * Pairs a time in seconds with a Checkmark and renders both as one comma-separated text.
 */
using System;
using System.Text;

namespace WELRORA.Lib
{
    public class MeasurementEvent
    {
        public double Time { get; set; }
        public Checkmark Event { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Seconds become a TimeSpan, so 90.5 prints as 00:01:30.5000000.
            TimeSpan time = TimeSpan.FromSeconds(Time);
            sb.Append(time);
            sb.Append(",");
            sb.Append(Event);
            return sb.ToString();
        }
    }
}
