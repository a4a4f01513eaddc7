/*
 * Checks that automations and fiducials come back unchanged after being stored. The first test
 * writes an automation with four kinds of entry to a byte array, reads it back and checks the
 * name, the entry types in order and selected fields of each entry. It then saves the loaded copy
 * again and compares the text. The second test exports a fiducial with a four-part offset to a
 * temporary file and imports it into a fresh instance.
 */
using System.IO;
using System.Linq;
using AutomationModel.Entries;
using AutomationModel.Matrices;
using WELRORA.Tests;
using Xunit;

namespace AutomationModel.Tests
{
    // Every automation entry has a virtual System.Windows.Media.Brush member (PresentationCore),
    // which Mono cannot load: these tests run on Windows only.
    public class AutomationStorageTests
    {
        [WindowsOnlyFact]
        public void AnAutomationSavedAndLoadedBackIsUnchanged()
        {
            // One entry of each kind, so the assertions on entry types check both that each type
            // is kept and that the order is kept.
            var automation = new Automation { AutomationName = "Line1" };
            automation.AutomationEntries.Add(new CommentEntry { Comment = "first strip" });
            automation.AutomationEntries.Add(new WaitEntry { Wait = 2.5, WaitMessage = "settle" });
            automation.AutomationEntries.Add(new MatrixEntry { Rows = 2, Columns = 3, MatrixDirection = TypePathSorter.TopLeftDown });
            automation.AutomationEntries.Add(new MatrixElementEntry { Row = 1, Column = 0 });

            var saved = automation.GetByteArray();
            var loaded = Automation.GetAutomationFromByteArray(saved, null);

            Assert.Equal("Line1", loaded.AutomationName);
            Assert.Equal(new[] { typeof(CommentEntry), typeof(WaitEntry), typeof(MatrixEntry), typeof(MatrixElementEntry) },
                loaded.AutomationEntries.Select(e => e.GetType()));
            Assert.Equal("first strip", ((CommentEntry)loaded.AutomationEntries[0]).Comment);
            Assert.Equal(2.5, ((WaitEntry)loaded.AutomationEntries[1]).Wait);
            var matrix = (MatrixEntry)loaded.AutomationEntries[2];
            // The matrix is built with Rows and Columns but read back through NrRows and
            // NrColumns; comparing as arrays reports both values in one failure.
            Assert.Equal(new[] { 2, 3 }, new[] { matrix.NrRows, matrix.NrColumns });
            Assert.Equal(TypePathSorter.TopLeftDown, matrix.MatrixDirection);
            Assert.Equal(1, ((MatrixElementEntry)loaded.AutomationEntries[3]).Row);
            // Saved again, the loaded automation gives the same document.
            Assert.Equal(System.Text.Encoding.UTF8.GetString(saved), System.Text.Encoding.UTF8.GetString(loaded.GetByteArray()));
        }
    }

    public class FiducialStorageTests
    {
        [Fact]
        public void AnExportedFiducialImportsWithItsOffset()
        {
            // A random name in the temp folder, so runs of the test do not share a file.
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                var fiducial = new BaseFiducial("Operator", 1) { RelativePositionOffset = new WELRORA.MoveApi.Position(0.001, -0.002, 0.0005, 90) };
                fiducial.ExportFiducial(file);

                var imported = new BaseFiducial();
                imported.ImportFiducial(file);

                // The test expects the name to be built from the constructor's two arguments
                // joined by a space, here "Operator" and 1.
                Assert.Equal("Operator 1", imported.FiducialName);
                // All four offset components (x, y, z, p) are compared in one array, so a single
                // failure shows every value.
                Assert.Equal(new[] { 0.001, -0.002, 0.0005, 90 },
                    new[] { imported.RelativePositionOffset.x, imported.RelativePositionOffset.y, imported.RelativePositionOffset.z, imported.RelativePositionOffset.p });
                Assert.Equal(1, imported.Order);
            }
            finally
            {
                // This sits in finally, so the temporary file is removed even when an assertion
                // above fails.
                File.Delete(file);
            }
        }
    }
}
