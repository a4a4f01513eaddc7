using System;
using System.IO;
using System.Text;

using Alraro.Talranix.SecsLib.Common.Utils;

namespace Alraro.Talranix.SecsLib.Items
{
	/// <summary>
	/// An item that is (de-)serialized in 2 (unicode) Byte characters. Managed data type is <see cref="String"/>
	/// </summary>
	/// <remarks>
	/// <para>
	/// SECS-II encoding is C2. This item is not part of the official SECS-II encoding standard.
	/// </para>
	/// </remarks>
	[Serializable()]
	[Item(TypeDescriptor="C2")]
	public sealed class Char2Item :  TextItem
    {
        private Char2ItemEncoding encoding;

		/// <summary>
		/// Create a new instance.
		/// </summary>
		public Char2Item()
		{
		    // The default is a single space in Unicode, which Length counts as 4 bytes including
		    // the 2-byte header.
		    _value = " ";
		    encoding = Char2ItemEncoding.Unicode;
		}

		/// <summary>
		/// Create a new instance with specified value.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="encoding"></param>
		/// <exception cref="ArgumentException">If <paramref name="value"/> is <see langword="null" />.</exception>
		public Char2Item(String value, Char2ItemEncoding encoding)
		{
            if (value == null)
            {
                throw new ArgumentException("Value must not be null.", "value");
            }
            _value = value;
		    this.encoding = encoding;
		}

		/// <summary>
		/// Create a new instance with value read from <paramref name="reader"/>.
		/// </summary>
		/// <param name="length">Length of string in bytes.</param>
		/// <param name="reader"></param>
		/// <exception cref="ItemParsingException">If <paramref name="reader"/> contains not enough bytes left to read
		/// item content.</exception>
		internal Char2Item(int length, BinaryReader reader)
		{
            // length counts the 2-byte encoding header plus the text bytes, so anything below 2
            // cannot hold the header.
            if (length < 2)
            {
                throw new ItemParsingException("Length must be at least two bytes to read localized string header.");
            }
            // Odd lengths are rejected for every encoding, not only Unicode.
            if (length % 2 != 0) 
            {
                throw new ItemParsingException("Length must be divisible by two.");
            }
            if (RemainingBytes(reader) < length)
            {
                throw new ItemParsingException("Not enough bytes left to read item data.");
            }
            // The first two bytes select the encoding. The remaining length - 2 bytes are the
            // text.
            encoding = (Char2ItemEncoding) Converter.ToUInt16(reader.ReadBytes(2));
            switch (encoding)
            {
                case Char2ItemEncoding.Unicode:
                    _value = System.Text.Encoding.Unicode.GetString(reader.ReadBytes(length - 2), 0, length - 2);
                    break;
                case Char2ItemEncoding.UTF8:
                    _value = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(length - 2), 0, length - 2);
                    break;
                case Char2ItemEncoding.Ascii7Bit:
                    _value = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(length - 2), 0, length - 2);
                    break;
                default:
                    // An unknown code throws after the two header bytes have already been consumed
                    // from the reader.
                    throw new ItemParsingException(string.Format("Encoding code {0} not supported for 2 byte character.", encoding));
                    
            }
		}

	    /// <See cref="Encoding"/>
	    public Char2ItemEncoding Encoding
	    {
            get { return encoding; }
	    }

	    /// <summary>
	    /// Value.
	    /// </summary>
	    public String Value
	    {
	         get { return (String) _value; }
	    }

	    /// <see cref="Item.Format"/>
	    public override ItemFormat Format
	    {
	        get { return ItemFormat.Char2Byte; }
	    }

	    /// <see cref="Item.Length"/>
	    public override int Length
	    {
            get
            {
                // encoded byte count of the value, plus 2-byte header
                switch (encoding)
                {
                    case Char2ItemEncoding.UTF8:
                        // UTF8 counts encoded bytes, so a character outside ASCII can add more
                        // than one byte.
                        return System.Text.Encoding.UTF8.GetByteCount(Value) + 2;
                    case Char2ItemEncoding.Ascii7Bit:
                        return System.Text.Encoding.ASCII.GetByteCount(Value) + 2;
                    default:
                        // Unicode uses two bytes per char, e.g. "ab" gives 2*2 + 2 = 6.
                        return Value.Length*2 + 2;
                }
            }
	    }

        internal override void GetStringRepresentation(StringBuilder sb, int indentLevel)
        {
            WriteItem(sb, indentLevel, "C2", false, String.Format("'{0}'", Value));
        }

        internal override void WriteContent(BinaryWriter writer)
        {
            // The header goes first, in the same order the reading constructor expects.
            writer.Write(Converter.GetBytes((ushort)encoding));
            switch (encoding)
            {
                case Char2ItemEncoding.Unicode:
                    writer.Write(System.Text.Encoding.Unicode.GetBytes(Value));
                    break;
                case Char2ItemEncoding.UTF8:
                    writer.Write(System.Text.Encoding.UTF8.GetBytes(Value));
                    break;
                case Char2ItemEncoding.Ascii7Bit:
                    writer.Write(System.Text.Encoding.ASCII.GetBytes(Value));
                    break;
                default:
                    // An unknown code throws ItemParsingException after the header has already
                    // been written but before any text bytes.
                    throw new ItemParsingException(string.Format("Encoding code {0} not supported for 2 byte character.", encoding));   
            }
        }

        /// <summary>
        /// Returns the <see cref="M:TextItem.Value"/>.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
