/*
 * Declares the ItemFormat codes for item data types, each shown beside it as a 6-bit binary
 * pattern, plus a contract for attribute types that hand out a value.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Alraro.Talranix.SecsLib.Items
{
    #region CharacterCodeItem

    public interface ICustomAttributeType
    {
        object GetValue();
    }

    /// <summary>
    /// Each member's value is the 6-bit pattern in its comment read as a number, for example 28 is
    /// 011100.
    /// </summary>
    public enum ItemFormat : byte
    {
        List = 0, // "000000"
        Binary = 8, // "001000"
        Boolean = 9, // "001001"
        Ascii = 16, // "010000" 
        Jis8 = 17, // "010001"
        Char2Byte = 18, // "010010"
        Int8Byte = 24, // "011000"
        Int1Byte = 25, // "011001"
        Int2Byte = 26, // "011010"
        Int4Byte = 28, // "011100"
        Float8Byte = 32, // "100000"
        Float4Byte = 36, // "100100"
        UInt8Byte = 40, // "101000"
        UInt1Byte = 41, // "101001"
        UInt2Byte = 42, // "101010"
        UInt4Byte = 44  // "101100"
    }
    #endregion CharacterCodeItem
}
