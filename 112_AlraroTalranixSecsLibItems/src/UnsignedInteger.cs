/*
 * Wraps arrays of 2-, 4- and 8-byte unsigned integers as items that can be built from numbers,
 * decimal text or a binary reader, and written back out. Each class keeps its values in the
 * inherited _value field and casts it to its own array type on every access. Element 0 serves as
 * the single Value. The internal reader constructor checks that the declared byte length splits
 * into whole values and that enough bytes remain, then converts each value-sized chunk through
 * Converter. WriteContent emits every element through Converter.GetBytes in array order, while
 * equality, hashing, ordering and ToString look at element 0 only.
 */
using System;

namespace Alraro.Talranix.SecsLib.Items
{
    #region UInt2Item

    /// <summary>
    /// Holds one or more ushort values; the U2 descriptor here matches the tag passed in
    /// GetStringRepresentation.
    /// </summary>
    [Serializable]
    [ItemAttribute(TypeDescriptor = "U2")]
    public sealed class UInt2Item : UnsignedIntegerItem
    {
        /// <summary>
        /// Size in bytes per value.
        /// </summary>
        const int ValueSizeInBytes = 2;

        #region Constructors

        public UInt2Item()
        {
            // Starts with a single element of 0, so Value is readable straight away.
            _value = new ushort[1];
        }

        /// <summary>
        /// Parse value assuming a decimal representation.
        /// Fails to 0.
        /// </summary>
        public UInt2Item(string s)
        {
            _value = new ushort[1];

            // Any parse failure, such as null, non-digits or "70000", which exceeds ushort range,
            // leaves the value at 0 instead of throwing.
            try
            {
                ((ushort[])_value)[0] = UInt16.Parse(s);
            }
            catch
            {
                ((ushort[])_value)[0] = 0;
            }
        }

        public UInt2Item(ushort value)
        {
            _value = new ushort[1];
            ((ushort[])_value)[0] = value;
        }

        /// <summary>
        /// A call with one argument binds to the single-value constructor. This one stores the
        /// first value followed by the extras, so (1, 2, 3) becomes {1, 2, 3}.
        /// </summary>
        public UInt2Item(ushort value, params ushort[] values)
        {
            // An explicit null array is rejected with ArgumentException rather than treated as
            // empty.
            if (values == null)
            {
                throw new ArgumentException("Values must not be null.", "values");
            }

            _value = new ushort[values.Length + 1];

            ((ushort[])_value)[0] = value;

            for (int i = 0; i < values.Length; i++)
            {
                ((ushort[])_value)[i + 1] = values[i];
            }
        }

        /// <summary>
        /// Creates item from binary stream.
        /// </summary>
        internal UInt2Item(
            int length, System.IO.BinaryReader reader)
        {
            // The byte count must split into whole 2-byte values: length 6 gives three values,
            // while length 5 throws.
            if (length % 2 != 0)
            {
                string excString = string.Format(
                    "Invalid item length. Length must be divisible by {0}.",
                    ValueSizeInBytes);

                throw new ItemParsingException(excString);
            }

            // Remaining bytes must be at least bytes to read
            if (RemainingBytes(reader) < length)
            {
                throw new ItemParsingException(
                    "Not enough bytes left to read item data.");
            }

            // A length of 0 yields an empty array, after which Value, ToString, Equals and
            // GetHashCode throw IndexOutOfRangeException.
            _value = new ushort[length / ValueSizeInBytes];

            // Each pass asks the reader for ValueSizeInBytes bytes, so values fill the array in
            // stream order, with the first chunk going to element 0.
            for (int i = 0; i < ((ushort[])_value).Length; i++)
            {
                ((ushort[])_value)[i] = Alraro.Talranix.SecsLib.Common.Utils.Converter.ToUInt16(
                    reader.ReadBytes(ValueSizeInBytes));
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Reads any element; a position outside 0 to count minus 1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public ushort this[int pos]
        {
            get { return ((ushort[])_value)[pos]; }
        }

        /// <summary>
        /// Returns first UInt16.
        /// </summary>
        public ushort Value
        {
            get { return ((ushort[])_value)[0]; }
        }

        public override ItemFormat Format
        {
            get { return ItemFormat.UInt2Byte; }
        }

        /// <summary>
        /// Reports bytes, not values, so three ushort values give 6, the same length the reader
        /// constructor needs to rebuild them.
        /// </summary>
        public override int Length
        {
            get { return ((ushort[])_value).Length * ValueSizeInBytes; }
        }


        #endregion Properties

        #region Operators

        /// <summary>
        /// Lets a plain ushort stand where a UInt2Item is expected, producing a single-value item.
        /// </summary>
        public static implicit operator UInt2Item(UInt16 b)
        {
            return new UInt2Item(b);
        }

        #endregion Operators

        #region Interface Implementations

        /// <summary>
        /// Hash and equality both use only element 0, which keeps them consistent: items {1, 2} and
        /// {1, 9} are equal and hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Only another UInt2Item can be equal. Null, or a UInt4Item holding the same number,
        /// returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is UInt2Item)
            {
                UInt16 v1 = Value;
                UInt16 v2 = ((UInt2Item)obj).Value;
                return (v1 == v2);
            }
 
            return false;
        }

        /// <summary>
        /// Compares first elements only. A null or differently typed argument gives false, so items
        /// of mixed types are neither lower nor greater.
        /// </summary>
        public override bool IsLower(Item i)
        {
            UInt2Item item = i as UInt2Item;

            if (item != null && Value < item.Value)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Equal first values make both this and IsLower return false.
        /// </summary>
        public override bool IsGreater(Item i)
        {
            UInt2Item item = i as UInt2Item;

            if (item != null && Value > item.Value)
            {
                return true;
            }

            return false;
        }

        internal override void GetStringRepresentation(
            System.Text.StringBuilder sb, int indentLevel)
        {
            WriteItemWithArray(sb, indentLevel,
                "U2", false, (ushort[])_value);
        }

        /// <summary>
        /// Writes every element, not just Value, each converted separately in array order.
        /// </summary>
        internal override void WriteContent(System.IO.BinaryWriter writer)
        {
            for (int i = 0; i < ((ushort[])_value).Length; i++)
            {
                writer.Write(
                    Alraro.Talranix.SecsLib.Common.Utils.Converter.GetBytes(
                        ((ushort[])_value)[i]));
            }
        }

        /// <summary>
        /// Returns string representation of value.
        /// </summary>
        public override string ToString()
        {
            // Shows only the first value; GetStringRepresentation is the path that renders the
            // whole array.
            return Value.ToString();
        }

        #endregion Interface Implementations
    }

    #endregion UInt2Item

    #region UInt4Item

    /// <summary>
    /// Follows the UInt2Item pattern for uint values, with a 4-byte stride and the U4 descriptor.
    /// </summary>
    [Serializable]
    [ItemAttribute(TypeDescriptor = "U4")]
    public sealed class UInt4Item : UnsignedIntegerItem
    {
        /// <summary>
        /// Size in bytes per value.
        /// </summary>
        const int ValueSizeInBytes = 4;

        #region Constructors

        public UInt4Item()
        {
            _value = new uint[1];
        }

        /// <summary>
        /// Parse value assuming a decimal representation.
        /// Fails to 0.
        /// </summary>
        public UInt4Item(string s)
        {
            _value = new uint[1];

            // Bad text, including negative numbers or "4294967296" (one past uint range), falls
            // back to 0.
            try
            {
                ((uint[])_value)[0] = UInt32.Parse(s);
            }
            catch
            {
                ((uint[])_value)[0] = 0;
            }
        }

        public UInt4Item(uint value)
        {
            _value = new uint[1];
            ((uint[])_value)[0] = value;
        }

        /// <summary>
        /// The first argument becomes element 0 and the extras follow in order, giving
        /// values.Length + 1 elements.
        /// </summary>
        public UInt4Item(uint value, params uint[] values)
        {
            if (values == null)
            {
                throw new ArgumentException("Values must not be null.", "values");
            }

            _value = new uint[values.Length + 1];

            ((uint[])_value)[0] = value;

            for (int i = 0; i < values.Length; i++)
            {
                ((uint[])_value)[i + 1] = values[i];
            }
        }

        /// <summary>
        /// Creates item from binary stream.
        /// </summary>
        internal UInt4Item(
            int length, System.IO.BinaryReader reader)
        {
            // Length 12 gives three values; length 6 is not a multiple of 4 and throws
            // ItemParsingException.
            if (length % 4 != 0)
            {
                string excString = string.Format(
                    "Invalid item length. Length must be divisible by {0}.",
                    ValueSizeInBytes);

                throw new ItemParsingException(excString);
            }

            // Remaining bytes must be at least bytes to read
            if (RemainingBytes(reader) < length)
            {
                throw new ItemParsingException(
                    "Not enough bytes left to read item data.");
            }

            // With length 0 the array is empty and any later read of Value throws.
            _value = new uint[length / ValueSizeInBytes];

            for (int i = 0; i < ((uint[])_value).Length; i++)
            {
                ((uint[])_value)[i] = Alraro.Talranix.SecsLib.Common.Utils.Converter.ToUInt32(
                    reader.ReadBytes(ValueSizeInBytes));
            }
        }

        #endregion Constructors

        #region Properties

        public uint this[int pos]
        {
            get
            {
                return ((uint[])_value)[pos];
            }
        }

        /// <summary>
        /// Returns first UInt32.
        /// </summary>
        public uint Value
        {
            get
            {
                return ((uint[])_value)[0];
            }
            // Of the three classes only U4 exposes a setter; it overwrites element 0 and leaves
            // further values untouched.
            internal set
            {
                ((uint[])_value)[0] = value;
            }
        }

        public override ItemFormat Format
        {
            get
            {
                return ItemFormat.UInt4Byte;
            }
        }

        /// <summary>
        /// Two uint values report 8.
        /// </summary>
        public override int Length
        {
            get { return ((uint[])_value).Length * ValueSizeInBytes; }
        }

        #endregion Properties

        #region Operators

        public static implicit operator UInt4Item(UInt32 b)
        {
            return new UInt4Item(b);
        }

        #endregion Operators

        #region Interface Implementations

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Compares first elements of two UInt4Items only; any other type, including a UInt2Item
        /// with the same number, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is UInt4Item)
            {
                UInt32 v1 = Value;
                UInt32 v2 = ((UInt4Item)obj).Value;
                return (v1 == v2);
            }

            return false;
        }

        /// <summary>
        /// Returns false for null or a non-UInt4Item argument, as well as when the first values are
        /// equal.
        /// </summary>
        public override bool IsLower(Item i)
        {
            UInt4Item item = i as UInt4Item;

            if (item != null && Value < item.Value)
            {
                return true;
            }

            return false;
        }

        public override bool IsGreater(Item i)
        {
            UInt4Item item = i as UInt4Item;

            if (item != null && Value > item.Value)
            {
                return true;
            }

            return false;
        }

        internal override void GetStringRepresentation(
            System.Text.StringBuilder sb, int indentLevel)
        {
            WriteItemWithArray(sb, indentLevel,
                "U4", false, (uint[])_value);
        }

        /// <summary>
        /// Emits all elements in order, so the byte count written follows the element count rather
        /// than Value alone.
        /// </summary>
        internal override void WriteContent(System.IO.BinaryWriter writer)
        {
            for (int i = 0; i < ((uint[])_value).Length; i++)
            {
                writer.Write(
                    Alraro.Talranix.SecsLib.Common.Utils.Converter.GetBytes(
                        ((uint[])_value)[i]));
            }
        }

        /// <summary>
        /// Returns string representation of value.
        /// </summary>
        public override string ToString()
        {
            return Value.ToString();
        }

        #endregion Interface Implementations
    }

    #endregion UInt4Item

    #region UInt8Item

    /// <summary>
    /// Follows the same pattern for ulong values, with an 8-byte stride and the U8 descriptor.
    /// </summary>
    [Serializable]
    [ItemAttribute(TypeDescriptor = "U8")]
    public sealed class UInt8Item : UnsignedIntegerItem
    {
        /// <summary>
        /// Size in bytes per value.
        /// </summary>
        const int ValueSizeInBytes = 8;

        #region Constructors

        public UInt8Item()
        {
            _value = new ulong[1];
        }

        /// <summary>
        /// Parse value assuming a decimal representation.
        /// Fails to 0.
        /// </summary>
        public UInt8Item(string s)
        {
            _value = new ulong[1];

            // Out-of-range text such as "18446744073709551616", one past ulong range, is caught
            // and stored as 0.
            try
            {
                ((ulong[])_value)[0] = UInt64.Parse(s);
            }
            catch
            {
                ((ulong[])_value)[0] = 0;
            }
        }

        public UInt8Item(ulong value)
        {
            _value = new ulong[1];
            ((ulong[])_value)[0] = value;
        }

        public UInt8Item(ulong value, params ulong[] values)
        {
            if (values == null)
            {
                throw new ArgumentException("Values must not be null.", "values");
            }

            _value = new ulong[values.Length + 1];

            ((ulong[])_value)[0] = value;

            for (int i = 0; i < values.Length; i++)
            {
                ((ulong[])_value)[i + 1] = values[i];
            }
        }

        /// <summary>
        /// Creates item from binary stream.
        /// </summary>
        internal UInt8Item(
            int length, System.IO.BinaryReader reader)
        {
            // Length 16 gives two values; length 12 leaves a partial value and throws.
            if (length % 8 != 0)
            {
                string excString = string.Format(
                    "Invalid item length. Length must be divisible by {0}.",
                    ValueSizeInBytes);

                throw new ItemParsingException(excString);
            }

            // Remaining bytes must be at least bytes to read
            if (RemainingBytes(reader) < length)
            {
                throw new ItemParsingException(
                    "Not enough bytes left to read item data.");
            }

            // A zero length produces an empty array, so Value and the members built on it throw
            // afterwards.
            _value = new ulong[length / ValueSizeInBytes];

            for (int i = 0; i < ((ulong[])_value).Length; i++)
            {
                ((ulong[])_value)[i] = Alraro.Talranix.SecsLib.Common.Utils.Converter.ToUInt64(
                    reader.ReadBytes(ValueSizeInBytes));
            }
        }

        #endregion Constructors

        #region Properties

        public ulong this[int pos]
        {
            get { return ((ulong[])_value)[pos]; }
        }

        /// <summary>
        /// Returns first UInt64.
        /// </summary>
        public ulong Value
        {
            get { return ((ulong[])_value)[0]; }
        }

        public override ItemFormat Format
        {
            get { return ItemFormat.UInt8Byte; }
        }

        public override int Length
        {
            // One ulong reports 8 and three report 24.
            get { return ((ulong[])_value).Length * ValueSizeInBytes; }
        }

        #endregion Properties

        #region Operators

        public static implicit operator UInt8Item(UInt64 b)
        {
            return new UInt8Item(b);
        }

        #endregion Operators

        #region Interface Implementations

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Equality looks at element 0 only, so {5, 6} and {5, 7} are equal; objects of other types
        /// never are.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is UInt8Item)
            {
                UInt64 v1 = Value;
                UInt64 v2 = ((UInt8Item)obj).Value;
                return (v1 == v2);
            }

            return false;
        }

        /// <summary>
        /// Returns false for mismatched types or a null argument, so it cannot be used to order
        /// mixed item types.
        /// </summary>
        public override bool IsLower(Item i)
        {
            UInt8Item item = i as UInt8Item;

            if (item != null && Value < item.Value)
            {
                return true;
            }

            return false;
        }

        public override bool IsGreater(Item i)
        {
            UInt8Item item = i as UInt8Item;

            if (item != null && Value > item.Value)
            {
                return true;
            }

            return false;
        }

        internal override void GetStringRepresentation(
            System.Text.StringBuilder sb, int indentLevel)
        {
            WriteItemWithArray(sb, indentLevel,
                "U8", false, (ulong[])_value);
        }

        /// <summary>
        /// Writes each element separately in array order.
        /// </summary>
        internal override void WriteContent(System.IO.BinaryWriter writer)
        {
            for (int i = 0; i < ((ulong[])_value).Length; i++)
            {
                writer.Write(
                    Alraro.Talranix.SecsLib.Common.Utils.Converter.GetBytes(
                        ((ulong[])_value)[i]));
            }
        }

        /// <summary>
        /// Returns string representation of value.
        /// </summary>
        public override string ToString()
        {
            return Value.ToString();
        }

        #endregion Interface Implementations
    }

    #endregion UInt8Item

    /// <summary>
    /// Abstract base shared by the three unsigned classes above. The protected constructor means it
    /// is only built through a subclass, and in the shown code it adds nothing to IntegerItem.
    /// </summary>
    [Serializable]
    public abstract class UnsignedIntegerItem : IntegerItem
    {
        protected UnsignedIntegerItem()
        {
        }
    }
}
