/*
 * Converts a parsed SECS item tree into plain .NET values. ConvertToSytemType switches on the
 * item's format, recurses into list items, and copies each numeric item's elements through its
 * indexer into a typed list. A result with exactly one element is unwrapped to that element, while
 * zero or several elements come back as an array, so callers must handle both a scalar and an
 * array for the same format. The converter keeps no state, and the item passed in must not be null
 * because its Format is read first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Common;

namespace Alraro.Talranix.SecsLib.Items
{
    /// <summary>
    /// Provides converter to convert between SECS type and general type.
    /// </summary>
    public static class ItemConverter
    {
        /// <summary>
        /// Conver SECS Item into general type.
        /// </summary>
        /// <param name="item">The source SECS Item object</param>
        /// <returns>The target general object</returns>
        public static object ConvertToSytemType(Item item)
        {
            object ret = null;

            ItemFormat tp = item.Format;

            // Each case casts the item to the concrete class matching its format, so the format
            // and the runtime type are expected to agree.
            switch (tp)
            {
                case ItemFormat.List:
                    {
                        List<object> itemsList = new List<object>();
                        // A ListItem's Length is its count of sub items, so each child is
                        // converted recursively and the results can be scalars, arrays or further
                        // object arrays.
                        for (int i = 0; i < (item as ListItem).Length; i++)
                        {
                            itemsList.Add(ConvertToSytemType((item as ListItem)[i]));
                        }
                        // Count 1 returns the lone value itself, and count 0 falls to the else
                        // branch and returns an empty object[]. For example, L[ U1 5 ] becomes the
                        // byte 5 rather than an array, because the child collapses to a byte and
                        // the one-element list collapses again.
                        if (itemsList.Count <= 1 && itemsList.Count != 0)
                            return itemsList[0];
                        else
                            return itemsList.ToArray();
                    }
                case ItemFormat.Binary:
                    // Binary data is returned as the item's Data value without the single-element
                    // unwrapping the other formats get.
                    return (item as BinaryItem).Data;
                case ItemFormat.Boolean:
                    {
                        List<bool> itemsList = new List<bool>();
                        for (int i = 0; i < (item as BooleanItem).Length; i++)
                        {
                            itemsList.Add((item as BooleanItem).Value);
                        }
                        // The Boolean result follows the same rule: one element gives a bool, and
                        // none or several give a bool[].
                        if (itemsList.Count <= 1 && itemsList.Count != 0)
                            return itemsList[0];
                        else
                            return itemsList.ToArray();
                    }
                case ItemFormat.Ascii:
                    // ASCII text is returned as the item's string form.
                    return item.ToString();
                case ItemFormat.Jis8:
                    // JIS-8 is rejected with the same exception type that Item.Parse uses for this
                    // format.
                    throw new ItemParsingException("JIS-8 format not supported.");
                case ItemFormat.Char2Byte:
                    // Two-byte character text comes back as a char[] built from its string form,
                    // even when it holds a single character.
                    return (item as Char2Item).ToString().ToCharArray();
                case ItemFormat.Int8Byte:
                    {
                        List<long> itemsList = new List<long>();
                        // Length is treated as a byte count and divided by the 8-byte element
                        // width. For example, a Length of 16 gives two longs, read through the
                        // indexer at 0 and 1.
                        for (int i = 0; i < (item as Int8Item).Length / 8; i++)
                        {
                            itemsList.Add((item as Int8Item)[i]);
                        }
                        // A Length of zero skips the loop and returns an empty long[] rather than
                        // null.
                        if (itemsList.Count <= 1 && itemsList.Count != 0)
                            return itemsList[0];
                        else
                            return itemsList.ToArray();
                    }
                case ItemFormat.Int1Byte:
                    {
                        List<sbyte> itemsList = new List<sbyte>();
                        // The element width is 1, so the division leaves the count equal to
                        // Length.
                        for (int i = 0; i < (item as Int1Item).Length / 1; i++)
                        {
                            itemsList.Add((item as Int1Item)[i]);
                        }
                        if (itemsList.Count <= 1 && itemsList.Count != 0)
                            return itemsList[0];
                        else
                            return itemsList.ToArray();
                    }
                case ItemFormat.Int2Byte:
                    {
                        List<short> itemsList = new List<short>();
                        // Two-byte elements: a Length of 6 yields three shorts.
                        for (int i = 0; i < (item as Int2Item).Length / 2; i++)
                        {
                            itemsList.Add((item as Int2Item)[i]);
                        }
                        if (itemsList.Count <= 1 && itemsList.Count != 0)
                            return itemsList[0];
                        else
                            return itemsList.ToArray();
                    }
                case ItemFormat.Int4Byte:
                    {
                        List<int> itemsList = new List<int>();
                        // Four-byte elements: a Length of 4 yields one int, which the check below
                        // returns unwrapped.
                        for (int i = 0; i < (item as Int4Item).Length / 4; i++)
                        {
                            itemsList.Add((item as Int4Item)[i]);
                        }
                        if (itemsList.Count <= 1 && itemsList.Count != 0)
                            return itemsList[0];
                        else
                            return itemsList.ToArray();
                    }
                case ItemFormat.Float8Byte:
                    {
                        List<double> itemsList = new List<double>();
                        // Eight-byte doubles: the element count is Length / 8.
                        for (int i = 0; i < (item as Float8Item).Length / 8; i++)
                        {
                            itemsList.Add((item as Float8Item)[i]);
                        }
                        if (itemsList.Count <= 1 && itemsList.Count != 0)
                            return itemsList[0];
                        else
                            return itemsList.ToArray();
                    }
                case ItemFormat.Float4Byte:
                    {
                        List<float> itemsList = new List<float>();
                        // Four-byte floats: the element count is Length / 4.
                        for (int i = 0; i < (item as Float4Item).Length / 4; i++)
                        {
                            itemsList.Add((item as Float4Item)[i]);
                        }
                        if (itemsList.Count <= 1 && itemsList.Count != 0)
                            return itemsList[0];
                        else
                            return itemsList.ToArray();
                    }
                case ItemFormat.UInt8Byte:
                    {
                        List<ulong> itemsList = new List<ulong>();
                        // Eight-byte unsigned values: the element count is Length / 8.
                        for (int i = 0; i < (item as UInt8Item).Length / 8; i++)
                        {
                            itemsList.Add((item as UInt8Item)[i]);
                        }
                        if (itemsList.Count <= 1 && itemsList.Count != 0)
                            return itemsList[0];
                        else
                            return itemsList.ToArray();
                    }
                case ItemFormat.UInt1Byte:
                    {
                        List<byte> itemsList = new List<byte>();
                        // UInt1Item's Length is the length of its byte array, so every stored byte
                        // is copied.
                        for (int i = 0; i < (item as UInt1Item).Length / 1; i++)
                        {
                            itemsList.Add((item as UInt1Item)[i]);
                        }
                        if (itemsList.Count <= 1 && itemsList.Count != 0)
                            return itemsList[0];
                        else
                            return itemsList.ToArray();
                    }
                case ItemFormat.UInt2Byte:
                    {
                        List<ushort> itemsList = new List<ushort>();
                        // Two-byte unsigned values: the element count is Length / 2.
                        for (int i = 0; i < (item as UInt2Item).Length / 2; i++)
                        {
                            itemsList.Add((item as UInt2Item)[i]);
                        }
                        if (itemsList.Count <= 1 && itemsList.Count != 0)
                            return itemsList[0];
                        else
                            return itemsList.ToArray();
                    }
                case ItemFormat.UInt4Byte:
                    {
                        List<uint> itemsList = new List<uint>();
                        // Four-byte unsigned values: the element count is Length / 4.
                        for (int i = 0; i < (item as UInt4Item).Length / 4; i++)
                        {
                            itemsList.Add((item as UInt4Item)[i]);
                        }
                        if (itemsList.Count <= 1 && itemsList.Count != 0)
                            return itemsList[0];
                        else
                            return itemsList.ToArray();
                    }
                default:
                    // A format with no case here returns null instead of throwing.
                    return null;
            }
        }
    }
}
