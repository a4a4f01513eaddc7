using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Packs a major.minor version into one number, major in the upper 16 bits and minor in the
        /// lower 16: 0.3 gives 3, 5.1 gives 0x00050001. (version >> 16, (ushort)version) unpacks it.
        /// </summary>
        public static int MajorMinorToVersion(ushort major, ushort minor)
        {
            return (major << 16) | minor;
        }

        /// <summary>
        /// When the assembly was built, as the compiler's __DATE__ ("MMM dd yyyy", the day padded
        /// with a space: "Mar  7 2019") and __TIME__ ("HH:mm:ss") texts. The build time is the last write time of the assembly file; without
        /// an assembly (no entry assembly) the calling assembly is taken.
        /// </summary>
        public static void GetCompilerDateTime(Assembly assembly, out string date, out string time)
        {
            DateTime buildTime = new FileInfo((assembly ?? Assembly.GetCallingAssembly()).Location).LastWriteTime;
            date = string.Format(CultureInfo.InvariantCulture, "{0} {1,2} {2}", buildTime.ToString("MMM", CultureInfo.InvariantCulture), buildTime.Day, buildTime.Year);
            time = buildTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The polynome as "y = ..." of x, highest power first; see
        /// <see cref="PolynomeToString(double[], string, string)"/>.
        /// </summary>
        public static string PolynomeToString(double[] factors)
        {
            return PolynomeToString(factors, "y", "x");
        }

        /// <summary>
        /// Disposes each one that is not null, as <see cref="SafeDispose(IEnumerable{IDisposable})"/>.
        /// </summary>
        public static void SafeDispose(params IDisposable[] disposables)
        {
            SafeDispose((IEnumerable<IDisposable>)disposables);
        }
    }
}
