/*
 * Converts between DateTimeOffset values and the database's split date and time integers: whole
 * days since 1980-01-01 plus milliseconds since midnight. Both directions clamp input instead of
 * rejecting it. Negative days become zero, times before 1980 become 1980-01-01, and milliseconds
 * are kept within 0..86,400,000. An ArgumentOutOfRangeException is passed to Utils.ReportError
 * instead of propagating, which leaves the out values at their initial defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCDatabase
{
     #region TemplreLibryDatabaseModelHelper - DateTime conversion support
     static class DatabaseDateTimeSupport
     {
        // constant part - from database model
        // time[ms] precision -> per day: 24 * 60 * 60 * 1000
        static readonly DateTime _startDate19800101 = new DateTime(1980, 1, 1);  // DateTime initial start time for days count (int type is enough)
        /// <summary>
        /// 86,400,000 ms per day, used as the upper bound of the time clamp below.
        /// </summary>
        const int constantMillisecondsPerDay = 24 * 60 * 60 * 1000; //1000 => #ms, 60 => #s, 60 => #min, 24 => #h

        /// <summary>
        /// Takes the absolute value and caps it at one day, so -5000 becomes 5000 and 90,000,000
        /// becomes 86,400,000. Exactly 86,400,000 passes unchanged and rolls over into the next day
        /// when added.
        /// </summary>
        private static Int32 BoundaryCheckForMillisecondsFromMidnight(Int32 millisecondsFromMidnight)
        {
            Int32 valabs= Math.Abs(millisecondsFromMidnight);
            if(valabs > constantMillisecondsPerDay)
            {
                return constantMillisecondsPerDay;
            }
            return valabs;
        }


        #region public DateTimeOffset -> IntDBDate / IntDBTime + IntDBDate / IntDBTime --> DateTimeOffset
        public static void DatabaseDateAndTimeToDateTimeOffset(int? daysFromStart, Int32? millisecondsFromMidnight, out DateTimeOffset outTime)
        {
            // The start date is the result when either part is null or the addition throws.
            outTime = _startDate19800101; // initial
            if (daysFromStart.HasValue && millisecondsFromMidnight.HasValue) // DateOffset to Int conversion if has value - otherwise return
            {
                Int32 daysFromStartVal = daysFromStart.GetValueOrDefault();
                Int32 millisecondsFromMidnightVal = millisecondsFromMidnight.GetValueOrDefault();
                Int32 daysFromStart_loc = (daysFromStartVal < 0)?0:daysFromStartVal;
                Int32 millisecondsFromMdinight_loc = BoundaryCheckForMillisecondsFromMidnight(millisecondsFromMidnightVal);
                // Example: days 2 and 3,600,000 ms give 1980-01-03 01:00:00.
                try
                {
                    // constructed of DateTime from _startDate + days difference + seconds and milliseconds difference
                    outTime = _startDate19800101 + TimeSpan.FromDays(daysFromStart_loc) + TimeSpan.FromMilliseconds(millisecondsFromMdinight_loc);
                }
                catch (ArgumentOutOfRangeException argOutEx)
                {
                    Utils.ReportError(new WELRORAApplicationException($"date = {daysFromStart_loc} [days since 1980-01-01], time = {millisecondsFromMdinight_loc} [milliseconds since midnight] leads to argument exception: ", argOutEx));
                }
            }
        }

        // DateTimeOffset to IntDatabaseDate, IntDatabaseTime
        public static void DateTimeOffsetToIntDatabaseDateIntDatabaseTime(DateTimeOffset datetime, out Int32? date, out Int32? time)
        {
            date = null;  // initial
            time = null;  // initial
            try
            {
                // Uses the local clock time. Anything earlier than 1980-01-01 is clamped so that
                // date and time are never negative.
                DateTime datetime_loc = (datetime.LocalDateTime < _startDate19800101) ? _startDate19800101 : datetime.LocalDateTime;
                var diffTime = datetime_loc - _startDate19800101; // defferencde between times
                date = diffTime.Days; // days from start date
                // Subtracting the whole days leaves the time of day, truncated to whole
                // milliseconds. For example, 1980-01-03 01:00:00.5004 local gives date 2 and time
                // 3,600,500.
                time = (int)(diffTime - TimeSpan.FromDays(date.Value)).TotalMilliseconds; // time precise to milliseconds
            }
            catch (ArgumentOutOfRangeException argOutEx)
            {
                Utils.ReportError(new WELRORAApplicationException($"Date time offset {datetime} leads to argument exception: ", argOutEx));
            }
        }
        #endregion
    }
     #endregion
}
