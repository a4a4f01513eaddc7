/*
 * Sets out a contract for turning Int16, UInt16 and float values into byte arrays and reading them
 * back at an index.
 */
using System;

namespace WELRORA.NuGet.BinaryUtilities
{
    public interface IBitConverter
    {
        byte[] GetBytes(Int16 value);
        Int16 ToInt16(byte[] data, int i);
        byte[] GetBytes(UInt16 value);
        UInt16 ToUInt16(byte[] data, int i);
        byte[] GetBytes(float value);
        float ToFloat(byte[] data, int i);
    }
}
