/*
 * Exercises the Stimulsoft report utilities without a screen. One test registers a one-row
 * anonymous data source on an empty StiReport and exports it directly. It then checks that exactly
 * one PDF with a timestamped AutoPrint name appears in a fresh temp folder. The other test writes
 * a template under Resources/Reports below Utils.BaseDir, then calls the private
 * FillUserDirectoryWithReports through reflection and expects the template in an empty user
 * folder. Each test removes its folders and template after its assertions pass.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Stimulsoft.Report;
using WELRORA.ReportGeneratorUtilsStimulsoft;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using Xunit;

namespace WELRORA.Reports.Tests
{
    public class MeasurementReportExportTests
    {
        [Fact]
        public void DirectExport_WritesTheReportAsAStampedPdfIntoTheAutoPrintFolder()
        {
            // Only AutoPrintDir is filled in. A random name under the temp path gives each run an
            // empty folder, which the Single() check below relies on.
            var directories = new Directories { AutoPrintDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName };
            using (var report = new StiReport())
            {
                // Registers one row under the data source name CompleteMeasData.
                report.RegData("CompleteMeasData", new[] { new { SAMP_SampNr = 7, MEAS_MeasurementNr = 1, form_MRES_Result = "12.50 cN" } });

                // With true the call writes the file itself, so the test inspects the folder
                // afterwards instead of a return value.
                UtilsStimulsoftReports.ExportReport(report, directories, true);
            }

            // Single throws if the export wrote no file or more than one.
            string pdf = Directory.GetFiles(directories.AutoPrintDir).Single();
            // The name must end in AutoPrint_ followed by year, month, day, hour, minute and
            // second, each joined by underscores.
            Assert.Matches(@"AutoPrint_\d{4}_\d{2}_\d{2}_\d{2}_\d{2}_\d{2}\.pdf$", pdf);
            // Every PDF begins with %PDF. The raw bytes are turned into text only so those first
            // characters can be compared.
            Assert.StartsWith("%PDF", Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(pdf)));
            Directory.Delete(directories.AutoPrintDir, true);
        }

        [Fact]
        public void AMissingDefaultReportIsRestoredFromTheResourcesReportDirectory()
        {
            string resource = Path.Combine(Utils.BaseDir, "Resources", "Reports", "ReportRestored.mrt");
            Directory.CreateDirectory(Path.GetDirectoryName(resource));
            File.WriteAllText(resource, "default template");
            string user = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            // The method is private and static, so reflection fetches it by name. The user folder
            // does not exist yet, so the call has to create it as well as fill it.
            typeof(UtilsStimulsoftReports).GetMethod("FillUserDirectoryWithReports", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { user });

            Assert.Equal("default template", File.ReadAllText(Path.Combine(user, "ReportRestored.mrt")));
            Directory.Delete(user, true);
            File.Delete(resource);
        }

        /// <summary>
        /// Settable implementation of the directories interface, so the export can be pointed at a
        /// temp folder.
        /// </summary>
        private class Directories : IApplicationDirectories
        {
            public string FiducialDir { get; set; }
            public string BaseDir { get; set; }
            public string ResultsDir { get; set; }
            public string CalResultsDir { get; set; }
            public string ResourceDir { get; set; }
            public string FiltersDir { get; set; }
            public string ResultcodeImagesDir { get; set; }
            public string FieldItemImagesDir { get; set; }
            public string PictureDir { get; set; }
            public string SensorDir { get; set; }
            public string ReportDir { get; set; }
            public string AutomationDir { get; set; }
            public string AutoPrintDir { get; set; }
            public string HalconDir { get; set; }
            public string XYTableMapDataDir { get; set; }
            public string QueryDir { get; set; }
        }
    }
}
