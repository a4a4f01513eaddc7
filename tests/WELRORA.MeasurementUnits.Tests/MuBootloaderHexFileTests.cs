/*
 * Writes small Intel-HEX files into a temporary directory for each test and reads them with
 * IntelHexFormatReader, both as raw records and as a rebuilt program image with its start address.
 * A bad file is expected to raise HexFormatException, whose ErrorNumber equals the matching
 * MuBootloaderErrors value.
 */
using System;
using System.IO;
using WELRORA.CondorSigmaMeasurementUnits;
using Xunit;

namespace WELRORA.MeasurementUnits.Tests
{
    /// <summary>
    /// The measurement unit's boot loader (035) programs the unit from an Intel-HEX file: each
    /// record is sent as it is, and the program image is rebuilt to compare CRCs.
    /// </summary>
    public class MuBootloaderHexFileTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "MuHex" + Guid.NewGuid().ToString("N"));

        public MuBootloaderHexFileTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The recursive delete removes the directory together with the files the tests wrote
            // into it.
            Directory.Delete(dir, true);
        }

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void ReadsTheRecordsAndBuildsTheProgramImage()
        {
            string file = Write("mu.hex", ":020000041D00DD", ":044000001122334412", ":0440040055667788FE", ":00000001FF");

            byte[][] records = IntelHexFormatReader.Read(file);
            byte[] image = IntelHexFormatReader.GetProgramMemory(file, out uint startAddress);

            // All four records come back, the end-of-file record included. Each one is the
            // record's bytes without the colon, so records[1] holds the length, address, type,
            // data and checksum.
            Assert.Equal(4, records.Length);
            Assert.Equal(new byte[] { 0x04, 0x40, 0x00, 0x00, 0x11, 0x22, 0x33, 0x44, 0x12 }, records[1]);
            Assert.Equal(0x9D004000u, startAddress);
            // The data records at offsets 0x4000 and 0x4004 are contiguous, so the image is their
            // eight bytes in order.
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 }, image);
        }

        [Theory]
        [InlineData("mu.hex", "020000041D00DD", MuBootloaderErrors.InvalidHexRecord)]
        [InlineData("mu.hex", ":00000006FA", MuBootloaderErrors.UndefinedRecordType)]
        [InlineData("mu.hex", ":020000041FC01B|:0400000001020304F2", MuBootloaderErrors.AddressError)]
        [InlineData("mu.txt", ":00000001FF", MuBootloaderErrors.ExtensionError)]
        public void RefusesABadFileOrRecord(string name, string lines, MuBootloaderErrors expected)
        {
            string file = Write(name, lines.Split('|'));

            // Both steps run in one lambda because a case may be refused by Read or only later by
            // GetProgramMemory.
            var ex = Assert.Throws<HexFormatException>(() =>
            {
                IntelHexFormatReader.Read(file);
                IntelHexFormatReader.GetProgramMemory(file, out _);
            });

            Assert.Equal((int)expected, ex.ErrorNumber);
        }
    }
}
