using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        private static readonly object s_latestTimeSeenLock = new object();

        /// <summary>
        /// The file that keeps the latest time (UTC) this program has seen, for <see cref="TimeHasBeenSetBack"/>.
        /// </summary>
        public static string LatestTimeSeenFile
        {
            get { return Path.Combine(BaseDir, "LatestTimeSeen.txt"); }
        }

        /// <summary>
        /// True when the clock reads earlier than the latest time this program has seen (kept in
        /// <see cref="LatestTimeSeenFile"/>), i.e. the clock has been set back. Otherwise the current time
        /// becomes the latest time seen. The time is compared in UTC, so daylight saving changes do not count.
        /// </summary>
        public static bool TimeHasBeenSetBack()
        {
            lock (s_latestTimeSeenLock)
            {
                var now = DateTime.UtcNow;
                var latestTimeSeen = DateTime.MinValue;
                try
                {
                    if (File.Exists(LatestTimeSeenFile))
                    {
                        latestTimeSeen = new DateTime(long.Parse(File.ReadAllText(LatestTimeSeenFile).Trim(), CultureInfo.InvariantCulture), DateTimeKind.Utc);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is FormatException || ex is OverflowException || ex is ArgumentOutOfRangeException)
                {
                    Trace.WriteLine(Timestamp + " TimeHasBeenSetBack: cannot read " + LatestTimeSeenFile + ": " + ex.Message);
                }

                if (now < latestTimeSeen)
                {
                    return true;
                }

                try
                {
                    File.WriteAllText(LatestTimeSeenFile, now.Ticks.ToString(CultureInfo.InvariantCulture));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    Trace.WriteLine(Timestamp + " TimeHasBeenSetBack: cannot write " + LatestTimeSeenFile + ": " + ex.Message);
                }

                return false;
            }
        }

        /// <summary>
        /// The date and time <paramref name="months"/> months from now.
        /// </summary>
        public static DateTime GetDateInMonthsFromNow(int months)
        {
            return DateTime.Now.AddMonths(months);
        }

        /// <summary>
        /// Date and time for texts and logs, independent of the culture, e.g. "2024-03-01 14:05:09".
        /// </summary>
        public static string FormatDateTime(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
