using System;
using System.IO;

namespace Alraro.Talranix.SecsLib.Items
{
	/// <summary>
	/// A item of type boolean that is (de-)serialized with 1 byte. Managed data type is <see cref="Boolean"/>
	/// </summary>
	/// <remarks>
	/// <para>
	/// SECS-II encoding is BOOLEAN.
	/// </para>
	/// </remarks>
	[Serializable()]
	[Item(TypeDescriptor="BOOLEAN")]
	public sealed class BooleanItem :  Item
	{
		/// <summary>
		/// Create a new instance.
		/// </summary>
		/// <seealso cref="Value"/>
		public BooleanItem()
		{
            // The default is false, which Value unboxes without a null check.
            _value = false;
		}

		/// <summary>
		/// Create a new instance with specified value.
		/// </summary>
		/// <param name="value"></param>
		/// <seealso cref="Value"/>
		public BooleanItem(bool value)
		{
            _value = value;
		}

        /// <summary>
        /// Creates a new boolean <see cref="Item"/> which <see cref="Value"/> is true if the
        /// converted int value is not 0. If the string represents the True or False (case-insensitive) this 
        /// will be returned as boolean values.
        /// </summary>
        /// <param name="s"></param>
        public BooleanItem(String s)
        {
            // Tries "true"/"false" first, ignoring case. Then it tries an integer, where any
            // nonzero is true, e.g. "2" gives true. Anything else, including null, gives false.
            try
            {
                _value = Boolean.Parse(s);
            }
            catch
            {
                try
                {
                    var value = Int32.Parse(s);
                    if (value == 0)
                        _value = false;
                    else
                        _value = true;
                }
                catch
                {
                    _value = false;
                }
            }
        }

		/// <summary>
		/// Create a new instance with value read from <paramref name="reader"/>.
		/// </summary>
		/// <param name="length"></param>
		/// <param name="reader"></param>
		/// <exception cref="ItemParsingException">If <paramref name="reader"/> contains not enough bytes left to read
		/// item content or different length for boolean is specified.</exception>
		internal BooleanItem(int length, BinaryReader reader)
		{
            // Only a one-byte boolean is accepted, since Length is always 1.
            if (length != Length)
                throw new ItemParsingException("Invalid length for boolean.");

            if (RemainingBytes(reader) < length)
            {
                throw new ItemParsingException("Not enough bytes left to read item data.");
            }

            // Any nonzero byte reads as true, so the 0xFF written by WriteContent reads back as
            // true.
            _value = (reader.ReadByte() != 0);
		}

        /// <summary>Implicit conversion from <see cref="bool" />.</summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static implicit operator BooleanItem(Boolean b)
        {
            return new BooleanItem(b);
        }

        /// <summary>
        /// Value.
        /// </summary>
        /// <seealso cref="BooleanItem()"/>
        /// <seealso cref="BooleanItem(Boolean)"/>
		public bool Value
		{
            get { return (Boolean) _value; }
		}

        /// <see cref="Item.Format"/>
        public override ItemFormat Format
        {
            get { return ItemFormat.Boolean; }
        }

        /// <see cref="Item.Length"/>
        public override int Length
        {
            get { return 1; }
        }

        internal override void GetStringRepresentation(System.Text.StringBuilder sb, int indentLevel)
		{
            WriteItem(sb, indentLevel, "Bool", false, Value ? "true" : "false");
		}

        internal override void WriteContent(BinaryWriter writer)
        {
            // True is written as 0xFF and false as 0x00.
            writer.Write((Byte)(Value ? 0xFF: 0x00));
        }

	    /// <see cref="Item.IsLower"/>.
	    public override bool IsLower(Item i)
        {
            var bi = i as BooleanItem;
            // Orders false below true. An item of another type is neither lower nor greater.
            if (bi != null && !Value && bi.Value)
                return true;
            return false;
        }

        /// <see cref="Item.IsGreater"/>.
        public override bool IsGreater(Item i)
        {
            var bi = i as BooleanItem;
            if (bi != null && Value && !bi.Value)
                return true;
            return false;
        }
    }
}
