using System;
using System.IO;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// All extensions of the file name, e.g. "data.xml.gz" gives ".xml.gz" ("" without any);
        /// the counterpart of GetFileNameWithoutMultipleExtensions.
        /// </summary>
        public static string GetMultipleExtensions(string fileName)
        {
            string name = Path.GetFileName(fileName);
            int firstDot = name.IndexOf('.');
            return firstDot < 0 ? string.Empty : name.Substring(firstDot);
        }

        /// <summary>
        /// The local time of the moment, formatted like FormatDateTime(DateTime).
        /// </summary>
        public static string FormatDateTime(DateTimeOffset dateTime)
        {
            return FormatDateTime(dateTime.LocalDateTime);
        }
    }
}
