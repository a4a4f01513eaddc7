using System;
using System.IO;
using System.Text;

namespace Alraro.Talranix.SecsLib.Items
{
	/// <summary>
	/// An 8 bit signed integer item. Managed data type is <see cref="SByte"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// SECS-II encoding is I1.
	/// </para>
	/// </remarks>
	[Serializable]
	[Item(TypeDescriptor="I1")]
	public sealed class Int1Item : SignedIntegerItem
	{
        /// <summary>
        /// Create a new instance.
        /// </summary>
        public Int1Item()
        {
            // One zero value, so Value works and Length is 1 on a default item.
            _value = new SByte[1];
        }

        /// <summary>
        /// Create a new instance by parsing the string.
        /// </summary>
        /// <param name="s"></param>
		public Int1Item(String s)
		{
		    _value = new SByte[1];
            // Falls back to 0 when parsing fails, e.g. "200" is outside -128..127 and gives 0.
            // Null also gives 0.
            try
            {
                ((SByte[])_value)[0] = SByte.Parse(s);
            }
            catch
            {
                ((SByte[])_value)[0] = 0;
            }
		}

		/// <summary>
		/// Create a new instance with specified value.
		/// </summary>
		public Int1Item(sbyte value)
		{
            _value = new SByte[1];
            ((SByte[])_value)[0] = value;
		}

		/// <summary>
		/// Create a new instance with specified values.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="values"></param>
		/// <exception cref="ArgumentException">If <paramref name="values"/> is <see langword="null"/>.</exception>
		public Int1Item(SByte value, params SByte[] values)
		{
            if (values == null)
            {
                throw new ArgumentException("Values must not be null.", "values");
            }
            // value takes index 0, so at least one element always exists.
            _value = new SByte[values.Length + 1];
            ((SByte[])_value)[0] = value;
            for (var i = 0; i < values.Length; i++)
            {
                ((SByte[])_value)[i + 1] = values[i];
            }
		}

		/// <summary>
		/// Create a new instance with values read from <paramref name="reader"/>.
		/// </summary>
		/// <param name="length"></param>
		/// <param name="reader"></param>
		/// <exception cref="ItemParsingException">If <paramref name="reader"/> contains not enough data to read
		/// item content.</exception>
		internal Int1Item(int length, BinaryReader reader)
		{
            // No divisibility check is needed, since each value is one byte. Length 0 gives an
            // empty array, on which Value throws.
            if (RemainingBytes(reader) < length)
            {
                throw new ItemParsingException("Not enough bytes left to read item data.");
            }
            _value = new SByte[length];
            // Each byte is reinterpreted as signed, e.g. 0xFF reads as -1.
            for (var i = 0; i < length; i++)
            {
                ((SByte[])_value)[i] = (SByte) reader.ReadByte();
            }
		}

        /// <summary>
        /// Implicit conversion from <see cref="SByte" />.
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static implicit operator Int1Item(SByte b)
        {
            return new Int1Item(b);
        }

	    /// <summary>
	    /// Retrieves value at position 'pos' from the values array.
	    /// </summary>
	    public sbyte this[int pos]
	    {
            get { return ((SByte[])_value)[pos]; }
	    }

	    /// <summary>
	    /// First value.
	    /// </summary>
	    public sbyte Value
	    {
            get { return ((SByte[])_value)[0]; }
	    }

	    /// <see cref="Item.Format"/>
	    public override ItemFormat Format
	    {
	        get { return ItemFormat.Int1Byte; }
	    }

	    /// <see cref="Item.Length"/>
	    public override int Length
	    {
            // One byte per value, so Length equals the value count.
            get { return ((SByte[])_value).Length; }
	    }

        /// <see cref="Item.GetHashCode()" />
        public override int GetHashCode()
        {
            // The hash uses only the first value, as Equals does.
            return Value.GetHashCode();
        }

        /// <summary>
        /// <para>Returns whether the first value in <paramref name="obj"/> is equal to the first value of this item.</para>
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj is Int1Item)
            {
                SByte a = ((Int1Item)obj).Value;
                SByte b = Value;
                // Only first values are compared, so items with different later values are equal.
                return a == b;
            }
            return false;
        }

        /// <see cref="Item.IsLower"/>.
        public override bool IsLower(Item i)
        {
            var i1i = i as Int1Item;
            // Compares first values only. An item of another type gives false.
            if (i1i != null && Value < i1i.Value)
                return true;
            return false;
        }

        /// <see cref="Item.IsGreater"/>.
        public override bool IsGreater(Item i)
        {
            var i1i = i as Int1Item;
            if (i1i != null && Value > i1i.Value)
                return true;
            return false;
        }

        internal override void GetStringRepresentation(StringBuilder sb, int indentLevel)
        {
            WriteItemWithArray(sb, indentLevel, TypeDescriptor,false, ((SByte[])_value));
        }

        internal override void WriteContent(BinaryWriter writer)
        {
            for (var i = 0; i < ((SByte[])_value).Length; i++)
            {
                // Writes one byte per value, which reverses the signed cast used when reading.
                writer.Write(((SByte[])_value)[i]);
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
