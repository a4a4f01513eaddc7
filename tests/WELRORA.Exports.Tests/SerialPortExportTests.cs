using System.IO;
using WELRORA.SPCExport;
using Xunit;

namespace WELRORA.Exports.Tests
{
    /// <summary>
    /// There is no serial peer here (socat is not on the machine), so the serial exporter is tested
    /// up to opening its port; the file exporter writes the same lines.
    /// </summary>
    public class SerialPortExportTests
    {
        [Fact]
        public void A_port_that_cannot_be_opened_reaches_the_caller()
        {
            var exporter = new SimpleSerialPortSPCExporter { Comport = "/dev/welrora-no-such-port" };

            Assert.Throws<IOException>(() => exporter.Export("1;0;10.250;51.3;N"));
        }

        [Fact]
        public void The_file_exporter_appends_each_summary_as_a_line()
        {
            string path = Path.GetTempFileName();
            File.Delete(path);
            var exporter = new SimpleFileSPCExporter(path);

            exporter.Export("1;0;10.250;51.3;N");
            exporter.Export("2;3;11.000;55.0;C");

            Assert.Equal(new[] { "1;0;10.250;51.3;N", "2;3;11.000;55.0;C" }, File.ReadAllLines(path));
            File.Delete(path);
        }
    }
}
