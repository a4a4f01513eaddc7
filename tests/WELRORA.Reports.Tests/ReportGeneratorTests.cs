/*
 * Tests ReportGenerator.ExportImageAsPdf: a template file named ReportGraph.mrt is written under
 * Utils.BaseDir/Reports, and the test checks that a PDF appears at the requested path. Calling the
 * private GenerateReport directly then confirms that the title and picture path end up in the
 * report variables GraphTitle and GraphPictureName.
 */
using System.IO;
using System.Reflection;
using System.Text;
using Stimulsoft.Report;
using WELRORA.ReportGeneratorUsingStimulsoft;
using WELRORA.UtilsManaged;
using WELRORA.Tests;
using Xunit;

namespace WELRORA.Reports.Tests
{
    public class ReportGeneratorTests
    {
        [WindowsOnlyFact]
        public void ExportImageAsPdf_HandsTheTitleAndPictureToTheGraphTemplateAndWritesThePdfWhereAsked()
        {
            string reports = Path.Combine(Utils.BaseDir, "Reports");
            Directory.CreateDirectory(reports);
            File.WriteAllText(Path.Combine(reports, "ReportGraph.mrt"), "graph template");
            string pdf = Path.Combine(Path.GetTempPath(), "graph-" + Path.GetRandomFileName() + ".pdf");

            var generator = new ReportGenerator();
            generator.ExportImageAsPdf("Shear trend", "/data/graph.png", pdf);

            // Code page 28591 is ISO-8859-1, which maps each byte to one character, so the file's
            // first bytes can be compared with the PDF header "%PDF".
            Assert.StartsWith("%PDF", Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(pdf)));
            File.Delete(pdf);
            // The report the export renders: the graph template with the title and picture set.
            var report = (StiReport)typeof(ReportGenerator).GetMethod("GenerateReport", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(generator, new object[] { "Shear trend", "/data/graph.png" });
            // The same title and path passed to the export must appear as the variable values.
            Assert.Equal("Shear trend", report.Dictionary.Variables["GraphTitle"].Value);
            Assert.Equal("/data/graph.png", report.Dictionary.Variables["GraphPictureName"].Value);
        }
    }
}
