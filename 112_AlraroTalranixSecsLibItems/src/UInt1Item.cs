using System;
using System.IO;

namespace Alraro.Talranix.SecsLib.Items
{
    /// <summary>
    /// Represents Alraro.Talranix.SecsLib.Items.UInt1Item.
    /// </summary>
    [Serializable]
    [ItemAttribute(TypeDescriptor = "U1")]
    public sealed class UInt1Item : UnsignedIntegerItem
    {
        /// <summary>
        /// Lets a plain byte be used wherever a UInt1Item is expected.
        /// </summary>
        public static implicit operator UInt1Item(byte b)
        {
            return new UInt1Item(b);
        }

        public byte this[int pos]
        {
            get
            {
                // One value per byte; a pos out of range throws IndexOutOfRangeException.
                return ((byte[])_value)[pos];
            }
        }

        /// <summary>
        /// Gets the first byte value of the Alraro.Talranix.SecsLib.Items.Item.
        /// </summary>
        public byte Value
        {
            get
            {
                // Returns only the first value; an item parsed with length 0 throws
                // IndexOutOfRangeException here.
                return ((byte[])_value)[0];
            }
        }

        /// <summary>
        /// Gets the Alraro.Talranix.SecsLib.Items.Item's Alraro.Talranix.SecsLib.Items.ItemFormat
        /// </summary>
        public override ItemFormat Format
        {
            get
            {
                return ItemFormat.UInt1Byte;
            }
        }

        /// <summary>
        /// Gets the number of bytes needed for the Alraro.Talranix.SecsLib.Items.Item
        /// </summary>
        public override int Length
        {
            get
            {
                // One byte per value, so the byte count equals the value count.
                return ((byte[])_value).Length;
            }
        }

        public override int GetHashCode()
        {
            // The hash uses only the first value; equal items always share it, so the hash
            // stays consistent with Equals.
            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is UInt1Item)
            {
                byte[] v1 = (byte[])this._value;
                byte[] v2 = (byte[])((UInt1Item)obj)._value;
                if (v1.Length != v2.Length)
                    return false;
                for (int i = 0; i < v1.Length; i++)
                {
                    if (v1[i] != v2[i])
                        return false;
                }
                return true;
            }
            else
                return false;
        }

        public override bool IsLower(Item i)
        {
            // A non-UInt1 argument returns false instead of throwing like the base.
            UInt1Item i1 = i as UInt1Item;
            if (i1 != null)
            {
                if (this.Value < i1.Value)
                    return true;
                else
                    return false;
            }

            return false;
        }

        public override bool IsGreater(Item i)
        {
            UInt1Item i1 = i as UInt1Item;
            if (i1 != null)
            {
                if (this.Value > i1.Value)
                    return true;
                else
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Gets the Alraro.Talranix.SecsLib.Items.Item's string representation.
        /// </summary>
        /// <param name="sb">The Alraro.Talranix.SecsLib.Items.Item's string representation.</param>
        /// <param name="indentLevel">The indent level used to indent the Alraro.Talranix.SecsLib.Items.Item's string representation.</param>
        internal override void GetStringRepresentation(System.Text.StringBuilder sb, int indentLevel)
        {
            // No length is shown; values are printed space-separated, for example "<U1 5 6>".
            this.WriteItemWithArray(sb, indentLevel, "U1", false, (byte[])this._value);
        }

        /// <summary>
        /// Writes the actual Alraro.Talranix.SecsLib.Items.Item's data structure to binary.
        /// </summary>
        /// <param name="writer">The current writers instance.</param>
        internal override void WriteContent(BinaryWriter writer)
        {
            for (int i = 0; i < ((byte[])_value).Length; i++)
            {
                writer.Write(((byte[])_value)[i]);
            }
        }

        /// <summary>
        /// Initializes a new instance of the UInt1Item class.
        /// </summary>
        public UInt1Item()
        {
            _value = new byte[1];
        }

        /// <summary>
        /// Initializes a new instance of the UInt1Item class.
        /// </summary>
        /// <param name="s">The string.</param>
        public UInt1Item(string s)
        {
            byte value = 0;

            try
            {
                // Null, non-numeric or out-of-range text such as "256" falls back to 0 instead of
                // throwing.
                value = byte.Parse(s);
            }
            catch
            {
                value = 0;
            }

            _value = new byte[1];
            ((byte[])_value)[0] = value;
        }

        /// <summary>
        /// Initializes a new instance of the UInt1Item class.
        /// </summary>
        /// <param name="value">The value.</param>
        public UInt1Item(byte value)
        {
            _value = new byte[1];
            ((byte[])_value)[0] = value;
        }

        /// <summary>
        /// Initializes a new instance of the UInt1Item class.
        /// </summary>
        /// <param name="value">The values.</param>
        public UInt1Item(byte value, params byte[] values)
        {
            if (values == null)
            {
                throw new ArgumentException("Values must not be null.", "values");
            }

            // The first value goes at index 0 and the params values follow, so the item holds
            // values.Length + 1 entries.
            this._value = new byte[values.Length + 1];
            ((byte[])_value)[0] = value;

            for (int i = 0; i < values.Length; i++)
            {
                ((byte[])_value)[i + 1] = values[i];
            }
        }

        /// <summary>
        /// Initializes a new instance of the UInt1Item class.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <param name="reader">The reader.</param>

        internal UInt1Item(int length, BinaryReader reader)
        {
            // Checked before allocating, so a corrupt length fails here instead of reading past
            // the data. A length of 0 gives an empty item.
            if (RemainingBytes(reader) < length)
            {
                throw new ItemParsingException("Not enough bytes left to read item data.");
            }

            _value = new byte[length];

            for (int i = 0; i < length / 1; i++)
            {
                ((byte[])_value)[i] = reader.ReadByte();
            }
        }

        /// <summary>
        /// Returns the string value of the item.
        /// </summary>
        /// <returns>The string representation of the value.</returns>
        public override string ToString()
        {
            return this.Value.ToString();
        }
    }
}
