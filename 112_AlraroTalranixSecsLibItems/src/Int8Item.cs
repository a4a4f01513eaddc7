using System;
using System.IO;
using System.Text;

using Alraro.Talranix.SecsLib.Common.Utils;

namespace Alraro.Talranix.SecsLib.Items
{
	/// <summary>
	/// A signed integer item that is (de-)serialized in 8 bytes. Managed data type is <see cref="Int64"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// SECS-II encoding is I8.
	/// </para>
	/// </remarks>
	[Serializable]
	[Item(TypeDescriptor="I8")]
	public sealed class Int8Item : SignedIntegerItem
	{
		private const Int32 ValueSizeInBytes = 8;

        /// <summary>
        /// Create a new instance.
        /// </summary>
        public Int8Item()
        {
            // One zero value, so Value works and Length is 8 on a default item.
            _value = new Int64[1];
        }

        /// <summary>
        /// Create a new instance by parsing the string.
        /// </summary>
        /// <param name="s"></param>
		public Int8Item(String s)
		{
            _value = new Int64[1];
            // Falls back to 0 when parsing fails, e.g. "9223372036854775808" exceeds
            // Int64.MaxValue and gives 0. Null also gives 0.
            try
            {
                ((Int64[])_value)[0] = Int64.Parse(s);
            }
            catch
            {
                ((Int64[])_value)[0] = 0;
            }
		}

		/// <summary>
		/// Create a new instance with specified value.
		/// </summary>
		public Int8Item(Int64 value)
		{
            _value = new Int64[1];
            ((Int64[])_value)[0] = value;
		}

		
		/// <summary>
		/// Create a new instance with specified values.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="values"></param>
		/// <exception cref="ArgumentException">If <paramref name="values"/> is <see langword="null"/>.</exception>
		public Int8Item(Int64 value, params Int64[] values)
		{
            if (values == null)
            {
                throw new ArgumentException("Values must not be null.", "values");
            }
            // value takes index 0, so the array always has at least one element.
            _value = new Int64[values.Length + 1];
            ((Int64[])_value)[0] = value;
            for (var i = 0; i < values.Length; i++)
            {
                ((Int64[])_value)[i+1] = values[i];
            }
		}

		/// <summary>
		/// Create a new instance with values read from <paramref name="reader"/>.
		/// </summary>
		/// <param name="length"></param>
		/// <param name="reader"></param>
		/// <exception cref="ItemParsingException">If <paramref name="reader"/> contains not enough data to read
		/// item content or <paramref name="length"/> is not divisible by <see cref="ValueSizeInBytes"/>.</exception>
		internal Int8Item(int length, BinaryReader reader)
		{
            // Each value takes 8 bytes, e.g. length 16 yields 2 values. Length 0 yields an empty
            // array, on which Value throws.
            if (length % ValueSizeInBytes != 0)
            {
                throw new ItemParsingException(
                    string.Format("Invalid item length. Length must be divisible by {0}.", ValueSizeInBytes));
            }
            // Checked before reading, so a short stream fails without consuming any value bytes.
            if (RemainingBytes(reader) < length)
            {
                throw new ItemParsingException("Not enough bytes left to read item data.");
            }
            _value = new Int64[length/ValueSizeInBytes];
            for (int i = 0; i < ((Int64[])_value).Length; i++)
            {
                ((Int64[])_value)[i] = Converter.ToInt64(reader.ReadBytes(8));
            }
		}

        /// <summary>
        /// Implicit conversion from .NET <see cref="Int64" />.
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static implicit operator Int8Item(Int64 b)
        {
            return new Int8Item(b);
        }

	    /// <summary>
	    /// Retrieves value at position 'pos' from the values array.
	    /// </summary>
	    public long this[int pos]
	    {
            get { return ((Int64[])_value)[pos]; }
	    }

	    /// <summary>
	    /// First value.
	    /// </summary>
	    public long Value
	    {
            get { return ((Int64[])_value)[0]; }
	    }

	    /// <see cref="Item.Format"/>
	    public override ItemFormat Format
	    {
	        get { return ItemFormat.Int8Byte; }
	    }

	    /// <see cref="Item.Length"/>
	    public override int Length
	    {
            // This is a byte count, not a value count: 2 values give 16.
            get { return ((Int64[])_value).Length * ValueSizeInBytes; }
	    }

        /// <see cref="Item.GetHashCode()" />
        public override int GetHashCode()
        {
            // The hash uses only the first value, matching Equals.
            return Value.GetHashCode();
        }

        /// <summary>
        /// <para>Returns whether the first value in <paramref name="obj"/> is equal to the first value of this item.</para>
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj is Int8Item)
            {
                Int64 a = ((Int8Item)obj).Value;
                Int64 b = Value;
                // Only first values are compared, so items with different later values count as
                // equal.
                return a == b;
            }
            return false;
        }

        /// <see cref="Item.IsLower"/>.
        public override bool IsLower(Item i)
        {
            var i8i = i as Int8Item;
            // Compares first values only. An item of another type gives false.
            if (i8i != null && Value < i8i.Value)
                return true;
            return false;
        }

        /// <see cref="Item.IsGreater"/>.
        public override bool IsGreater(Item i)
        {
            var i8i = i as Int8Item;
            if (i8i != null && Value > i8i.Value)
                return true;
            return false;
        }
        
        internal override void GetStringRepresentation(StringBuilder sb, int indentLevel)
        {
            WriteItemWithArray(sb, indentLevel, TypeDescriptor, false, ((Int64[])_value));
        }

        internal override void WriteContent(BinaryWriter writer)
        {
            for (var i = 0; i < ((Int64[])_value).Length; i++)
            {
                // Values are written in array order, eight bytes each, matching the reading
                // constructor.
                writer.Write(Converter.GetBytes(((Int64[])_value)[i]));
            }
        }

        /// <summary>
        /// Returns the <see cref="Value"/> as string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Value.ToString();
        }
	}
}
