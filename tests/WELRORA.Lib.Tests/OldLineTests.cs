/*
 * Tests the record that is written to a sensor EEPROM and read back from it, the comparison that
 * checks a read-back against the bytes that were written, the default result code groups of a
 * machine and the statistics over samples. Most tests build their own objects and share no state.
 * The exception is the result code group test, which writes into a temporary directory. Each test
 * gets its own directory path, and Dispose removes the directory afterwards.
 */
using System;
using System.IO;
using System.Linq;
using WELRORA.Lib;
using Xunit;

namespace WELRORA.Lib.Tests
{
    // The older Condor line's model: the sensor EEPROM record with its V3x checksum and its
    // read-back check, the result code groups of a machine, and the statistics of V3x samples.
    // (Methods, measurements and samples declare WPF types in virtual members, so Mono cannot
    // load them.)
    public class OldLineTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own GUID
        /// directory and no test can see files left by another.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "WELRORA.Lib.Tests." + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit calls Dispose after each test. The check is needed because only the
        /// MachineParameters test creates the directory.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SensorEepromRecordRoundTripsWithItsChecksumAndClarionDates()
        {
            var sensor = new SensorInfo { SerialNumber = "S1234" };
            sensor.calibrationInfo.CalibrationDate = new DateTime(2019, 7, 21, 13, 45, 12, 340);
            sensor.calibrationInfo.CalibrationExpiredDate = new DateTime(2020, 7, 21);
            sensor.calibrationInfo.PolynomeFactor1 = 0.5;
            // GetBytes serialises the record in the layout of the given head version. Reading
            // starts at offset 0, and BytesToSensorInfo returns the offset just past the record,
            // so a full read must end exactly at GetSize(127). The calibration date carries
            // milliseconds, and the assertion compares it exactly.
            byte[] blob = sensor.GetBytes(127);

            var read = new SensorInfo();
            int end = read.BytesToSensorInfo(blob, 0, 127);

            Assert.Equal(SensorInfo.GetSize(127), end);
            Assert.Equal("S1234", read.SerialNumber);
            Assert.Equal(sensor.calibrationInfo.CalibrationDate, read.calibrationInfo.CalibrationDate);
            Assert.Equal(sensor.calibrationInfo.CalibrationExpiredDate, read.calibrationInfo.CalibrationExpiredDate);
            Assert.Equal(0.5, read.calibrationInfo.PolynomeFactor1, 9);
        }

        // A head of an older layout version (1.20) gets a record of that version's size whose
        // checksum holds, so the record reads back.
        [Fact]
        public void SensorRecordOfAnOlderHeadVersionReadsBack()
        {
            var sensor = new SensorInfo { SerialNumber = "S1234" };
            sensor.calibrationInfo.CalibrationDate = new DateTime(2019, 7, 21);
            sensor.calibrationInfo.CalibrationExpiredDate = new DateTime(2020, 7, 21);
            sensor.calibrationInfo.Dddf = 1.25;
            // For version 120 the blob length and the end offset of the read must both equal
            // GetSize(120). This shows that the writer and the reader use the same smaller layout.
            byte[] blob = sensor.GetBytes(120);

            Assert.Equal(SensorInfo.GetSize(120), blob.Length);
            Assert.Equal(SensorInfo.GetSize(120), new SensorInfo().BytesToSensorInfo(blob, 0, 120));
        }

        [Fact]
        public void DamagedOrUnprogrammedSensorRecordIsRejected()
        {
            byte[] damaged = new SensorInfo { SerialNumber = "S1234" }.GetBytes(127);
            // Flipping a single bit in byte 3 must make the reader throw a checksum error. A blob
            // of GetSize(127) bytes that are all 0xFF must throw a different exception, so the
            // reader tells an erased part apart from a corrupted one.
            damaged[3] ^= 0x10;
            byte[] erased = Enumerable.Repeat((byte)0xFF, SensorInfo.GetSize(127)).ToArray();

            Assert.Throws<CheckSumException>(() => new SensorInfo().BytesToSensorInfo(damaged, 0, 127));
            Assert.Throws<EpromNotProgrammedException>(() => new SensorInfo().BytesToSensorInfo(erased, 0, 127));
        }

        [Fact]
        public void EepromReadBackMustMatchWhatWasWritten()
        {
            byte[] written = { 1, 2, 3 };

            // Equal arrays return without throwing. A shorter read-back or a differing byte throws
            // FlashEepromException. A read-back of all 0xFF throws the separate write-protected
            // variant.
            ErrorHandlingUtils.ArraysEqualWithExceptions(written, new byte[] { 1, 2, 3 });
            Assert.Throws<FlashEepromException>(() => ErrorHandlingUtils.ArraysEqualWithExceptions(written, new byte[] { 1, 2 }));
            Assert.Throws<FlashEepromException>(() => ErrorHandlingUtils.ArraysEqualWithExceptions(written, new byte[] { 1, 2, 4 }));
            Assert.Throws<FlashEepromMaybeWriteProtectedException>(() => ErrorHandlingUtils.ArraysEqualWithExceptions(written, new byte[] { 0xFF, 0xFF, 0xFF }));
        }

        [Fact]
        public void MachineGetsTheDefaultResultCodeGroupsOnceAndKeepsItsOwn()
        {
            // The directories are created before ResultCodeGroups is read. With no file present,
            // the defaults come back numbered 1 to Count with no gaps, and every code in the
            // second group carries group index 2.
            var machine = new MachineParameters(dir);
            machine.CreateDirectories();

            var groups = machine.ResultCodeGroups;

            Assert.Equal(Enumerable.Range(1, groups.Count), groups.Select(g => g.IndexResultCodeGroup));
            Assert.All(groups[1].ResultCodes, c => Assert.Equal(2, c.IndexResultCodeGroup));

            // A second MachineParameters on the same directory finds this file and reads it
            // instead of the defaults, so it sees exactly one group, described as Own.
            File.WriteAllText(Path.Combine(machine.configDirResultCodeGroups, "ResultCodeGroups.xml"),
                "<ArrayOfResultCodeGroup><ResultCodeGroup><IndexResultCodeGroup>7</IndexResultCodeGroup><Description>Own</Description></ResultCodeGroup></ArrayOfResultCodeGroup>");
            var own = new MachineParameters(dir).ResultCodeGroups;

            Assert.Equal("Own", Assert.Single(own).Description);
        }

        [Fact]
        public void SampleStatisticsGiveCpkAndSummaryOverSamples()
        {
            // The expected values trace as follows. CpkLSL = (10 - 7) / (3 * 1) = 1 and CpkUSL =
            // (16 - 10) / (3 * 1) = 2, and Cpk takes the smaller, 1. For the summary, the totals
            // add up to 4 + 2 = 6. XavgAvg is the plain mean of the averages, (10 + 12) / 2 = 11,
            // not the count-weighted 64 / 6. Ravg is the mean of the ranges, (4 + 2) / 2 = 3. Savg
            // is the mean of the standard deviations, (1 + 3) / 2 = 2. Min and max are taken over
            // all samples.
            var a = new SampleWithStatistics(new V3xSample { Tot = 4, Min = 8, Max = 12, Avg = 10, StdDev = 1, LowerSpecLimit = 7, UpperSpecLimit = 16 });
            var b = new SampleWithStatistics(new V3xSample { Tot = 2, Min = 11, Max = 13, Avg = 12, StdDev = 3, LowerSpecLimit = 7, UpperSpecLimit = 16 });

            Assert.Equal(1.0, a.CpkLSL, 9);
            Assert.Equal(2.0, a.CpkUSL, 9);
            Assert.Equal(1.0, a.Cpk, 9);

            StatisticsSummary summary = StatisticsSummary.CalculateStatistics(new[] { a, b });
            Assert.Equal(6, summary.totalMeasurements);
            Assert.Equal(11.0, summary.XavgAvg, 9);
            Assert.Equal(3.0, summary.Ravg, 9);
            Assert.Equal(2.0, summary.Savg, 9);
            Assert.Equal(8.0, summary.min);
            Assert.Equal(13.0, summary.max);
        }
    }
}
