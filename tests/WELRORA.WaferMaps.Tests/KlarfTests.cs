/*
 * Checks the KLARF wafer map reader and writer end to end, working through temporary files. Sample
 * text is read into a KlarfWaferMap and its scaled geometry, die grid and defect positions are
 * checked. A map built in code is written, read back, marked as tested and written again. Defect
 * equality is checked against hashing, bad input against exceptions or reported errors, and bin
 * code settings against an XML round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WELRORA.UtilsManaged;
using WELRORA.WaferMapImportKlarf;
using Xunit;

/// <summary>
/// The KLARF wafer map beneath the WaferMapFormatKlarf plug-in (which, like every IWaferMapFormat,
/// names WPF types and so does not load under Mono).
/// </summary>
public class KlarfTests
{
    /// <summary>
    /// Defect 1 lies on die (1, 0) with class 1 ("Scratch"), and defect 2 lies on die (0, 1) with
    /// class 2, following the column order that DefectRecordSpec gives.
    /// </summary>
    const string Klarf = @"FileVersion 1 2;
FileTimestamp 06-23-21 14:05:00;
InspectionStationID ""KLA"" ""2367"" ""TOOL 1"";
LotID ""LOT7"";
SampleSize 1 200;
DiePitch 5000.0 4000.0;
DieOrigin 100.0 0.0;
WaferID ""W01"";
ClassLookup 2
1 ""Scratch""
2 ""Particle"";
SampleTestPlan 3
0 0
1 0
0 1;
DefectRecordSpec 6 DEFECTID XREL YREL XINDEX YINDEX CLASSNUMBER;
DefectList
1 100.0 200.0 1 0 1
2 50.0 25.0 0 1 2;
SummarySpec 5 TESTNO NDEFECT DEFDENSITY NDIE NDEFDIE;
SummaryList
1 2 0.5 3 2;
EndOfFile;
";

    private static string WriteTemp(string text)
    {
        // GetTempFileName creates a new empty file for each call, so tests never share a path; the
        // files are not deleted afterwards.
        string path = Path.GetTempFileName();
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void KlarfFileIsReadIntoTheWaferMap()
    {
        var map = new KlarfWaferMap();
        map.ReadFromFile(WriteTemp(Klarf));

        Assert.Equal("W01", map.WaferID);
        // File lengths are scaled by 1e-6 on reading: a pitch of 5000.0 by 4000.0 becomes 5e-3 by
        // 4e-3.
        Assert.Equal(new System.Windows.Point(5e-3, 4e-3), map.DiePitch);
        Assert.Equal("Particle", map.ClassLookup[2]);
        Assert.Equal(3, map.SummaryList.Single().NumberOfDiesInspected);
        // Dies of the test plan span a 2 x 2 grid; die (1, 0) carries the scratch.
        Assert.Equal(2, map.NCols);
        // The test plan indices reach 1 in both x and y, so the grid has two columns and two rows.
        Assert.Equal(2, map.NRows);
        // Single throws unless exactly one die sits at index (1, 0).
        var die = map.WaferDies.OfType<Die>().Single(d => d.Index == new System.Drawing.Point(1, 0));
        Defect scratch = die.Defects.Single();
        // Absolute position = die origin + index * pitch + relative position.
        Assert.Equal(100e-6 + 5e-3 + 100e-6, scratch.X, 12);
        Assert.Equal(200e-6, scratch.Y, 12);
    }

    [Fact]
    public void WrittenMapIsReadBackWithItsTestedDefects()
    {
        // Built the way the KLARF export builds its file.
        var defect = new Defect { DefectId = 4, XIndex = 2, YIndex = 3, ClassNumber = 7, ImageCount = 1, ImageList = new List<ImageSpec> { new ImageSpec { IndexInTiffFile = 1, ImageType = 0 } } };
        // ToString must yield KLARF text that ReadFromFile accepts again.
        var exported = new KlarfWaferMap
        {
            FileTimestamp = new DateTime(2024, 5, 6, 7, 8, 9),
            ResultTimestamp = new DateTime(2024, 5, 6, 7, 8, 9),
            InspectionStationID = new InspectionStationID { EquipmentManufacturer = "WELRORA", Model = "Condor Sigma", UniqueEquipmentId = "S 1" },
            LotID = "L1",
            DeviceID = "S 1",
            WaferID = "W2",
            SampleType = "<SampleType>",
            ClassLookup = new Dictionary<int, string> { { 7, "Bond__Fail_" } },
            DefectRecordSpecFlags = new List<DefectRecordSpec> { DefectRecordSpec.XINDEX, DefectRecordSpec.YINDEX, DefectRecordSpec.CLASSNUMBER, DefectRecordSpec.IMAGECOUNT, DefectRecordSpec.IMAGELIST },
            DefectLists = new List<List<Defect>> { new List<Defect> { defect } },
            SummarySpecFlags = new List<SummarySpec> { SummarySpec.TESTNO, SummarySpec.NDEFECT, SummarySpec.DEFDENSITY, SummarySpec.NDIE, SummarySpec.NDEFDIE },
            SummaryList = new List<SummaryEntry> { new SummaryEntry { TestNo = 1, NumberOfDefects = 1, DefectDensity = 0.25, NumberOfDiesInspected = 4, NumberOfDefectiveDies = 1 } },
        };
        string path = WriteTemp(exported.ToString());

        var imported = new KlarfWaferMap();
        imported.ReadFromFile(path);
        Assert.Equal(exported.FileTimestamp, imported.FileTimestamp);
        // The values match only if InspectionStationID compares by content, because the two
        // objects are separate instances.
        Assert.Equal(exported.InspectionStationID, imported.InspectionStationID);
        Assert.Equal("Bond__Fail_", imported.ClassLookup[7]);
        Defect read = imported.DefectLists.Single().Single();
        Assert.Equal(new System.Drawing.Point(2, 3), read.Index);
        Assert.Equal(7, read.ClassNumber);
        // Lists are compared element by element, so ImageSpec equality decides this check.
        Assert.Equal(defect.ImageList, read.ImageList);
        Assert.Equal(exported.SummaryList, imported.SummaryList);

        // A defect marked tested here stays marked in the file the map writes.
        imported.MarkAsTested(read);
        // The die holds only this one defect, so marking it tested marks the whole die.
        Assert.True(imported.WaferDies.OfType<Die>().Single().AllDefectsTested);
        // This overwrites the same file, so the reread below sees only what WriteToFile produced.
        imported.WriteToFile(path);
        var reread = new KlarfWaferMap();
        reread.ReadFromFile(path);
        Assert.True(reread.DefectLists.Single().Single().TestedWithSigma);
        Assert.True(reread.WaferDies.OfType<Die>().Single().AllDefectsTested);
    }

    [Fact]
    public void DefectsThatDifferOnlyInDescriptionAgreeInEqualsAndHashSet()
    {
        var scratch = new Defect { DefectId = 1, ClassNumber = 2, DefectDescription = "Scratch" };
        var plain = new Defect { DefectId = 1, ClassNumber = 2 };
        // Either result passes, as long as Equals and the hash code agree; HashSet finds an equal
        // item only when its hash code also matches.
        Assert.Equal(scratch.Equals(plain), new HashSet<Defect> { scratch }.Contains(plain));
    }

    [Fact]
    public void DefectsWhoseSizesDifferWithinTheToleranceShareAHashSetEntry()
    {
        var first = new Defect { DefectId = 1, XSize = 0.1, YSize = 0.2 };
        // A 1e-12 change in XSize must change neither equality nor the hash bucket.
        var second = new Defect { DefectId = 1, XSize = 0.1 + 1e-12, YSize = 0.2 };
        Assert.True(first.Equals(second));
        Assert.Contains(second, new HashSet<Defect> { first });
    }

    [Fact]
    public void OtherFilesAreRefusedAndBrokenRecordsReported()
    {
        var map = new KlarfWaferMap();
        // Colon-keyed text of another map format is rejected outright.
        Assert.Throws<FileFormatException>(() => map.ReadFromFile(WriteTemp("DEVICE:D1\nROWCT:1\nCOLCT:1\nRowData:01")));

        var reported = new List<Exception>();
        EventHandler<ApplicationExceptionEventArgs> handler = (s, e) => reported.Add(e.ex);
        Utils.ApplicationExceptionOccurred += handler;
        try
        {
            // This creates two faults: WIDTH is an unknown column name, and "big" is not a number.
            map.ReadFromFile(WriteTemp(Klarf.Replace("XREL YREL", "XREL WIDTH").Replace("SampleSize 1 200", "SampleSize 1 big")));
        }
        finally
        {
            // The event is static, so the handler is removed even when reading throws.
            Utils.ApplicationExceptionOccurred -= handler;
        }
        // Each broken record is reported once and reading goes on: SampleSize stays null while
        // LotID is still read.
        Assert.Equal(2, reported.OfType<WaferMapKlarfException>().Count());
        Assert.Null(map.SampleSize);
        Assert.Equal("LOT7", map.LotID);
    }

    [Fact]
    public void BinCodeListWrittenWithoutIndentationIsReadWhole()
    {
        var written = new List<KlarfBinCodeProperties>
        {
            new KlarfBinCodeProperties { BinCode = 114, AutoSelect = true },
            new KlarfBinCodeProperties { BinCode = 7, AutoSelect = false },
            new KlarfBinCodeProperties { BinCode = 9, AutoSelect = true },
        };
        var text = new StringWriter();
        // XmlWriter.Create indents nothing by default, which is the case under test.
        using (var writer = System.Xml.XmlWriter.Create(text))
        {
            KlarfBinCodeProperties.WriteXml(written, writer);
        }

        var read = new List<KlarfBinCodeProperties>();
        using (var reader = System.Xml.XmlReader.Create(new StringReader(text.ToString())))
        {
            KlarfBinCodeProperties.ReadXml(read, reader);
        }
        // This requires all three entries to come back in the same order with the same values.
        Assert.Equal(written, read);
    }
}
