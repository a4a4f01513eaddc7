using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// A date and time that can stand in a file name (no ':' or '/'), sorting in time order,
        /// e.g. "20240131_142501".
        /// </summary>
        public static string FormatDateTimeForFileName(DateTime dateTime)
        {
            return dateTime.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        }
    }
}
