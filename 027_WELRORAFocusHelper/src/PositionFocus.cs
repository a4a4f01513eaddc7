/*
 * Holds focus measurements taken around a position move and writes them out as a report. Each
 * entry's ToString gives one comma-separated row. GetDescription puts a timestamped heading, any
 * note lines, a blank line and a column header above those rows. Store traces that text, writes it
 * as UTF-8 to a timestamped CSV file in the temp directory, and then launches that file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using WELRORA.UtilsManaged;

namespace WELRORA.FocusHelper
{
    public struct PositionFocus
    {
        public double PositionBefore;
        public double PositionAfter;
        public double FocusValue;
        public double Slope;

        /// <summary>
        /// Positions are multiplied by 1e6 to match the micrometre header, so 0.0000125 prints as
        /// 12.5. The last column is the sign of after minus before (1, -1 or 0), and Slope is not
        /// written.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 "{0:F1}, {1:F1}, {2:F1}, {3}",
                                 1e6 * PositionBefore, 1e6 * PositionAfter, FocusValue,
                                 Math.Sign(PositionAfter - PositionBefore));
        }

        private static string GetDescription(IEnumerable<string> strings, IEnumerable<PositionFocus> list)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(
                string.Format(CultureInfo.InvariantCulture, "Result of attempt to focus,,, {0}",
                              Utils.FormatDateTime(DateTime.Now)));
            if (strings != null)
            {
                foreach (string text in strings)
                {
                    builder.AppendLine(text);
                }
            }

            builder.AppendLine();

            builder.AppendLine("pos bef [µm], pos after [µm], focus, direction");
            foreach (PositionFocus point in list)
            {
                builder.AppendLine(point.ToString());
            }

            return builder.ToString();
        }
        public static void Store(IEnumerable<string> strings, IEnumerable<PositionFocus> list)
        {
            string description = GetDescription(strings, list);

            Trace.WriteLine(description);

            string tempDirectory = Utils.GetTempDirectory();

            string fileName = string.Format("pelvilia_sigma_position_focus_{0}.csv", Utils.FormatDateTimeForFileName(DateTime.Now));

            string filePath = Path.Combine(tempDirectory, fileName);

            // Passing false overwrites any file of the same name instead of appending to it.
            using (TextWriter writer = new System.IO.StreamWriter(
                filePath,
                false,
                Encoding.UTF8))

            {
                writer.WriteLine(description);
            }

            Utils.LaunchByExtension(filePath, false);
        }

    }
}
