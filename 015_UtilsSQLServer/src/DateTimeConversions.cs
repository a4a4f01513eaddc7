using System;
using WELRORA.UtilsManaged;

namespace UtilsSQLServer
{
    /// <summary>
    /// Conversions between the date and time columns of the SPC database and .NET values.
    /// The database keeps a moment in two Int32 columns:
    /// date = days since January 1st 1980, time = milliseconds since midnight.
    /// </summary>
    public static class DateTimeConversions
    {
        private static readonly DateTime DatabaseBaseDate = new DateTime(1980, 1, 1);

        /// <summary>
        /// Converts the database date and time columns to a DateTimeOffset (local offset).
        /// Values out of range are reported and give the base date 1980-01-01.
        /// </summary>
        public static void DatabaseDateAndTime2DateTime(out DateTimeOffset outTime, Int32 date, Int32 time)
        {
            try
            {
                outTime = DatabaseBaseDate + TimeSpan.FromDays(date) + TimeSpan.FromMilliseconds(time);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Utils.ReportError(new WELRORAApplicationException(String.Format("date = {0} [days since 1980-01-01], time = {1} [milliseconds since midnight]", date, time), ex));
                outTime = DatabaseBaseDate;
            }
        }

        /// <summary>The database date column with its time column, as a DateTimeOffset.</summary>
        public static DateTimeOffset DatabaseDateAndTime2DateTime(this Int32 date, Int32 time)
        {
            DatabaseDateAndTime2DateTime(out DateTimeOffset result, date, time);
            return result;
        }

        /// <summary>
        /// Converts a moment to the values stored in the database date and time columns.
        /// </summary>
        public static void DateTimeOffsettoIntDateIntTime(this DateTimeOffset datetime, out Int32 date, out Int32 time)
        {
            date = (datetime.LocalDateTime - DatabaseBaseDate).Days;
            time = (Int32)(datetime.LocalDateTime - DatabaseBaseDate - TimeSpan.FromDays(date)).TotalMilliseconds;
        }
    }
}
