/*
 * Switches the thread culture to de-DE, which formats decimals with commas. It then checks that a
 * ForceGraphDataExtended CSV line still splits into six comma-separated fields whose first five
 * use decimal points. The finally block restores the culture for later code on the thread.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using WELRORA.CondorSigma;
using Xunit;

public class ForceGraphDataExtendedTests
{
    [Fact]
    public void CsvLineKeepsItsColumnsWhereTheCultureWritesDecimalCommas()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var p0 = new ForceGraphData { Index = 1, yPos = 0.010 };
            var p = new ForceGraphData { Index = 2, xPos = 0.5, yPos = 0.012, zPos = 1.25, Force = 100.5 };
            var writer = new StringWriter();

            new WELRORA.DynamicCalibrationEvaluator.ForceGraphDataExtended(p, p0, 1e-5).SaveAsCSV(writer);

            // Had the culture been used, 0.5 would be written as 0,5 and add an extra field, so
            // the count of six catches it.
            string[] fields = writer.ToString().TrimEnd().Split(',');
            Assert.Equal(6, fields.Length);
            Assert.Equal(new[] { "2", "0.5", "0.012", "1.25", "100.5" }, fields.Take(5));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}
