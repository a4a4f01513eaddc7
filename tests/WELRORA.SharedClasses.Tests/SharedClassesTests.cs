/*
 * Exercises shared model classes on their own. BarcodeStringParser cuts a field out of text held
 * by a ScannedText container. Parsers, slope settings, force samples and sensor positions make XML
 * round trips. UnitSettings are synchronised, calibration polynomials convert counts and force in
 * both directions, and the peak finder prunes result definitions. The XML tests write through an
 * XmlWriter into a StringBuilder, wrapping WriteXml output in an element they open themselves,
 * then read it back and compare with Assert.Equal. The force samples also go through CSV: metadata
 * lines, a header, then one line per sample.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using WELRORA.CondorSigma;
using Xunit;

namespace WELRORA.SharedClasses.Tests
{
    /// <summary>
    /// Jobs of the shared model layer that run without WPF. BaseMethod, the calibration data
    /// classes and the SPC warning editors do not load under Mono (virtual members with WPF types
    /// in their signatures), so their rules are tested through the classes they use.
    /// </summary>
    public class SharedClassesTests
    {
        /// <summary>
        /// The scanned text as forms and automation hold it.
        /// </summary>
        private sealed class ScannedText : IContainsParseString
        {
            /// <summary>
            /// Backing field; stays null until a scan is set.
            /// </summary>
            private string _parseString;
            public event PropertyChangedEventHandler PropertyChanged;

            public string ParseString
            {
                get { return _parseString; }
                // Each set raises PropertyChanged with the property's name, even for an unchanged
                // value. The test relies on each set refreshing the bound field's ParsedString.
                set { _parseString = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ParseString))); }
            }
        }

        [Fact]
        public void BarcodeFieldIsCutOutOfTheScannedBarcode()
        {
            var scanned = new ScannedText();
            OCRStringParser field = new BarcodeStringParser { FromCharPosition = 3, UntilCharPosition = 7 };
            // The parser, typed as the OCRStringParser base, is bound to the container, so it
            // reads the scan from there instead of being passed a string.
            field.SetParseStringContainer(scanned);

            // Positions 3 to 7 are zero-based and inclusive. In LOT12345-W07 they cover characters
            // 3 through 7, which gives 12345.
            scanned.ParseString = "LOT12345-W07";
            Assert.Equal("12345", field.ParsedString);

            // A barcode too short for the range gives no field value.
            scanned.ParseString = "LOT12";
            // LOT12 has indices 0 to 4 only, so the end position 7 is out of range. The result is
            // null rather than a partial cut.
            Assert.Null(field.ParsedString);
        }

        [Fact]
        public void ReversedRangeGivesNoField()
        {
            // From after Until makes Parse return null, not an empty string or an exception.
            Assert.Null(new BarcodeStringParser { FromCharPosition = 5, UntilCharPosition = 2 }.Parse("ABCDEFGH"));
        }

        [Fact]
        public void StoredBarcodeParserReadsBackTheSameRange()
        {
            // Sets the three properties the comparison below must see restored.
            var parser = new BarcodeStringParser { FromCharPosition = 2, UntilCharPosition = 9, UseBarcodeAutomationHasBeenStartedWith = true };
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
            {
                // WriteXml writes only the inner content, so the test opens the enclosing element
                // itself.
                writer.WriteStartElement("BarcodeStringParser");
                parser.WriteXml(writer);
                writer.WriteEndElement();
            }
            var read = new BarcodeStringParser();
            using (var reader = XmlReader.Create(new StringReader(sb.ToString())))
                read.ReadXml(reader);

            Assert.Equal(parser, read);
        }

        [Fact]
        public void SyncedUnitSettingsKeepTheSourceForceQuantity()
        {
            // The source carries gf as force quantity; the target starts from defaults.
            var source = new UnitSettings { PreferredForceUnit = UtilsManaged.EnForceUnit.GramForce, ForceQuantity = UtilsManaged.EnUnitQuantity.gf };
            var target = new UnitSettings();
            target.SyncUnitSettings(source);
            Assert.Equal(UtilsManaged.EnUnitQuantity.gf, target.ForceQuantity);
        }

        [Fact]
        public void CalibrationPolynomialConvertsCountsToForceAndBack()
        {
            // Linear: 0.001 N per count with 0.05 N offset.
            double force = CalibrationCalculations.PolynomalFromADCountsToForceInNewton(2000, 0.05, 0.001, 0, 0);
            // Trace: 0.05 + 0.001 × 2000 = 2.05 N, checked to 10 decimal places.
            Assert.Equal(2.05, force, 10);
            // The inverse solves the polynomial for counts. It is checked to 6 decimals to allow
            // for numerical error.
            Assert.Equal(2000, CalibrationCalculations.PolynomalFromForceInNewtonToADCounts(force, 0.05, 0.001, 0, 0), 6);

            // Third order: the inverse finds the positive count again.
            force = CalibrationCalculations.PolynomalFromADCountsToForceInNewton(1500, 0.01, 0.002, 1e-7, 1e-11);
            // Forward: 0.01 + 0.002×1500 + 1e-7×1500² + 1e-11×1500³ = 0.01 + 3 + 0.225 + 0.03375 =
            // 3.26875 N. The inverse must land on 1500 again.
            Assert.Equal(1500, CalibrationCalculations.PolynomalFromForceInNewtonToADCounts(force, 0.01, 0.002, 1e-7, 1e-11), 6);
        }

        [Fact]
        public void QuadraticInversePrefersThePositiveRootAndUnreachableForceIsNaN()
        {
            // force = counts² : 9 N is reached at +3 and -3 counts.
            Assert.Equal(3, CalibrationCalculations.PolynomalFromForceInNewtonToADCounts(9, 0, 0, 1, 0), 10);
            // −1 N would need counts² = −1, which has no real root, so the inverse gives NaN
            // instead of throwing.
            Assert.True(double.IsNaN(CalibrationCalculations.PolynomalFromForceInNewtonToADCounts(-1, 0, 0, 1, 0)));
        }

        [Fact]
        public void PeakFinderKeepsOnlyTheConfiguredPeakResults()
        {
            // Peak finder on, allowing up to two maximum peaks and zero minimum peaks.
            var finder = new GraphPeakFinder { EnablePeakFinder = true, MaxNrPeaks = 2, MinNrPeaks = 0 };
            var results = new List<TestResultDefinition>
            {
                new TestResultDefinition { TestResultType = TestResultType.ForcePeakValue },
                new TestResultDefinition { TestResultType = TestResultType.MaxPeak05 },
                new TestResultDefinition { TestResultType = TestResultType.MinPeak01 },
            };

            // The list is edited in place. MaxPeak05 lies beyond MaxNrPeaks 2 and MinPeak01 beyond
            // MinNrPeaks 0, so both go. MaxPeak01 and MaxPeak02 appear, and ForcePeakValue is
            // kept.
            finder.VerifyTestResultsforPeakFinder(results);

            // Sorted by enum value, so the comparison does not depend on where the finder places
            // entries.
            Assert.Equal(new[] { TestResultType.ForcePeakValue, TestResultType.MaxPeak01, TestResultType.MaxPeak02 },
                results.Select(r => r.TestResultType).OrderBy(t => t).ToArray());
        }

        [Fact]
        public void SlopeStartForceIsStoredAndReadBack()
        {
            // 0.125 is exact in binary, so rounding in the text round trip cannot upset the
            // equality check.
            var slope = new CondorSigma.DetermineSlope { StartForce = 0.125 };
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
            {
                writer.WriteStartElement("DetermineSlope");
                slope.WriteXml(writer);
                writer.WriteEndElement();
            }
            var read = new CondorSigma.DetermineSlope();
            using (var reader = XmlReader.Create(new StringReader(sb.ToString())))
            {
                // MoveToContent puts the reader on the DetermineSlope element before ReadXml runs.
                reader.MoveToContent();
                read.ReadXml(reader);
            }
            Assert.Equal(slope, read);
        }

        [Fact]
        public void ForceSamplesAreSavedAndLoadedAsXmlAndCsv()
        {
            // The second sample also sets dFdt and the temperature counts, while the first leaves
            // them at their defaults, so the XML round trip covers both.
            var samples = new List<ForceGraphData>
            {
                new ForceGraphData { Index = 10, Time = 0.0, xPos = 0.001, yPos = 0.002, zPos = -0.0005, Force = 0.0, ForceWithoutCorrelationFactor = 0.0, RawForceCounts = 12 },
                new ForceGraphData { Index = 11, Time = 0.0005, xPos = 0.001, yPos = 0.00201, zPos = -0.0005, Force = 0.4905, ForceWithoutCorrelationFactor = 0.4905, dFdt = 981, RawForceCounts = 5012, TemperatureOfForceSensorInAdCounts = 31000 },
            };

            // XML: each sample in an element named after its type, as the measurement writes it.
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
            {
                writer.WriteStartElement("MeasurementSamples");
                foreach (var sample in samples)
                {
                    // The element is named after the runtime type, ForceGraphData, which the
                    // reading loop below looks for.
                    writer.WriteStartElement(sample.GetType().Name);
                    sample.WriteXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            var fromXml = new List<ForceGraphData>();
            using (var reader = XmlReader.Create(new StringReader(sb.ToString())))
            {
                // Walks every node and reads each ForceGraphData element as one sample. Other
                // nodes, including the MeasurementSamples wrapper, are passed over.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == nameof(ForceGraphData))
                    {
                        var sample = new ForceGraphData();
                        sample.ReadXml(reader);
                        fromXml.Add(sample);
                    }
                }
            }
            Assert.Equal(samples, fromXml);

            // CSV: metadata, the column header, then one line per sample.
            var csv = new StringWriter();
            // The metadata lines are written first, each line exactly as given.
            ForceGraphData.SaveAsCSV(csv, samples, new[] { "Correlation factor,1" });
            using (var reader = new StringReader(csv.ToString()))
            {
                Assert.Equal("Correlation factor,1", reader.ReadLine());
                // Compared in lower case, so header capitalisation does not matter. The empty
                // column between z and time is part of the expected header.
                Assert.Equal("index,x,y,z,,time,force", reader.ReadLine().ToLower());
                var fromCsv = ForceGraphData.ReadSamples(reader, true);
                // With both header lines already consumed, only index, time, z and force are
                // compared after the CSV round trip.
                Assert.Equal(samples.Select(s => (s.Index, s.Time, s.zPos, s.Force)), fromCsv.Select(s => (s.Index, s.Time, s.zPos, s.Force)));
            }
        }

        [Fact]
        public void SensorSpecificPositionStopsAtItsOwnEndTag()
        {
            // Two Position elements in a row, so ReadXml must stop after the first and leave the
            // second in place.
            const string xml = "<Positions><Position><Name>Clean</Name><Enabled>True</Enabled></Position><Position><Name>Unload</Name><Enabled>False</Enabled></Position></Positions>";
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                // MoveToContent lands on Positions, and Read steps to the first Position, the
                // element ReadXml starts on.
                reader.Read();
                var position = new SensorSpecificPosition(null);
                position.ReadXml(reader);

                Assert.Equal("Clean", position.Name);
                Assert.True(position.Enabled);
                // After ReadXml the reader sits on the start of the second Position element, not
                // past it.
                Assert.Equal("Position", reader.Name);
                Assert.Equal(XmlNodeType.Element, reader.NodeType);
            }
        }
    }
}
