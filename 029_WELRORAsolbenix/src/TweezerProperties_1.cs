using System.Runtime.InteropServices;

namespace WELRORA.solbenix
{
    /// <summary>
    /// Version 2 image of <see cref="TweezerProperties"/> as stored in the tweezer's flash memory
    /// (raw serialized, CRC-16 over the first Size bytes with Checksum 0).
    /// Forces and light are in AD counts, PID gains in thousandths, dates in Clarion days.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct TweezerProperties_1
    {
        public ushort Size;
        public ushort Checksum;
        public ushort Version;
        public ushort Reserved;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
        public string SerialNr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Name;
        public ushort ToolType;
        public long ClarionProductionTime;
        public ushort GearboxReductionFactor;
        public ushort MaxForce;
        public ushort MaxLight;
        public ushort VelocityThresholdForRamping;
        public ushort ForceOffset;
        public uint MaxNutDisplacementInPulses;
        public short ForcePGain1000;
        public short ForceIGain1000;
        public short ForceDGain1000;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string OrderCodeCurrentTip;
        public float MaxOpenDistanceCurrentTip;
        public double NewtonPerAdCount;
        public long ClarionCalibrationTime;
        public ushort OpenCloseCounts;
        public ushort OpenCloseTimeoutCounts;
        public ushort OffsetErrorCounts;
    }
}
