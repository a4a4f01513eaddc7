using System;
using System.IO;
using System.Text;

using Alraro.Talranix.SecsLib.Common.Utils;

namespace Alraro.Talranix.SecsLib.Items
{
	/// <summary>
	/// A double-precision floating point number that is (de-)serialized with 8 bytes. Managed data type is
	/// <see cref="Double" />
	/// </summary>
	/// <remarks>
	/// <para>
	/// SECS-II encoding is F8.
	/// </para>
	/// </remarks>
	[Serializable()]
	[Item(TypeDescriptor="F8")]
	public sealed class Float8Item :  FloatingPointItem
	{
		private const Int32 ValueSizeInBytes = 8;

        /// <summary>
        /// Creates a default instance, which holds one zero value.
        /// </summary>
		public Float8Item()
		{
            // One zero value, so Value works and Length is 8 on a default item.
            _value = new Double[1];
		}

        /// <summary>
        /// Creates a new float item with the float resulted from parsing the string.
        /// </summary>
        /// <param name="s"></param>
        public Float8Item(String s)
        {
            _value = new Double[1];
            // Any parse failure, including null or unparsable text, leaves 0. Double.Parse follows
            // the current culture, so the accepted decimal separator depends on it.
            try
            {
                ((Double[])_value)[0] = Double.Parse(s);
            }
            catch
            {
                ((Double[])_value)[0] = 0;
            }
        }

		/// <summary>
		/// Create a new instance with specified value.
		/// </summary>
		public Float8Item(Double value)
		{
			_value = new Double[1];
            ((Double[])_value)[0] = value;
		}

		/// <summary>
		/// Create a new instance with specified values.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="values"></param>
		/// <exception cref="ArgumentException">If <paramref name="values"/> is <see langword="null"/>.</exception>
		public Float8Item(Double value, params Double[] values)
		{
            if (values == null)
            {
                throw new ArgumentException("Values must not be null.", "values");
            }
            // The first argument always lands at index 0, so the item never holds fewer than one
            // value.
            _value = new Double[values.Length + 1];
            ((Double[])_value)[0] = value;
            for (var i = 0; i < values.Length; i++)
            {
                ((Double[])_value)[i + 1] = values[i];
            }
		}

		/// <summary>
		/// Create a new instance with values read from <paramref name="reader"/>.
		/// </summary>
		/// <param name="length"></param>
		/// <param name="reader"></param>
		/// <exception cref="ItemParsingException">If <paramref name="reader"/> contains not enough data to read
		/// item content or if <paramref name="length"/> is not divisible by <see cref="ValueSizeInBytes" /> without
		/// rest.</exception>
		internal Float8Item(int length, BinaryReader reader)
		{
            // Each value takes 8 bytes, e.g. length 24 yields 3 values. Length 0 yields an empty
            // array, on which Value throws.
            if (length % ValueSizeInBytes != 0)
            {
                throw new ItemParsingException(
                    string.Format("Invalid item length. Length must be divisible by {0}.", ValueSizeInBytes));
            }
            // Checked up front, so a short stream fails before any value is read.
            if (RemainingBytes(reader) < length)
            {
                throw new ItemParsingException("Not enough bytes left to read item data.");
            }
            _value = new Double[length / ValueSizeInBytes];
            for (var i = 0; i < ((Double[])_value).Length; i++)
            {
                ((Double[])_value)[i] = Converter.ToDouble(reader.ReadBytes(8));
            }
		}

        /// <summary>
        /// Implicit conversion from <see cref="double" />.
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static implicit operator Float8Item(Double b)
        {
            return new Float8Item(b);
        }

	    /// <summary>
	    /// Retrieves value at position 'pos' from the values array.
	    /// </summary>
	    public Double this[int pos]
	    {
            get { return ((Double[])_value)[pos]; }
	    }

	    /// <summary>
	    /// First value.
	    /// </summary>
	    public Double Value
	    {
            get { return ((Double[])_value)[0]; }
	    }

	    /// <see cref="Item.Format"/>
	    public override ItemFormat Format
	    {
	        get { return ItemFormat.Float8Byte; }
	    }

	    /// <see cref="Item.Length"/>
	    public override int Length
	    {
            // This is a byte count, not a value count: 3 values give 24.
            get { return ((Double[])_value).Length*ValueSizeInBytes; }
	    }

        /// <see cref="Item.GetHashCode()" />
        public override int GetHashCode()
        {
            // The hash uses only the first value, consistent with Equals.
            return Value.GetHashCode();
        }

        /// <summary>
        /// <para>Returns whether the first value in <paramref name="obj"/> is equal to the first value of this item.</para>
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj is Float8Item)
            {
                Double a = ((Float8Item)obj).Value;
                Double b = Value;
                // Only first values are compared, so items that differ at later positions are
                // equal. Because of ==, a NaN first value never equals anything, itself included.
                return a == b;
            }
            return false;
        }

        /// <see cref="Item.IsLower"/>.
        public override bool IsLower(Item i)
        {
            var fei = i as Float8Item;
            // Compares first values only. An item of another type gives false.
            if (fei != null && Value < fei.Value)
                return true;
            return false;
        }

        /// <see cref="Item.IsGreater"/>.
        public override bool IsGreater(Item i)
        {
            var fei = i as Float8Item;
            if (fei != null && Value > fei.Value)
                return true;
            return false;
        }
        
        internal override void GetStringRepresentation(StringBuilder sb, int indentLevel)
        {
            WriteItemWithArray(sb, indentLevel, TypeDescriptor,false, ((Double[])_value));
        }

        internal override void WriteContent(BinaryWriter writer)
        {
            for (var i = 0; i < ((Double[])_value).Length; i++)
            {
                // Values are written in array order, the same order the reading constructor fills
                // them.
                writer.Write(Converter.GetBytes(((Double[])_value)[i]));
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
