using System;

namespace WELRORA.Lib
{
    /// <summary>
    /// Date and time in the Clarion format of the Condor's EEPROM records: the date is the number
    /// of days since 28 December 1800 (1 January 1801 is day 4), the time the number of hundredths
    /// of a second since midnight plus one (midnight is 1).
    /// </summary>
    public static class ClarionDateTime
    {
        private static readonly DateTime DayZero = new DateTime(1800, 12, 28);

        public static DateTime FromClarionDateField(long date)
        {
            return DayZero.AddDays(date);
        }

        /// <summary>
        /// A time field of 0 (no time) gives midnight.
        /// </summary>
        public static DateTime FromClarionDateAndTimeFields(long date, long time)
        {
            return FromClarionDateField(date).AddMilliseconds(Math.Max(0, time - 1) * 10);
        }

        public static long ToClarionDateField(DateTime dateTime)
        {
            return (long)(dateTime.Date - DayZero).TotalDays;
        }

        public static void ToClarionDateAndTimeField(DateTime dateTime, out uint date, out uint time)
        {
            date = (uint)ToClarionDateField(dateTime);
            time = (uint)(dateTime.TimeOfDay.Ticks / TimeSpan.TicksPerMillisecond / 10) + 1;
        }
    }
}
