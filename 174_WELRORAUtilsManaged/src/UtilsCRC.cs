/*
 * Computes a 16-bit CRC over a byte range using a 16-entry table, processing each byte in two
 * 4-bit steps, low nibble first, and continuing from a caller-supplied start value.
 */
namespace WELRORA.UtilsManaged
{
    // Source: https://www.mouser.com/datasheet/2/268/Microchip_PIC18FXX8_Section_27_05079B-1003742.pdf
    public static class UtilsCRC
    {
        private static uint [] lookupTable = { 0x0000, 0xCC01, 0xD801, 0x1400, 0xF001, 0x3C00, 0x2800, 0xE401, 0xA001, 0x6C00, 0x7800, 0xB401, 0x5000, 0x9C01, 0x8801, 0x4400 };

        public static ushort GetCRC_16 ( ushort startValue, byte [] bytes, int indexStart, int n )
        {
            ushort crc = startValue;

            // n is an end index, not a count: bytes indexStart to n - 1 are processed, so
            // indexStart 2 with n 5 covers three bytes. Passing a previous result as startValue
            // continues a CRC across calls.
            for (var i = indexStart; i < n; i++)
            {
                var rem = lookupTable [crc & 0xF];
                crc = ( ushort ) ( ( crc >> 4 ) & 0x0FFF );
                var dataByte = bytes [i];
                crc = ( ushort ) ( crc ^ rem ^ lookupTable [dataByte & 0xF] );

                rem = lookupTable [crc & 0xF];
                crc = ( ushort ) ( ( crc >> 4 ) & 0x0FFF );
                crc = ( ushort ) ( crc ^ rem ^ lookupTable [ ( dataByte >> 4 ) & 0xF] );
            }
            return crc;
        }
    }
}
