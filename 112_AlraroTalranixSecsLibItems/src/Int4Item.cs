using System;
using System.IO;
using System.Text;

using Alraro.Talranix.SecsLib.Common.Utils;

namespace Alraro.Talranix.SecsLib.Items
{
	/// <summary>
	/// A signed <see cref="Int32" /> item may contain multiple values. (De-)serialized in 4-byte signed integers.
	/// Managed data type is <see cref="Int32"/> 
	/// </summary>
	/// <remarks>
	/// <para>
	/// SECS-II encoding is I4.
	/// </para>
	/// </remarks>
	[Serializable]
	[Item(TypeDescriptor="I4")]
	public sealed class Int4Item : SignedIntegerItem
	{
		private const Int32 ValueSizeInBytes = 4;


        /// <summary>
        /// Create a new instance.
        /// </summary>
        public Int4Item()
        {
            // One zero value, so Value works and Length is 4 on a default item.
            _value = new Int32[1];
        }

        /// <summary>
        /// Create a new instance parsing the string.
        /// </summary>
        /// <param name="s"></param>
		public Int4Item(String s)
		{
            _value = new Int32[1];
		    // Falls back to 0 when parsing fails, e.g. "3000000000" exceeds Int32.MaxValue and
		    // gives 0. Null also gives 0.
		    try
		    {
		        ((Int32[]) _value)[0] = Int32.Parse(s);
		    }
		    catch
		    {
		        ((Int32[]) _value)[0] = 0;
		    }
		}

		/// <summary>
		/// Create a new instance with specified value.
		/// </summary>
		public Int4Item(Int32 value)
		{
		    _value = new Int32[1];
            ((Int32[])_value)[0] = value;
		}

		/// <summary>
		/// Create a new instance with specified values.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="values"></param>
		/// <exception cref="ArgumentException">If <paramref name="values"/> is <see langword="null"/>.</exception>
		public Int4Item(Int32 value, params Int32[] values)
		{
		    if (values == null)
		        throw new ArgumentException("Values must not be null.", "values");
		    // value takes index 0, so the array always has at least one element.
		    _value = new Int32[values.Length + 1];
		    ((Int32[]) _value)[0] = value;
		    for (var i = 0; i < values.Length; i++)
		    {
		        ((Int32[]) _value)[i + 1] = values[i];
		    }
		}

		/// <summary>
		/// Create a new instance with values read from <paramref name="reader"/>.
		/// </summary>
		/// <param name="length"></param>
		/// <param name="reader"></param>
		/// <exception cref="ItemParsingException">If <paramref name="reader"/> contains not enough data to read
		/// item content. If <paramref name="length"/> is not divisible by 4.</exception>
		internal Int4Item(int length, BinaryReader reader)
		{
            // Each value takes 4 bytes, e.g. length 8 yields 2 values. Length 0 yields an empty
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
            _value = new Int32[length / ValueSizeInBytes];
            for (var i = 0; i < ((Int32[])_value).Length; i++)
            {
                ((Int32[])_value)[i] = Converter.ToInt32(reader.ReadBytes(4));
            }
		}

        /// <summary>
        /// Implicit conversion from int.
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static implicit operator Int4Item(int b)
        {
            return new Int4Item(b);
        }

	    /// <summary>
	    /// Retrieves value at position 'pos' from the values array.
	    /// </summary>
	    public int this[int pos]
	    {
            get { return ((Int32[])_value)[pos]; }
	    }

	    /// <summary>
	    /// First value.
	    /// </summary>
	    public int Value
	    {
            get { return ((Int32[])_value)[0]; }
	    }

	    /// <see cref="Item.Format"/>
	    public override ItemFormat Format
	    {
	        get { return ItemFormat.Int4Byte; }
	    }

	    /// <see cref="Item.Length"/>
	    public override int Length
	    {
            // This is a byte count, not a value count: 2 values give 8.
            get { return ((Int32[])_value).Length*ValueSizeInBytes; }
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
            if (obj is Int4Item)
            {
                var a = ((Int4Item)obj).Value;
                var b = Value;
                // Only first values are compared, so items with different later values count as
                // equal.
                return a == b;
            }
            return false;
        }

        /// <see cref="Item.IsLower"/>.
        public override bool IsLower(Item i)
        {
            var i4i = i as Int4Item;
            // Compares first values only. An item of another type gives false.
            if (i4i != null && Value < i4i.Value)
                return true;
            return false;
        }

        /// <see cref="Item.IsGreater"/>.
        public override bool IsGreater(Item i)
        {
            var i4i = i as Int4Item;
            if (i4i != null && Value > i4i.Value)
                return true;
            return false;
        }
        
        internal override void GetStringRepresentation(StringBuilder sb, int indentLevel)
        {
            WriteItemWithArray(sb, indentLevel, TypeDescriptor, false, ((Int32[])_value));
        }

        internal override void WriteContent(BinaryWriter writer)
        {
            for (var i = 0; i < ((Int32[])_value).Length; i++)
            {
                // Values are written in array order, four bytes each, matching the reading
                // constructor.
                writer.Write(Converter.GetBytes(((Int32[])_value)[i]));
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
