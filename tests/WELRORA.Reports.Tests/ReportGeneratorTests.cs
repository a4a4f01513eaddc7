using System.IO;
using System.Text;
using WELRORA.ReportGeneratorUsingStimulsoft;
using WELRORA.UtilsManaged;
using WELRORA.Tests;
using Xunit;

namespace WELRORA.Reports.Tests
{
    public class ReportGeneratorTests
    {
        [WindowsOnlyFact]
        public void ExportImageAsPdf_WritesTheGraphReportWithItsTitleAndPicture()
        {
            string reports = Path.Combine(Utils.BaseDir, "Reports");
            Directory.CreateDirectory(reports);
            File.WriteAllText(Path.Combine(reports, "ReportGraph.mrt"), "graph template");
            string pdf = Path.Combine(Path.GetTempPath(), "graph-" + Path.GetRandomFileName() + ".pdf");

            new ReportGenerator().ExportImageAsPdf("Shear trend", "/data/graph.png", pdf);

            string text = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(pdf));
            Assert.StartsWith("%PDF-1.4", text);
            Assert.Contains("(GraphTitle: Shear trend)", text);
            Assert.Contains("(GraphPictureName: /data/graph.png)", text);
            File.Delete(pdf);
        }
    }
}
