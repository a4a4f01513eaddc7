/*
 * Writes a small SAMPLE export to a temporary file, reads it into samples with V3xSample.FromXML,
 * then pools their statistics through ConvertToGeneralStatistics and StatisticsOverStatistics. It
 * also checks how the first enabled sample is chosen.
 */
using System.IO;
using System.Linq;
using WELRORA.Lib;
using WELRORA.Statistics;
using Xunit;

namespace WELRORA.Tools.Tests
{
    // jalberix's X-avg / X-avg-4s analysis: a SAMPLE export read and summed up over its samples.
    public class V3xSampleAnalysisTests
    {
        [Fact]
        public void SampleFileGivesStatisticsOverItsSamples()
        {
            // The file is deleted right after reading, so the assertions work only on the parsed
            // samples.
            string path = Path.GetTempFileName();
            File.WriteAllText(path,
                "<samp><rec><smp.num>1</smp.num><smp.unt> um </smp.unt><smp.tot>4</smp.tot><smp.fai>1</smp.fai><smp.dis>1</smp.dis>" +
                "<smp.min>10</smp.min><smp.max>14</smp.max><smp.avg>12</smp.avg><smp.sdv>1.5</smp.sdv><smp.lsl>5</smp.lsl><smp.ut1>A</smp.ut1><smp.ut2>X</smp.ut2></rec>" +
                "<rec><smp.num>2</smp.num><smp.unt>um</smp.unt><smp.tot>2</smp.tot><smp.min>8</smp.min><smp.max>16</smp.max><smp.avg>14</smp.avg><smp.sdv>0.5</smp.sdv></rec></samp>");
            var samples = V3xSample.FromXML(path);
            File.Delete(path);

            // The smp.ut1 and smp.ut2 values become the sample's user table.
            Assert.Equal(new[] { "A", "X" }, samples[0].UserTable);
            // The unit " um " is read with its spaces and is shown as µm.
            Assert.Equal("µm", V3xSample.BeautifyUnit(samples[0].Unit));
            var stats = StatisticsOverStatistics.FromStatistics(V3xSample.ConvertToGeneralStatistics(samples));
            // 6 is 4 + 2. Avg 13 and deviation 1.0 equal the plain means of the sample values (12,
            // 14) and (1.5, 0.5); weighting the averages by the totals would give 76/6 ≈ 12.67.
            Assert.Equal(6, stats.nMeasurements);
            Assert.Equal(8, stats.Min);
            Assert.Equal(16, stats.Max);
            Assert.Equal(13, stats.Avg, 6);
            Assert.Equal(1.0, stats.StandardDev.Value, 6);
        }

        [Fact]
        public void FirstEnabledSampleSkipsSamplesWithoutCountedMeasurements()
        {
            // Sample 1 has no measurements (Tot 0), so sample 2 is the first enabled one. When
            // sample 1 is the only one given, it is still returned.
            var samples = new[] { new V3xSample { Number = 1, Tot = 0 }, new V3xSample { Number = 2, Tot = 3 } };
            Assert.Equal(2, V3xSample.GetFirstEnabledSample(samples).Number);
            Assert.Equal(1, V3xSample.GetFirstEnabledSample(samples.Take(1)).Number);
        }
    }
}
