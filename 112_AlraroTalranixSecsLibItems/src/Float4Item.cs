using System;
using System.IO;
using System.Text;

using Alraro.Talranix.SecsLib.Common.Utils;

namespace Alraro.Talranix.SecsLib.Items
{
	/// <summary>
	/// A single-precision floating point number that is (de-)serialized with 4 bytes. Managed data type is
	/// <see cref="Single" />
	/// </summary>
	/// <remarks>
	/// <para>
	/// SECS-II encoding is F4.
	/// </para>
	/// </remarks>
	[Serializable()]
	[Item(TypeDescriptor="F4")]
	public sealed class Float4Item :  FloatingPointItem
	{
		private const Int32 ValueSizeInBytes = 4;

        /// <summary>
        /// Creates a default instance, which holds one zero value.
        /// </summary>
		public Float4Item()
		{
		    // One zero value, so Value works and Length is 4 on a default item.
		    _value = new Single[1];
		}

        /// <summary>
        /// Creates a new float item with the float resulted from parsing the string.
        /// </summary>
        /// <param name="s"></param>
        public Float4Item(String s)
        {
            _value = new Single[1];
            // Any parse failure, including null or unparsable text, leaves 0. Single.Parse follows
            // the current culture, so the accepted decimal separator depends on it.
            try
            {
                ((Single[])_value)[0] = Single.Parse(s);
            }
            catch
            {
                ((Single[])_value)[0] = 0;
            }
        }

		/// <summary>
		/// Create a new instance with specified value.
		/// </summary>
		public Float4Item(Single value)
		{
		    _value = new Single[1];
		    ((Single[])_value)[0] = value;
		}

		/// <summary>
		/// Create a new instance with specified values.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="values"></param>
		/// <exception cref="ArgumentException">If <paramref name="values"/> is <see langword="null"/>.</exception>
		public Float4Item(Single value, params Single[] values)
		{
            if (values == null)
            {
                throw new ArgumentException("Values must not be null.", "values");
            }
            // The first argument always lands at index 0, so the item never holds fewer than one
            // value.
            _value = new Single[values.Length + 1];
            ((Single[])_value)[0] = value;
		    for (var i = 0; i < values.Length; i++)
		    {
                ((Single[])_value)[i+1] = values[i];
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
		internal Float4Item(int length, BinaryReader reader)
		{
            // Each value takes 4 bytes, e.g. length 12 yields 3 values. Length 0 yields an empty
            // array, on which Value throws.
            if (length%ValueSizeInBytes != 0)
            {
                throw new ItemParsingException(
                    string.Format("Invalid item length. Length must be divisible by {0}.", ValueSizeInBytes));
            }
            // Checked up front, so a short stream fails before any value is read.
            if (RemainingBytes(reader) < length)
            {
                throw new ItemParsingException("Not enough bytes left to read item data.");
            }
            _value = new Single[length/ValueSizeInBytes];
            for (var i = 0; i < ((Single[])_value).Length; i++)
            {
                ((Single[])_value)[i] = Converter.ToSingle(reader.ReadBytes(4));
            }
		}

        /// <summary>
        /// Implicit conversion from <see cref="float" />.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static implicit operator Float4Item(Single s)
        {
            return new Float4Item(s);
        }

	    /// <summary>
	    /// Retrieves value at position 'pos' from the values array.
	    /// </summary>
	    public Single this[int pos]
	    {
            get { return ((Single[])_value)[pos]; }
	    }

	    /// <summary>
	    /// First value.
	    /// </summary>
	    public Single Value
	    {
            get { return ((Single[])_value)[0]; }
	    }

	    /// <see cref="Item.Format"/>
	    public override ItemFormat Format
	    {
	        get { return ItemFormat.Float4Byte; }
	    }

	    /// <see cref="Item.Length"/>
	    public override int Length
	    {
            // This is a byte count, not a value count: 3 values give 12.
            get { return ((Single[])_value).Length*ValueSizeInBytes; }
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
            if (obj is Float4Item)
            {
                Single a = ((Float4Item)obj).Value;
                Single b = Value;
                // Only first values are compared, so items that differ at later positions are
                // equal. Because of ==, a NaN first value never equals anything, itself included.
                return a == b;
            }
            return false;
        }

        /// <see cref="Item.IsLower"/>.
        public override bool IsLower(Item i)
        {
            var fei = i as Float4Item;
            // Compares first values only. An item of another type gives false.
            if (fei != null && Value < fei.Value)
                return true;
            return false;
        }

        /// <see cref="Item.IsGreater"/>.
        public override bool IsGreater(Item i)
        {
            var fei = i as Float4Item;
            if (fei != null && Value > fei.Value)
                return true;
            return false;
        }
        
        internal override void GetStringRepresentation(StringBuilder sb, int indentLevel)
        {
            WriteItemWithArray(sb, indentLevel, TypeDescriptor,false, ((Single[])_value));
        }

        internal override void WriteContent(BinaryWriter writer)
        {
            for (var i = 0; i < ((Single[])_value).Length; i++)
            {
                // Values are written in array order, the same order the reading constructor fills
                // them.
                writer.Write(Converter.GetBytes(((Single[])_value)[i]));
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
