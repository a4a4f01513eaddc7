/*
 * Round-trips brightness and dimensional calibration runs through XML and JSON, and checks the
 * scaled report copy. A shared builder makes a brightness run with fixed metadata, one entry per
 * value and statistics over those values. The XML tests wrap the run's content in a root element
 * themselves, step past that root, and hand the reader to BackwardsCompatibleXmlReader. The JSON
 * test goes through SerializationServiceUi set to Json.
 */
using System;
using System.IO;
using System.Xml;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;
using Xunit;

namespace WELRORA.Calibration.Tests
{
    public class CalibrationTests
    {
        /// <summary>
        /// Entries are numbered from 1 in value order. With the values 0.8 and 0.9 the statistics
        /// average is 0.85, the same as the AvgBrightnessFactor set here.
        /// </summary>
        private static CalibrationDataBrightness Run(params double[] values)
        {
            var data = new CalibrationDataBrightness
            {
                Time = new DateTime(2024, 1, 5, 9, 30, 0), CameraSerialNumber = "CAM1", TargetLightIntensity = 500,
                TargetBiasPlus3SigmaFraction = 0.05, AvgBrightnessFactor = 0.85,
                LuxMeter = new CalibrationToolSet { SerialNumber = "LUX-7", DueTime = new DateTime(2025, 1, 1) },
            };
            for (int i = 0; i < values.Length; i++)
                data.CalibrationEntries.Add(new CalibrationEntryBrightness { Index = i + 1, Value = values[i], TargetLightIntensity = 500 });
            data.Statistics = new WELRORA.Statistics.GeneralStatistics(0, values);
            return data;
        }

        /// <summary>
        /// A run written as XML (inside the file's root element) opens as the screens open it.
        /// </summary>
        [Fact]
        public void XmlFileOpensWithTheSavedRun()
        {
            var stream = new MemoryStream();
            // WriteXml writes only the run's content, so the test opens and closes the root
            // element around it. The writer must be disposed before reading so that its output is
            // flushed into the stream.
            using (var writer = XmlWriter.Create(stream))
            {
                writer.WriteStartElement("BrightnessCalibrationData");
                Run(0.8, 0.9).WriteXml(writer);
                writer.WriteEndElement();
            }

            // Rewinds the written stream so the reader starts at the root element.
            stream.Position = 0;
            CalibrationDataBrightness read;
            using (var reader = XmlReader.Create(stream))
            {
                // Steps past the root element so the reader method starts on the run's first
                // child.
                reader.ReadStartElement();
                read = new BackwardsCompatibleXmlReader().ReadCalibrationDataBrightnessXml(reader);
            }

            Assert.Equal(new DateTime(2024, 1, 5, 9, 30, 0), read.Time);
            Assert.Equal("CAM1", read.CameraSerialNumber);
            Assert.Equal(0.85, read.AvgBrightnessFactor);
            Assert.Equal("LUX-7", read.LuxMeter.SerialNumber);
            Assert.Equal(new[] { 0.8, 0.9 }, read.CalibrationEntries.ConvertAll(e => e.Value));
            Assert.Equal(500, read.CalibrationEntries[1].TargetLightIntensity);
            // Avg is compared to 9 decimal places because it is computed as (0.8 + 0.9) / 2 in
            // floating point.
            Assert.Equal(0.85, read.Statistics.Avg, 9);
        }

        /// <summary>
        /// An older file: elements this version does not know are skipped, missing ones keep their
        /// defaults, and a run without statistics has none.
        /// </summary>
        [Fact]
        public void OlderXmlFileReadsWhatItHas()
        {
            // Operator and Remark are elements the reader has to skip. CameraSerialNumber and
            // Statistics are absent.
            const string xml = "<DimensionalCalibrationData><Time>2019-03-01T08:00:00</Time><Operator><Name>x</Name></Operator>"
                + "<CalibrationSheet><TargetValue>0.001</TargetValue></CalibrationSheet>"
                + "<CalibrationEntries><Entry><Value>0.0011</Value><Remark/></Entry></CalibrationEntries></DimensionalCalibrationData>";
            CalibrationDataDimensional read;
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.ReadStartElement();
                read = new BackwardsCompatibleXmlReader().ReadCalibrationDataDimensionalXml(reader);
            }

            Assert.Equal(new DateTime(2019, 3, 1, 8, 0, 0), read.Time);
            Assert.Equal(0.001, read.CalibrationSheet.TargetValue);
            Assert.Equal(0.0011, Assert.Single(read.CalibrationEntries).Value);
            // Absent elements keep their defaults: no serial number and no statistics object.
            Assert.Null(read.CameraSerialNumber);
            Assert.Null(read.Statistics);
        }

        /// <summary>
        /// The screens save JSON through the serialization service and open it again, with the
        /// factor and target intensity they hand to the light's dimmer.
        /// </summary>
        [Fact]
        public void JsonFileOpensWithTheSavedRun()
        {
            var json = new SerializationServiceUi();
            json.Initialize(SerializationType.Json);

            // Serializes the built run to JSON and deserializes it straight back.
            var read = json.Deserialize<CalibrationDataBrightness>(json.Serialize(Run(0.8, 0.9)));

            Assert.Equal(0.85, read.AvgBrightnessFactor);
            Assert.Equal(500, read.TargetLightIntensity);
            Assert.Equal("LUX-7", read.LuxMeter.SerialNumber);
            Assert.Equal(0.9, read.CalibrationEntries[1].Value);
            // Statistics is read through ICalibrationDataForReportsBase.
            Assert.Equal(0.85, ((ICalibrationDataForReportsBase)read).Statistics.Avg, 9);
        }

        /// <summary>
        /// The report copy of a dimensional run is in µm: values, targets and the sheet scaled,
        /// statistics worked out on the scaled values.
        /// </summary>
        [Fact]
        public void ReportCopyScalesLengths()
        {
            var run = new CalibrationDataDimensional { CalibrationSheet = new CalibrationToolSetWithTargetValue { TargetValue = 0.001 } };
            run.CalibrationEntries.Add(new CalibrationEntryWithTargetValue { Value = 0.0012, TargetValue = 0.001 });
            run.CalibrationEntries.Add(new CalibrationEntryWithTargetValue { Value = 0.0010, TargetValue = 0.001 });
            run.Statistics = new WELRORA.Statistics.GeneralStatistics(0.001, new[] { 0.0012, 0.0010 });

            // The copy constructor scales by 1e6. The sheet target 0.001 becomes 1000, the values
            // 0.0012 and 0.0010 become 1200 and 1000, and their average becomes 1100.
            ICalibrationDataForDimensionalReports copy = new CalibrationDataDimensional(run, 1e6);

            Assert.Equal(1000, copy.CalibrationSheet.TargetValue, 6);
            Assert.Equal(1200, copy.CalibrationEntries[0].Value, 6);
            Assert.Equal(1000, copy.CalibrationEntries[1].TargetValue, 6);
            Assert.Equal(1100, copy.Statistics.Avg, 6);
            // The source run keeps its unscaled value, so making the copy leaves it unchanged.
            Assert.Equal(0.0012, run.CalibrationEntries[0].Value);
        }
    }
}
