using System;
using System.IO;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Reads what editbin /LARGEADDRESSAWARE sets in an executable: the IMAGE_FILE_LARGE_ADDRESS_AWARE
    /// flag of the COFF header.
    /// </summary>
    public static class EditBinUtils
    {
        private const ushort ImageFileLargeAddressAware = 0x0020;

        public static bool IsLargeAddressAware(string fileName)
        {
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
            {
                // "MZ" header; e_lfanew at 0x3C points to the "PE\0\0" signature.
                if (reader.ReadUInt16() != 0x5A4D)
                {
                    return false;
                }
                reader.BaseStream.Seek(0x3C, SeekOrigin.Begin);
                int peOffset = reader.ReadInt32();
                reader.BaseStream.Seek(peOffset, SeekOrigin.Begin);
                if (reader.ReadUInt32() != 0x00004550)
                {
                    return false;
                }
                // The COFF header: Machine, NumberOfSections, TimeDateStamp, PointerToSymbolTable,
                // NumberOfSymbols, SizeOfOptionalHeader (18 bytes), then Characteristics.
                reader.BaseStream.Seek(peOffset + 4 + 18, SeekOrigin.Begin);
                return (reader.ReadUInt16() & ImageFileLargeAddressAware) != 0;
            }
        }
    }
}
