/*
 * Collects per-run touchdown test results and writes a list of them to a timestamped CSV file,
 * then hands the file path to Utils.LaunchUrl. Each row turns the run's sensitivity into AD counts
 * through TouchdownSensitivityToADCountHelperClass and scales length and velocity values into
 * micrometres.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    public class TouchdowntestHelperClass
    {
        public double sensitivity;
        public double velocityMovingToSurface;
        public double velocityMovingFromSurfaceAfterTouchdown;
        public double pendlePositionAngular;
        public double pendlePositionLinear;
        public double heightVariation;
        public double touchdownPosition;
        public double surfacePosition;
        public int peakForceRaw;
        public int endForceRaw;
        public double peakForce;
        public double endForce;

        public static void SaveAsCsv(string dir, List<TouchdowntestHelperClass> stats)
        {
            // Results go into a TouchdownDetection subfolder; CreateDirectory does nothing if it
            // already exists.
            dir = Path.Combine(dir, "TouchdownDetection");
            Directory.CreateDirectory(dir);

            // The name has one-second resolution, so two saves in the same second target the same
            // file, and append=false below overwrites it.
            string filename = "TouchdownDetection_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture) + ".csv";
            string path = Path.Combine(dir, filename);

            // UTF-8 is needed to write the µ in the unit lines.
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8))
            {
                sw.WriteLine(path);
                sw.WriteLine("");
                sw.WriteLine("All positions in [µm]");
                sw.WriteLine("All velocities in [µm/s]");

                // This grouping row spans the column headers below it; both rows start with an
                // empty cell above the row number.
                sw.WriteLine(",,,,,velocities,,positions,,,,,forces [raw],,forces [N]");
                sw.WriteLine(",Sensitivity,index,hit,release,to surface,from surface,Ang,Lin,Pendulum Pos Var,Z-Pos Touchdown,Z-Pos Surface,peakForce,endForce,peakForce,endForce,peakForce Chatillion");

                for (int i = 0; i < stats.Count; i++)
                {
                    TouchdowntestHelperClass item = stats[i];

                    int index, hit, release;
                    // Sensitivity is mapped to an index and hit/release counts, written right
                    // after it.
                    TouchdownSensitivityToADCountHelperClass.GetCorrespondingADCounts(item.sensitivity, out index, out hit, out release);

                    StringBuilder sb = new StringBuilder();
                    // Row number padded to two digits, e.g. 3 gives 03; every field ends with a
                    // comma, so each row does too.
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:D2},", i);

                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F3},", item.sensitivity);
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:D3},", index);
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:D3},", hit);
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:D3},", release);

                    // Stored values are multiplied by 1,000,000 to match the µm and µm/s units in
                    // the header, e.g. 0.0000125 prints as 12.5; the angular position is not
                    // scaled.
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F1},", (1000000 * item.velocityMovingToSurface));
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F1},", (1000000 * item.velocityMovingFromSurfaceAfterTouchdown));
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F3},", item.pendlePositionAngular);
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F1},", (1000000 * item.pendlePositionLinear));
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F1},", (1000000 * item.heightVariation));
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F1},", (1000000 * item.touchdownPosition));
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F1},", (1000000 * item.surfacePosition));
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0},", item.peakForceRaw);
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0},", item.endForceRaw);
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F1},", item.peakForce);
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F1},", item.endForce);
                    sw.WriteLine(sb.ToString());
                }
            }
            // Runs after the using block, so the writer is disposed and the file complete, and
            // does not wait for the launched process; an empty list still yields a header-only
            // file.
            Utils.LaunchUrl(path, waitForExit: false);
        }
    }
}
