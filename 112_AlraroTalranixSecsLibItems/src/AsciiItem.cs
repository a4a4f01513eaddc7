using System;
using System.IO;
using System.Text;

namespace Alraro.Talranix.SecsLib.Items
{
	/// <summary>
	/// An Ascii item that is (de-)serialized in ASCII encoding. Managed data type is <see cref="String"/>
	/// </summary>
	/// <remarks>
	/// <para>
	/// SECS-II encoding is A.
	/// </para>
	/// </remarks>
	[Serializable]
	[Item(TypeDescriptor="A")]
	public sealed class AsciiItem :  TextItem, INumericOrAsciiItem
	{
		/// <summary>
		/// Create a new instance.
		/// </summary>
		public AsciiItem()
		{
		    // An empty string keeps Value non-null, because Length, Equals and GetHashCode use it
		    // without checks.
		    _value = "";
		}

		/// <summary>
		/// Create a new instance with specified value.
		/// </summary>
		/// <param name="value">Must not be <see langword="null"/></param>
		/// <exception cref="ArgumentException">If <paramref name="value"/> is <see langword="null" /></exception>
		public AsciiItem(String value)
		{
            // Rejected here, so the implicit conversion from a null string also throws
            // ArgumentException.
            if (value == null) {
             throw new ArgumentException("Value must not be null.", "value");
            }
            _value = value;
		}

		/// <summary>
		/// Create a new instance with value read from <paramref name="reader"/>.
		/// </summary>
		/// <param name="length">Length of string in bytes.</param>
		/// <param name="reader"></param>
		/// <exception cref="ItemParsingException">If <paramref name="reader"/> contains not enough bytes left to read
		/// item content.</exception>
		internal AsciiItem(int length, BinaryReader reader)
		{
            // Checked before reading, so a short stream throws ItemParsingException instead of
            // giving a truncated string.
            if (RemainingBytes(reader) < length)
            {
                throw new ItemParsingException("Not enough bytes left to read item data.");
            }
            _value = Encoding.UTF8.GetString(reader.ReadBytes(length), 0, length);
            
		}

        /// <summary>
        /// Implicit conversion from .NET <see cref="String"/>.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static implicit operator AsciiItem(String s)
        {
            return new AsciiItem(s);
        }

	    /// <summary>
	    /// Value.
	    /// </summary>
	    public String Value
	    {
	        get { return (String) _value; }
	        internal set { _value = value; }
	    }

	    /// <see cref="Item.Format"/>
	    public override ItemFormat Format
	    {
	        get { return ItemFormat.Ascii; }
	    }

	    /// <see cref="Item.Length"/>
	    public override int Length
	    {
            get
            {
                return Value.Length;
            }
	    }

        /// <see cref="Item.GetHashCode"/>
        public override int GetHashCode()
        {
            // The hash comes from the text alone, which matches Equals between two AsciiItems.
            return Value.GetHashCode();
        }

        /// <summary>
        /// Returns value of string. See <see cref="M:System.String.Equals(System.Object)" />
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            AsciiItem other = obj as AsciiItem;
            if (other != null)
            {
                return Value.Equals(other.Value);
            }
            // Falls through to String.Equals, so an item equals a plain string with the same text:
            // new AsciiItem("x").Equals("x") is true.
            return Value.Equals(obj);
        }

        internal override void GetStringRepresentation(StringBuilder sb, int indentLevel)
        {
            // The value is wrapped in single quotes, e.g. 'abc'.
            WriteItem(sb, indentLevel, TypeDescriptor, false, String.Format("'{0}'", Value));
        }

        internal override void WriteContent(BinaryWriter writer)
        {
            writer.Write(Encoding.ASCII.GetBytes(Value));
        }
	}
}
