using System;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Class used for all general database support
    /// </summary>
    static class DatabaseSupport
    {
        /// <summary>
        /// Function used to convert from the Database DateTime Int32/Int32 to .NET DateTimeOffset
        /// Day = Days since January 1st 1980
        /// Time = Milliseconds since midnight
        /// </summary>
        /// <param name="outTime">Returned value for the .NET DateTimeOffset combined value</param>
        /// <param name="date">value from database</param>
        /// <param name="time">value from database</param>
        public static void DatabaseDateAndTime2DateTime(out DateTimeOffset outTime, Int32 date, Int32 time)
        {
            try
            {
                // Day 0 with time 0 is 1980-01-01 00:00; date 1, time 3600000 gives 1980-01-02
                // 01:00. The DateTime converts implicitly to a DateTimeOffset using the local
                // offset.
                outTime = new DateTime(1980, 1, 1) + TimeSpan.FromDays(date) + TimeSpan.FromMilliseconds(time);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Out-of-range day or millisecond counts are reported, not thrown.
                Utils.ReportError(new WELRORAApplicationException(String.Format("date = {0} [days since 1980-01-01], time = {1} [milliseconds since midnight]", date, time), ex));
                // After a failed conversion, callers receive the 1980-01-01 base date instead of
                // an exception.
                outTime = new DateTime(1980, 1, 1);
            }
        }

        /// <summary>
        /// Function used to convert from .NET DateTime to INT32 used for the storage in the Database
        /// Day = Days since January 1st 1980
        /// Time = Milliseconds since midnight
        /// </summary>
        /// <param name="datetime">DateTimeOffset to convert</param>
        /// <param name="date">outputvalue to be stored in database</param>
        /// <param name="time">outputvalue to be stored in database</param>
        public static void DateTimeOffsettoIntDateIntTime(DateTimeOffset datetime, out Int32 date, out Int32 time)
        {
            // Whole days only; for a moment before 1980 this is negative, because TimeSpan.Days
            // truncates toward zero.
            date = (datetime.LocalDateTime - new DateTime(1980, 1, 1)).Days;
            // Remaining milliseconds within that day, e.g. 1980-01-02 01:00 gives date 1, time
            // 3600000.
            time = (Int32)(datetime.LocalDateTime - new DateTime(1980, 1, 1) - TimeSpan.FromDays(date)).TotalMilliseconds;
        }
    }
}
