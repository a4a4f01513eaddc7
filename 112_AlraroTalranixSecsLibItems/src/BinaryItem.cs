using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Alraro.Talranix.SecsLib.Items
{
	/// <summary>
	/// A 8 bit unsigned integer item. Managed data type is <see cref="Byte"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// SECS-II encoding is B.
	/// </para>
	/// </remarks>
	[Serializable()]
	[Item(TypeDescriptor="B")]
	public sealed class BinaryItem : Item
	{
		/// <summary>
		/// Create a new instance.
		/// </summary>
		public BinaryItem()
		{
		    // The default holds one zero byte, so Value returns 0 rather than throwing.
		    _value = new Byte[1];
		}

        /// <summary>
        /// Create an empty <see cref="BinaryItem"/> with data or an instance with 1 byte of data with
        /// the hexadecimal value from the string.
        /// </summary>
        /// <param name="s"></param>
        public BinaryItem(String s)
        {
            // "BinaryItem" is what ToString returns for an item with no bytes. Parsing it back
            // leaves _value null, and Length then reports 0.
            if (s.Equals("BinaryItem"))
                return;
            // A single hex digit is padded, e.g. "A" becomes "0A" and yields 0x0A.
            if (s.Length == 1)
                s = s.Insert(0, "0");

            List<Byte> list = new List<Byte>();
            // Each pair of characters is one byte, e.g. "0AFF" gives 0x0A, 0xFF. The text must
            // have even length at this point.
            for (int i = 0; i < s.Length; i += 2)
            {
                Byte b = Byte.Parse(s.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                list.Add(b);
            }

            // An empty string adds no bytes and leaves _value null.
            if (list.Count > 0)
                _value = list.ToArray();
        }

		/// <summary>
		/// Create a new instance with specified values.
		/// </summary>
		/// <param name="bytes"></param>
		/// <exception cref="ArgumentException">If <paramref name="bytes"/> is <see langword="null" />.</exception>
		public BinaryItem(params Byte[] bytes)
		{
            if (bytes == null)
            {
                throw new ArgumentException("Bytes must not be null.", "bytes");
            }
            // Cloned so that later changes to the caller's array do not alter the item.
            _value = (Byte[]) bytes.Clone();
		}

		/// <summary>
		/// Create a new instance with value read from <paramref name="reader"/>.
		/// </summary>
		/// <param name="length"></param>
		/// <param name="reader"></param>
		/// <exception cref="ItemParsingException">If <paramref name="reader"/> contains not enough data to read item
		/// content.</exception>
		internal BinaryItem(Int32 length, BinaryReader reader)
		{
            if (RemainingBytes(reader) < length)
            {
                throw new ItemParsingException("Not enough bytes left to read item data.");
            }
            _value = reader.ReadBytes(length);
		}

        /// <summary>
        /// Implicit conversion from byte.
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static implicit operator BinaryItem(Byte b)
        {
            return new BinaryItem(new[] {b});
        }

        /// <summary>Casts specified array of <see cref="Byte" />s to a <see cref="BinaryItem"/></summary>
        /// <param name="b"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">If <paramref name="b"/> is a null reference.</exception>
        public static implicit operator BinaryItem(Byte[] b)
        {
            return new BinaryItem(b);
        }

        /// <summary>Implicit conversion from boolean.</summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static implicit operator BinaryItem(Boolean b)
        {
            return new BinaryItem(new[] {b ? (byte) 0x1 : (byte) 0x0});
        }
        
        /// <summary>
        /// Array of <see cref="System.Byte"/>s held by the item.
        /// </summary>
	    public Byte[] Data
	    {
	        // Returns a copy, so callers cannot change the item's bytes through it.
	        get { return (Byte[]) ((Byte[]) _value).Clone(); }
	    }

        /// <summary>
        /// First <see cref="Byte"/> in <see cref="Data"/>
        /// </summary>
	    public Byte Value
	    {
            // Each read copies the whole array first. An item with no bytes has no first element.
            get { return Data[0]; }
	    }

        /// <see cref="Item.Format"/>
        public override ItemFormat Format
        {
            get { return ItemFormat.Binary; }
        }

        /// <see cref="Item.Length"/>
        public override int Length
        {
            get
            {
                if (_value == null)
                    return 0;
                return ((byte[]) _value).Length;
            }
        }

        /// <summary>
        /// First hexadecimal value in the array.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var s = "BinaryItem";
            if (_value != null && ((byte[]) _value).Length > 0)
                s = BitConverter.ToString((byte[]) _value).Replace("-", "");
            return s;
        }

        internal override void GetStringRepresentation(StringBuilder sb, int indentLevel)
        {
            WriteStart(sb, indentLevel, TypeDescriptor, true);
            if (_value != null)
            {
                // Arrays of 1024 bytes or more print only their size, to keep the text short.
                if (((byte[]) _value).Length < 1024)
                {
                    foreach (var b in (byte[]) _value)
                        sb.Append(String.Format(" {0:x2}", b));
                }
                else
                {
                    sb.Append(String.Format("data length {0}", ((byte[]) _value).Length));
                }
            }
            WriteEnd(sb);
        }

        internal override void WriteContent(BinaryWriter writer)
        {
            // A null value writes no content bytes, which matches a Length of 0.
            if (_value != null)
                writer.Write((Byte[]) _value);
        }
	}
}
