using System;
using System.Globalization;
using System.IO;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Date and time in the file name form of Condor V3, e.g. "2024-01-31_17-45-01".
        /// </summary>
        public static string FormatDateTimeForFileNameCompatibleWithCondorV3(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Moves the earlier copies of a file out of the way: each file named "path.&lt;suffix&gt;"
        /// (not yet numbered) is renamed to "path.&lt;suffix&gt;.N" with the lowest free N up to
        /// maxNumber, so that the name "path.&lt;suffix&gt;" is free again. The file path itself is left.
        /// </summary>
        public static void MoveFiles(string path, int maxNumber)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(path));
            foreach (string file in Directory.GetFiles(directory, Path.GetFileName(path) + ".*"))
            {
                if (int.TryParse(Path.GetExtension(file).TrimStart('.'), out _))
                {
                    continue;
                }
                for (int number = 1; number <= maxNumber; number++)
                {
                    string target = file + "." + number.ToString(CultureInfo.InvariantCulture);
                    if (!File.Exists(target))
                    {
                        File.Move(file, target);
                        break;
                    }
                }
            }
        }
    }
}
