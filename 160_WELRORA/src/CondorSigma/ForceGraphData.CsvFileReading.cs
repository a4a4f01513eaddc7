using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace WELRORA.CondorSigma
{
    public partial class ForceGraphData
    {
        /// <summary>
        /// Reads the samples of a measurement CSV file (as SaveAsCSV writes it): the metadata
        /// lines are skipped up to the column header line ("Index,..."), which must come within
        /// the first maxHeaderLines lines; a header with a Time column means the samples carry
        /// their time.
        /// </summary>
        public static List<ForceGraphData> ReadSamplesFromCSV(string path, int maxHeaderLines)
        {
            using (var reader = new StreamReader(path))
            {
                for (int i = 0; i < maxHeaderLines; ++i)
                {
                    var line = reader.ReadLine();
                    if (line == null)
                        break;
                    if (line.TrimStart().StartsWith("Index", true, CultureInfo.InvariantCulture))
                        return ReadSamples(reader, line.Contains("Time"));
                }
            }
            throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
                "No column header line (Index,...) in the first {0} lines of '{1}'", maxHeaderLines, path));
        }
    }
}
