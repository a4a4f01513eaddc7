using System;

namespace WELRORA.UtilsManaged
{
    // Source: https://www.microchip.com/forums/m280684.aspx
    // Source: atxmega_boot_loader_none_reset_vect_crc__c_0/src/crc_calc.c
    public static class UtilsCRCMicrochipBootloader
    {
        /// <summary>
        /// CRC operates on n bytes from data buffer
        /// 
        /// Start CRC at 0
        /// Center is \x1021
        /// Stop at 0
        /// View each bit, center is ^
        /// Pad with zero to equal width of crc
        /// If input bit and high bit of crc are 1 xor center bit with 1
        /// 
        /// For each byte - we process each nibble then drop high 4 bits so 2 interations
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ushort CalculateCrc ( Byte [] data )
        {
            return CalculateCrc ( data, data.Length );
        }

        /// <summary>
        /// CRC starting at 0, table-driven one nibble at a time, high nibble first, with table
        /// entries i*0x1021. length must not exceed data.Length.
        /// </summary>
        public static ushort CalculateCrc ( Byte [] data, int length )
        {
            ushort crc = 0;
            int tableIndex, highBits;

            // start looking at first byte
            for (var i = 0; i < length; i++)
            {
                var b = data [i];

                // high byte of crc xor b gives address in table
                // pull bottom 4 bits of that lookup and xor with high nibble of b
                // xor with lower 12 bits of crc
                // move high 4 bits of b to bottom so we only look at 4 bits

                tableIndex = crc >> 12 ^ b >> 4;
                // Only the low 4 bits of tableIndex are used, so the higher bits of b do not
                // matter. The ushort cast drops the bits shifted out.
                crc = ( ushort ) ( crc_table [tableIndex & 0x0f] ^ ( crc << 4 ) );

                tableIndex = crc >> 12 ^ b;
                crc = ( ushort ) ( crc_table [tableIndex & 0x0f] ^ ( crc << 4 ) );
            }

            return crc;
        }

        private static ushort [] crc_table = {
            0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50A5, 0x60C6, 0x70E7,
            0x8108, 0x9129, 0xA14A, 0xB16B, 0xC18C, 0xD1AD, 0xE1CE, 0xF1EF
        };
    }
}
