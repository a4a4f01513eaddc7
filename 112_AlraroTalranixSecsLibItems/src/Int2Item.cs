using System;
using System.IO;
using System.Text;

using Alraro.Talranix.SecsLib.Common.Utils;

namespace Alraro.Talranix.SecsLib.Items
{
	/// <summary>
	/// A signed 16 bit integer item may contain multiple values. Managed data type is <see cref="System.Int16" />.
	/// </summary>
	/// <remarks>
	/// <para>
	/// SECS-II encoding is I2.
	/// </para>
	/// </remarks>
	[Serializable]
	[Item(TypeDescriptor="I2")]
	public sealed class Int2Item : SignedIntegerItem
	{
		private const Int32 ValueSizeInBytes = 2;

        /// <summary>
        /// Creates a new instance with one zero value.
        /// </summary>
        public Int2Item()
        {
            // One zero value, so Value works and Length is 2 on a default item.
            _value = new Int16[1];
        }

        /// <summary>
        /// Creates a new instance with one value resulted from parsing the string.
        /// </summary>
        /// <param name="s"></param>
		public Int2Item(String s)
		{
            _value = new Int16[1];
            // Falls back to 0 when parsing fails, e.g. "40000" is outside -32768..32767 and gives
            // 0. Null also gives 0.
            try
            {
                ((Int16[])_value)[0] = Int16.Parse(s);
            }
            catch
            {
                ((Int16[])_value)[0] = 0;
            }
		}

		/// <summary>
		/// Create a new instance with specified value.
		/// </summary>
		public Int2Item(Int16 value)
		{
            _value = new Int16[1];
            ((Int16[])_value)[0] = value;
		}

		/// <summary>
		/// Create a new instance with specified values.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="values"></param>
		/// <exception cref="ArgumentException">If <paramref name="values"/> is <see langword="null"/>.</exception>
		public Int2Item(Int16 value, params Int16[] values)
		{
            if (values == null)
            {
                throw new ArgumentException("Values must not be null.", "values");
            }
            // value takes index 0, so the array always has at least one element.
            _value = new Int16[values.Length+1];
            ((Int16[])_value)[0] = value;
            for (var i = 0; i < values.Length; i++)
            {
                ((Int16[])_value)[i+1] = values[i];
            }
		}

		/// <summary>
		/// Create a new instance with values read from <paramref name="reader"/>.
		/// </summary>
		/// <param name="length"></param>
		/// <param name="reader"></param>
		/// <exception cref="ItemParsingException">If <paramref name="reader"/> contains not enough data to read
		/// item content or <paramref name="length"/> is not divisible by <see cref="ValueSizeInBytes"/>.</exception>
		internal Int2Item(int length, BinaryReader reader)
		{
            // Each value takes 2 bytes, e.g. length 6 yields 3 values. Length 0 yields an empty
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
            _value = new Int16[length / ValueSizeInBytes];
            for(var i = 0; i <  ((Int16[])_value).Length; i++)
            {
                ((Int16[])_value)[i] = Converter.ToInt16(reader.ReadBytes(2));
            }
		}

	    /// <summary>
        /// Implicit conversion from <see cref="Int16" />.
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static implicit operator Int2Item(Int16 b)
        {
            return new Int2Item(b);
        }

	    /// <summary>
	    /// Retrieves value at position 'pos' from the values array.
	    /// </summary>
	    public short this[int pos]
	    {
            get { return ((Int16[])_value)[pos]; }
	    }

	    /// <summary>
	    /// First value.
	    /// </summary>
	    public short Value
	    {
            get { return ((Int16[])_value)[0]; }
	    }

	    /// <see cref="Item.Format"/>
	    public override ItemFormat Format
	    {
	        get { return ItemFormat.Int2Byte; }
	    }

	    /// <see cref="Item.Length"/>
	    public override int Length
	    {
            // This is a byte count, not a value count: 3 values give 6.
            get { return ((Int16[])_value).Length * ValueSizeInBytes; }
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
            if (obj is Int2Item)
            {
                Int16 a = ((Int2Item)obj).Value;
                Int16 b = Value;
                // Only first values are compared, so items with different later values count as
                // equal.
                return a == b;
            }
            return false;
        }

        /// <see cref="Item.IsLower"/>.
        public override bool IsLower(Item i)
        {
            var i2i = i as Int2Item;
            // Compares first values only. An item of another type gives false.
            if (i2i != null && Value < i2i.Value) 
                return true;
            return false;
        }

        /// <see cref="Item.IsGreater"/>.
        public override bool IsGreater(Item i)
        {
            var i2i = i as Int2Item;
            if (i2i != null && Value > i2i.Value)
                return true;
            return false;
        }
        
        internal override void GetStringRepresentation(StringBuilder sb, int indentLevel)
        {
            WriteItemWithArray(sb, indentLevel, TypeDescriptor, false, ((Int16[])_value));
        }

        internal override void WriteContent(BinaryWriter writer)
        {
            for (var i = 0; i < ((Int16[])_value).Length; i++)
            {
                // Values are written in array order, two bytes each, matching the reading
                // constructor.
                writer.Write(Converter.GetBytes(((Int16[])_value)[i]));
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
