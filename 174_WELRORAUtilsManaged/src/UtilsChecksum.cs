/*
 * Builds one int checksum over strings[index..] by hashing each string to 64 bits and XORing the
 * results after truncating each to its low 32 bits. Because XOR is used, the result does not
 * depend on string order, any string appearing twice cancels out, and an empty range returns 0.
 */
namespace WELRORA.UtilsManaged
{
    public static class UtilsChecksum
    {
        /// <summary>
        /// Calculate Checksum on string array.
        /// 
        /// Using Fowler/Noll/Vo hash (FNV-1a) function:
        /// See this link: https://en.wikipedia.org/wiki/Fowler–Noll–Vo_hash_function
        /// And here: http://stackoverflow.com/questions/8296394/635114
        /// </summary>
        /// <param name="strings"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static int CalculateChecksumPlatformIndependent ( string [] strings, int index )
        {
            var checksum = 0;

            for (; index < strings.Length; ++index)
            {
                var url = strings[index];
                checksum ^= ( int ) ComputeHashCode ( url );
            }

            return checksum;
        }

        private static long ComputeHashCode ( string url )
        {
            const ulong fnv_prime = unchecked( ( 1ul << 40 ) + ( 1ul << 8 ) + 0xB3 );
            const ulong fnv_offset_basis = 14695981039346656037;

            unchecked
            {
                var hashCode = fnv_offset_basis;

                // Each UTF-16 char is mixed in whole, not byte by byte, so for non-ASCII text the
                // result differs from a byte-oriented FNV-1a over UTF-8.
                for (var i = 0; i < url.Length; i++)
                {
                    hashCode = ( hashCode ^ url[i] ) * fnv_prime;
                }

                // These shift, add and XOR steps spread the loop's bits further across the 64-bit
                // value before it is returned.
                hashCode = ~hashCode + ( hashCode << 21 );
                hashCode ^= hashCode >> 24;
                hashCode += ( hashCode << 3 ) + ( hashCode << 8 );
                hashCode ^= hashCode >> 14;
                hashCode += ( hashCode << 2 ) + ( hashCode << 4 );
                hashCode ^= hashCode >> 28;
                hashCode += hashCode << 31;

                // Zero is mapped to 1, so no single string hashes to zero.
                if (hashCode == 0)
                {
                    hashCode++;
                }

                return ( long ) hashCode;
            }
        }
    }
}
