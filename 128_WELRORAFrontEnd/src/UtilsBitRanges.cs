using BitRanges = WELRORA.NuGet.BinaryUtilities.UtilsBitRanges;

namespace WELRORA.FrontEnd
{
    /// <summary>
    /// The register code here calls the bit helpers of WELRORA.NuGet.BinaryUtilities by their
    /// older camel-case names, statically and as extensions on a register word.
    /// </summary>
    internal static class UtilsBitRanges
    {
        internal static bool extractBit(this ushort value, int offset) => BitRanges.ExtractBit(value, offset);

        internal static ushort extractBitRange(this ushort value, int startingPos, int n) => BitRanges.ExtractBitRange(value, startingPos, n);

        internal static void setBit(this ref ushort register, bool value, int offset) => BitRanges.SetBit(ref register, value, offset);
    }
}
