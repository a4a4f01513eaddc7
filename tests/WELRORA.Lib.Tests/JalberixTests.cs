using System;
using System.Drawing;
using System.IO;
using WELRORA.jalberix;
using WELRORA.UtilsManaged;
using Xunit;

namespace WELRORA.Lib.Tests
{
    public class JalberixTests
    {
        // Job: "jalberix -in=MGXP_00000000000004_*.xml -out=graph.png" draws the force graphs of every
        // file of sample 4 (forces scaled by the setting cnvGrForceToNewton) into a bitmap file, each
        // curve starting where its force first reaches the threshold.
        [Fact]
        public void ForceGraphsOfASampleAreSavedAsABitmap()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                foreach (string file in new[] { "MGXP_00000000000004_1.xml", "MGXP_00000000000004_2.xml", "MGXP_00000000000005_1.xml" })
                {
                    File.WriteAllText(Path.Combine(dir, file), "<mgr><p><mgr.lse>1</mgr.lse><mgr.tim>0</mgr.tim><mgr.dat>0</mgr.dat><mgr.dis>0</mgr.dis></p>"
                        + "<p><mgr.lse>2</mgr.lse><mgr.tim>1</mgr.tim><mgr.dat>500</mgr.dat><mgr.dis>10</mgr.dis></p>"
                        + "<p><mgr.lse>3</mgr.lse><mgr.tim>2</mgr.tim><mgr.dat>300</mgr.dat><mgr.dis>20</mgr.dis></p></mgr>");
                }
                var sample = ForceGraphWorkerCode.UpdateSample(Path.Combine(dir, "MGXP_00000000000004*.xml"), true, 0.01);
                Assert.Equal(2, sample.Count);
                Assert.Equal(5.0, sample[0].Measurements[1].Force, 9);

                string png = Path.Combine(dir, "out", "graph.png");
                Utils.SaveToBitmap(png, ForceGraphWorkerCode.GraphToBitmap(320, 200, sample, 2.0, "sample 4"));
                using (var saved = new Bitmap(png))
                {
                    Assert.Equal(new Size(320, 200), saved.Size);
                    // The curves now start at 5 N, distance 0: the top left corner of the plot (60, 30).
                    Color start = saved.GetPixel(61, 31);
                    Assert.True(Math.Max(start.R, Math.Max(start.G, start.B)) - Math.Min(start.R, Math.Min(start.G, start.B)) > 100, start.ToString());
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // A file with the newer 'fgr' names loaded before one with the older 'mgr' names: both
        // files load all their readings.
        [Fact]
        public void OlderMgrFileLoadsAfterANewerFgrFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                string fgr = Path.Combine(dir, "MGXP_00000000000001_1.xml");
                string mgr = Path.Combine(dir, "MGXP_00000000000001_2.xml");
                File.WriteAllText(fgr, "<fgr><p><fgr.lse>1</fgr.lse><fgr.tim>0</fgr.tim><fgr.dat>10</fgr.dat><fgr.dis>0</fgr.dis></p>"
                    + "<p><fgr.lse>2</fgr.lse><fgr.tim>1</fgr.tim><fgr.dat>20</fgr.dat><fgr.dis>1</fgr.dis></p></fgr>");
                File.WriteAllText(mgr, "<mgr><p><mgr.lse>1</mgr.lse><mgr.tim>0</mgr.tim><mgr.dat>30</mgr.dat><mgr.dis>0</mgr.dis></p>"
                    + "<p><mgr.lse>2</mgr.lse><mgr.tim>1</mgr.tim><mgr.dat>40</mgr.dat><mgr.dis>1</mgr.dis></p></mgr>");

                Assert.Equal(2, ForceGraphMeasurement.LoadDataFromXmlFile(fgr, 1.0).Count);
                var older = ForceGraphMeasurement.LoadDataFromXmlFile(mgr, 1.0);
                Assert.Equal(2, older.Count);
                Assert.Equal(40.0, older[1].Force, 9);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
