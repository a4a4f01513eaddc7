using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Controls;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The value of one hexadecimal digit ('0'-'9', 'a'-'f', 'A'-'F'); any other character
        /// throws a FormatException.
        /// </summary>
        public static int HexCharToNumber(char c)
        {
            if (c >= '0' && c <= '9')
                return c - '0';
            if (c >= 'a' && c <= 'f')
                return c - 'a' + 10;
            if (c >= 'A' && c <= 'F')
                return c - 'A' + 10;
            throw new FormatException(string.Format(CultureInfo.InvariantCulture, "'{0}' is not a hexadecimal digit", c));
        }

        /// <summary>
        /// Ends the progress shown by <see cref="ReportProgress(int, string)"/>: an empty text at 0 %.
        /// </summary>
        public static void ClearReportProgress()
        {
            ReportProgress(0, string.Empty);
        }

        /// <summary>
        /// Waits the time, logging what is waited for.
        /// </summary>
        public static void Wait(string reason, TimeSpan time)
        {
            Trace.WriteLine(Timestamp + " Wait " + time.TotalSeconds + " [s]: " + reason);
            Thread.Sleep(time);
        }

        /// <summary>
        /// A version packed by <see cref="MajorMinorToVersion"/> as "major.minor", e.g. 0x00050001
        /// gives "5.1".
        /// </summary>
        public static string Version2a(int version)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", version >> 16, (ushort)version);
        }

        /// <summary>
        /// True when the memory holds anything but the erased value 0xFF, i.e. has been programmed.
        /// </summary>
        public static bool RepresentsProgrammedEeprom(byte[] data)
        {
            return data != null && data.Any(b => b != 0xFF);
        }

        /// <summary>
        /// The build time a firmware reports, made of the C compiler's __DATE__ ("MMM dd yyyy", the
        /// day padded with a space) and __TIME__ ("HH:mm:ss") in either order, e.g.
        /// "Mar  7 2019 14:05:33".
        /// </summary>
        public static DateTime CompilerDateTimeToDateTime(string compilerDateTime)
        {
            string text = Regex.Replace(compilerDateTime.Trim(), @"\s+", " ");
            return DateTime.ParseExact(text, new[] { "MMM d yyyy HH:mm:ss", "HH:mm:ss MMM d yyyy" },
                CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        /// <summary>
        /// True when a and b differ by at most maximumRelativeError times the larger of the two
        /// magnitudes, e.g. 100 and 100.5 with 0.01.
        /// </summary>
        public static bool AlmostEqualsRelative(this double a, double b, double maximumRelativeError)
        {
            return Math.Abs(a - b) <= maximumRelativeError * Math.Max(Math.Abs(a), Math.Abs(b));
        }

        /// <summary>
        /// Shows the end of the content, e.g. the last line of a growing log.
        /// </summary>
        public static void ScrollDown(ScrollViewer scrollViewer)
        {
            scrollViewer.ScrollToBottom();
        }
    }
}
