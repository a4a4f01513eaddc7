using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Common.CustomException;

namespace Alraro.Talranix.SecsLib.Items
{
    /// <summary>
    /// Represents a generic Alraro.Talranix.SecsLib.Items.Item
    /// </summary>
    [Serializable]
    public abstract class Item : IItem
    {
        /// <summary>
        /// the object to save the value of the Alraro.Talranix.SecsLib.Items.Item
        /// </summary>
        protected object _value = null;

        /// <summary>
        /// Gets the Alraro.Talranix.SecsLib.Items.Item's Alraro.Talranix.SecsLib.Items.ItemFormat
        /// </summary>
        public abstract ItemFormat Format { get; }

        /// <summary>
        /// Gets the number of bytes needed for the Alraro.Talranix.SecsLib.Items.Item
        /// </summary>
        public abstract int Length { get; }

        /// <summary>
        /// Gets the Alraro.Talranix.SecsLib.Items.Item's string representation.
        /// </summary>
        /// <param name="sb">The Alraro.Talranix.SecsLib.Items.Item's string representation.</param>
        /// <param name="indentLevel">The indent level used to indent the Alraro.Talranix.SecsLib.Items.Item's string representation.</param>
        internal abstract void GetStringRepresentation(StringBuilder sb, int indentLevel);

        /// <summary>
        /// Writes the actual Alraro.Talranix.SecsLib.Items.Item's data structure to binary.
        /// </summary>
        /// <param name="writer">The current writers instance.</param>
        internal abstract void WriteContent(BinaryWriter writer);

        /// <summary>
        /// Parses data and tries to create an instance of a concrete Alraro.Talranix.SecsLib.Items.Item (factory pattern).
        /// </summary>
        /// <param name="data">Data to parse and from which to create a Alraro.Talranix.SecsLib.Items.Item.</param>
        /// <returns>A concrete instance of Alraro.Talranix.SecsLib.Items.Item.</returns>
        public static Item Parse(byte[] data)
        {
            // Parses exactly one top-level item, and any bytes after it are ignored. A null array
            // is reported as an ItemParsingException rather than an ArgumentNullException.
            if (data == null)
            {
                throw new ItemParsingException("No data specified for parsing item.");
            }

            // Disposing the reader also closes the memory stream it wraps.
            using (BinaryReader r = new BinaryReader(new MemoryStream(data)))
            {
                return Parse(r);
            }
        }

        /// <summary>
        /// Parses a stream and tries to create an instance of a concrete Item (factory pattern).
        /// </summary>
        /// <param name="reader">Stream to parse and from which to create a Item.</param>
        /// <returns>A concrete instance of Item.</returns>
        protected static Item Parse(BinaryReader reader)
        {
            // Each nested list recurses through this method, so deeply nested input could exhaust
            // the stack. This check turns that case into an ItemParsingException instead of a
            // StackOverflowException, which cannot be caught.
            try
            {
                RuntimeHelpers.EnsureSufficientExecutionStack();
            }
            catch (InsufficientExecutionStackException ex)
            {
                throw new ItemParsingException("Item nesting too deep for parsing.", ex);
            }

            // Every read below is checked against RemainingBytes first. That way truncated input
            // fails with an ItemParsingException instead of an EndOfStreamException.
            if (RemainingBytes(reader) < 1)
            {
                throw new ItemParsingException("No data available for parsing item header.");
            }

            // Create header object
            byte firstHeaderByte = reader.ReadByte();

            //Determine number of length bytes
            int numberOfLengthBytes = firstHeaderByte % 4;

            // Determine item format
            ItemFormat itemFormat = (ItemFormat)(byte)(firstHeaderByte / 4);

            // Validate number of length bytes
            if (numberOfLengthBytes == 0)
            {
                // The low two bits of the header byte give the number of length bytes (1 to 3),
                // and the high six bits give the format. For example, header byte 65 gives format
                // value 16 with one length byte. A count of zero is not a valid header.
                throw new ItemParsingException("Invalid number of length bytes found in header. Number of length bytes must not be zero.");
            }

            // Check if enough bytes are left to read item length
            if (RemainingBytes(reader) < numberOfLengthBytes)
            {
                throw new ItemParsingException("Not enough bytes left to read item length.");
            }

            // Determine item length
            byte[] lengthBuffer = reader.ReadBytes(numberOfLengthBytes);
            // Length bytes are big-endian; for example, bytes 1, 2 give 1*256 + 2 = 258. At most
            // three bytes are read, so the result is at most 16777215 and cannot overflow an int.
            int length = 0;

            for (int i = 0; i < numberOfLengthBytes; i++)
            {
                length *= 256;
                length += lengthBuffer[i];
            }

            // Parse and return item based on type information stored in header
            switch (itemFormat)
            {
                // For a list the length is the number of sub items; for the other formats it is
                // the number of data bytes that follow.
                case ItemFormat.List:
                    return new ListItem(length, reader);
                case ItemFormat.Binary:
                    return new BinaryItem(length, reader);
                case ItemFormat.Boolean:
                    return new BooleanItem(length, reader);
                case ItemFormat.Ascii:
                    return new AsciiItem(length, reader);
                case ItemFormat.Jis8:
                    // A recognised format with no item type here is rejected with its own message
                    // rather than the generic one.
                    throw new ItemParsingException("JIS-8 format not supported.");
                case ItemFormat.Char2Byte:
                    return new Char2Item(length, reader);
                case ItemFormat.Int8Byte:
                    return new Int8Item(length, reader);
                case ItemFormat.Int1Byte:
                    return new Int1Item(length, reader);
                case ItemFormat.Int2Byte:
                    return new Int2Item(length, reader);
                case ItemFormat.Int4Byte:
                    return new Int4Item(length, reader);
                case ItemFormat.Float8Byte:
                    return new Float8Item(length, reader);
                case ItemFormat.Float4Byte:
                    return new Float4Item(length, reader);
                case ItemFormat.UInt8Byte:
                    return new UInt8Item(length, reader);
                case ItemFormat.UInt1Byte:
                    return new UInt1Item(length, reader);
                case ItemFormat.UInt2Byte:
                    return new UInt2Item(length, reader);
                case ItemFormat.UInt4Byte:
                    return new UInt4Item(length, reader);
                default:
                    // Any six-bit format value not mapped above ends up here.
                    throw new ItemParsingException("Invalid item format found.");
            }
        }

        /// <summary>
        /// Returns the number of remaining bytes readable from a binary stream
        /// </summary>
        /// <param name="reader">Binary stream from which to read</param>
        /// <returns>The number of remaining bytes readable from the stream</returns>
        protected static long RemainingBytes(BinaryReader reader)
        {
            // Requires a seekable base stream; the MemoryStream built in Parse(byte[]) is one.
            return reader.BaseStream.Length - reader.BaseStream.Position;
        }

        #region overload implicit operator

        /// <summary>
        /// converts int4 to int
        /// </summary>
        public static implicit operator int(Item i)
        {
            // Each conversion below switches on Format and throws System.FormatException for any
            // format it does not list. A null item throws NullReferenceException when Format is
            // read.
            switch (i.Format)
            {
                case ItemFormat.Int4Byte:
                    return (i as Int4Item).Value;
                case ItemFormat.Int2Byte:
                    return (i as Int2Item).Value;
                case ItemFormat.Int1Byte:
                    return (i as Int1Item).Value;
                default: throw new System.FormatException();
            }
        }
        /// <summary>
        /// converts int4 to int[]
        /// </summary>
        public static implicit operator int[](Item i)
        {
            // The stored array is returned by reference, not copied. The as cast yields null when
            // the stored array has a different element type.
            switch (i.Format)
            {
                case ItemFormat.Int4Byte:
                    return (i as Int4Item)._value as int[];
                case ItemFormat.Int2Byte:
                    return (i as Int2Item)._value as int[];
                case ItemFormat.Int1Byte:
                    return (i as Int1Item)._value as int[];
                default: throw new System.FormatException();
            }
        }

        public static implicit operator long(Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Int8Byte:
                    return (i as Int8Item).Value;
                case ItemFormat.Int4Byte:
                    return (i as Int4Item).Value;
                case ItemFormat.Int2Byte:
                    return (i as Int2Item).Value;
                case ItemFormat.Int1Byte:
                    return (i as Int1Item).Value;
                default: throw new System.FormatException();
            }
        }

        public static implicit operator long[](Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Int8Byte:
                    return (i as Int8Item)._value as long[];
                case ItemFormat.Int4Byte:
                    return (i as Int4Item)._value as long[];
                case ItemFormat.Int2Byte:
                    return (i as Int2Item)._value as long[];
                case ItemFormat.Int1Byte:
                    return (i as Int1Item)._value as long[];
                default: throw new System.FormatException();
            }
        }

        public static implicit operator uint(Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Int4Byte:
                    return (i as UInt4Item).Value;
                case ItemFormat.Int2Byte:
                    return (i as UInt2Item).Value;
                case ItemFormat.Int1Byte:
                    return (i as UInt1Item).Value;
                case ItemFormat.UInt4Byte:
                    return (i as UInt4Item).Value;
                case ItemFormat.UInt2Byte:
                    return (i as UInt2Item).Value;
                case ItemFormat.UInt1Byte:
                    return (i as UInt1Item).Value;
                default: throw new System.FormatException();
            }
        }

        public static implicit operator uint[](Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Int4Byte:
                    return (i as UInt4Item)._value as uint[];
                case ItemFormat.Int2Byte:
                    return (i as UInt2Item)._value as uint[];
                case ItemFormat.Int1Byte:
                    return (i as UInt1Item)._value as uint[];
                default: throw new System.FormatException();
            }


        }

        public static implicit operator ulong(Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Int8Byte:
                    return (i as UInt8Item).Value;
                case ItemFormat.Int4Byte:
                    return (i as UInt4Item).Value;
                case ItemFormat.Int2Byte:
                    return (i as UInt2Item).Value;
                case ItemFormat.Int1Byte:
                    return (i as UInt1Item).Value;
                default: throw new System.FormatException();
            }
        }

        public static implicit operator ulong[](Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Int8Byte:
                    return (i as UInt8Item)._value as ulong[];
                case ItemFormat.Int4Byte:
                    return (i as UInt4Item)._value as ulong[];
                case ItemFormat.Int2Byte:
                    return (i as UInt2Item)._value as ulong[];
                case ItemFormat.Int1Byte:
                    return (i as UInt1Item)._value as ulong[];
                default: throw new System.FormatException();
            }
        }

        public static implicit operator short(Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Int1Byte:
                    return (i as Int1Item).Value;
                case ItemFormat.Int2Byte:
                    return (i as Int2Item).Value;
                default: throw new System.FormatException();
            }
        }

        public static implicit operator short[](Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Int1Byte:
                    return (i as Int1Item)._value as short[];
                case ItemFormat.Int2Byte:
                    return (i as Int2Item)._value as short[];
                default: throw new System.FormatException();
            }
        }

        public static implicit operator ushort(Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Int1Byte:
                    return (i as UInt1Item).Value;
                case ItemFormat.Int2Byte:
                    return (i as UInt2Item).Value;
                default: throw new System.FormatException();
            }
        }

        public static implicit operator ushort[](Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Int1Byte:
                    return (i as UInt1Item)._value as ushort[];
                case ItemFormat.Int2Byte:
                    return (i as UInt2Item)._value as ushort[];
                default: throw new System.FormatException();
            }
        }

        public static implicit operator double(Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Float8Byte:
                    return (i as Float8Item).Value;
                case ItemFormat.Float4Byte:
                    return (i as Float4Item).Value;
                default: throw new System.FormatException();
            }
        }

        public static implicit operator double[](Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Float8Byte:
                    return (i as Float8Item)._value as double[];
                case ItemFormat.Float4Byte:
                    return (i as Float4Item)._value as double[];
                default: throw new System.FormatException();
            }
        }

        /// <summary>
        /// Only Float4 converts here; a Float8 item is not narrowed and throws FormatException.
        /// </summary>
        public static implicit operator float(Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Float4Byte:
                    return (i as Float4Item).Value;
                default: throw new System.FormatException();
            }
        }


        public static implicit operator float[](Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Float4Byte:
                    return (i as Float4Item)._value as float[];
                default: throw new System.FormatException();
            }
        }

        /// <summary>
        /// Ascii and Char2 items both give a string; any other format, including Binary, throws.
        /// </summary>
        public static implicit operator string(Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Ascii:
                    return (i as AsciiItem).Value as string;
                case ItemFormat.Char2Byte:
                    return (i as Char2Item).Value as string;
                default: throw new System.FormatException();
            }
        }

        public static implicit operator bool(Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Boolean:
                    return (i as BooleanItem).Value;
                default: throw new System.FormatException();
            }
        }

        public static implicit operator bool[](Item i)
        {
            switch (i.Format)
            {
                case ItemFormat.Boolean:
                    return (i as BooleanItem)._value as bool[];

                default: throw new System.FormatException();
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the Alraro.Talranix.SecsLib.Items.Item's value.
        /// </summary>
        public virtual object Value
        {
            // Subclasses such as UInt1Item hide this with a typed Value. Through an Item
            // reference, this still returns the raw stored object.
            get { return _value; }
            protected set { _value = value; }
        }

        /// <summary>
        /// Tries to get the Alraro.Talranix.SecsLib.Items.Item's type descriptor. "Unknown" is returned if no Alraro.Talranix.SecsLib.Items.Item attribute is defined.
        /// </summary>
        public string TypeDescriptor
        {
            get
            {
                // Attributes are inherited and may be repeated. The first one with a non-null
                // descriptor wins, and "Unknown" is returned when none has one.
                var attributes = this.GetType().GetCustomAttributes(typeof(ItemAttribute), true);
                foreach (var item in attributes)
                {
                    var fi = (ItemAttribute)item;
                    if (fi.TypeDescriptor != null)
                    {
                        return (string)fi.TypeDescriptor;
                    }
                }
                return "Unknown";

            }
        }

        /// <summary>
        /// Generates binary representation of the Alraro.Talranix.SecsLib.Items.Item conforming to the SecsII protocol.
        /// </summary>
        /// <returns>Binary representation of the object.</returns>
        public virtual byte[] ToBinary()
        {
            // The header must come before the content, and its length field is taken from Length.
            // For lists, Length is the sub-item count and each child writes its own header.
            using (MemoryStream s = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(s))
                {
                    WriteHeader(writer);
                    WriteContent(writer);

                    writer.Flush();
                    s.Seek(0, SeekOrigin.Begin);

                    return s.ToArray();
                }
            }
        }

        /// <summary>
        /// Returns the Alraro.Talranix.SecsLib.Items.Item's string representation.
        /// </summary>
        public string ConvertToString()
        {
            StringBuilder sb = new StringBuilder();

            // The top level starts at indent 0; lists render their children one level deeper.
            GetStringRepresentation(sb, 0);

            return sb.ToString();
        }

        /// <summary>
        /// Returns all existing Alraro.Talranix.SecsLib.Items.Item types in the assembly.
        /// </summary>
        /// <returns>Alraro.Talranix.SecsLib.Items.Item types in the assembly.</returns>
        public static object[] GetItemTypes()
        {
            // Abstract subclasses are included as well as concrete ones, since only IsSubclassOf
            // is checked.
            ArrayList al = new ArrayList();

            Assembly a = Assembly.GetExecutingAssembly();
            foreach (Type t in a.GetTypes())
            {
                if (t.IsSubclassOf(typeof(Item)))
                {
                    al.Add(t);
                }
            }

            return al.ToArray();
        }

        /// <summary>
        /// The base class throws for every item; ordering works only on subclasses that override
        /// this.
        /// </summary>
        public virtual bool IsLower(Item i)
        {
            throw new Exception("Invalid operation on the type of object");
        }

        public virtual bool IsGreater(Item i)
        {
            throw new Exception("Invalid operation on the type of object");
        }

        public static Item CreateItem(Type t, string val)
        {
            // Returns null, rather than throwing, when the type has no public constructor taking a
            // single string.
            ConstructorInfo ctor = t.GetConstructor(new[] { typeof(string) });
            if (ctor != null)
                return (Item)ctor.Invoke(new object[] { val });
            else
                return null;
        }

        public static Item Create(object value)
        {
            // A null value becomes an empty Ascii item, not an error.
            if (value == null) return new AsciiItem("");
            Type type = value.GetType();
            Item retItem = null;

            bool isIEnumerable = false;
            bool isIDictionary = false;
            bool isICustomAttributeType = false;

            // An enum is first converted with ToAttributeItemValue, and the result is passed back
            // through Create.
            if (type.BaseType == typeof(System.Enum))
            {
                return Item.Create(((System.Enum)value).ToAttributeItemValue());
            }

            // Only the implemented interfaces are recorded here. The order of the checks below
            // decides which branch wins when a type implements several.
            System.Type[] intrefaceTypes = type.GetInterfaces();
            foreach (var t in intrefaceTypes)
            {
                if (t == typeof(ICustomAttributeType))
                {
                    isICustomAttributeType = true;
                }
                else if (t == typeof(System.Collections.IDictionary))
                {
                    isIDictionary = true;
                }
                else if (t == typeof(System.Collections.IEnumerable))
                {
                    isIEnumerable = true;
                }
            }

            // String must be checked before IEnumerable, because string implements it. Otherwise
            // text would become a list of chars, and char has no mapping, so it would throw.
            if (type == typeof(string))
                retItem = new AsciiItem(value.ToString());
            else if (isICustomAttributeType)
                retItem = Item.Create(((ICustomAttributeType)value).GetValue());
            else if (isIDictionary)
            {
                // The result is one outer list holding one inner list of alternating keys and
                // values; for example, {"a":1, "b":2} gives L[ L[a, 1, b, 2] ]. Keys and values
                // are paired by position, so they must enumerate in matching order.
                retItem = new ListItem();
                ListItem l = new ListItem();
                List<object> keyList = new List<object>();
                List<object> valueList = new List<object>();
                foreach (object k in ((System.Collections.IDictionary)value).Keys) keyList.Add(k);
                foreach (object v in ((System.Collections.IDictionary)value).Values) valueList.Add(v);
                for (int i = 0; i < keyList.Count; i++)
                {
                    l.AddItem(Item.Create(keyList[i]));
                    l.AddItem(Item.Create(valueList[i]));
                }

                // ListItem.Length is the sub-item count, so only an empty dictionary leaves the
                // outer list empty.
                if (l.Length > 0) (retItem as ListItem).AddItem(l);
            }

            else if (isIEnumerable)
            {
                // Any other IEnumerable, arrays included, becomes a list with one item per
                // element. A byte[] therefore yields a list of U1 items, not a Binary item.
                retItem = new ListItem();
                foreach (var item in (IEnumerable)value)
                {
                    (retItem as ListItem).AddItem(Item.Create(item));
                }
            }
            else if (type == typeof(bool))
                retItem = new BooleanItem((bool)value);
            else if (type == typeof(byte))
                retItem = new UInt1Item((byte)value);
            else if (type == typeof(ushort))
                retItem = new UInt2Item((ushort)value);
            else if (type == typeof(uint))
                retItem = new UInt4Item((uint)value);
            else if (type == typeof(ulong))
                retItem = new UInt8Item((ulong)value);
            else if (type == typeof(sbyte))
                retItem = new Int1Item((sbyte)value);
            else if (type == typeof(short))
                retItem = new Int2Item((short)value);
            else if (type == typeof(int))
                retItem = new Int4Item((int)value);
            else if (type == typeof(long))
                retItem = new Int8Item((long)value);
            else if (type == typeof(float))
                retItem = new Float4Item((float)value);
            else if (type == typeof(double))
                retItem = new Float8Item((double)value);
            else
            {
                // Types not listed above, such as char, decimal or DateTime, are rejected.
                throw new SecsLibException("Unexpected type for Item-Creation '" + (type.Name) + "'");
            }

            return retItem;
        }

        public bool IsListItem()
        {
            // This is an exact type comparison, so subclasses of ListItem do not count as lists
            // here.
            return this.GetType() == typeof(ListItem);
        }

        public bool IsListItem(int len)
        {
            // len is compared with the number of direct sub items.
            return this.GetType() == typeof(ListItem) && (this as ListItem).Items.Count == len;
        }

        public bool IsAsciiItem()
        {
            return this.GetType() == typeof(AsciiItem);
        }

        public static Item CreateItem(string t, string val)
        {
            // Returns the first concrete item type whose descriptor equals t exactly
            // (case-sensitive) and that has a public string constructor. Returns null when none
            // matches.
            Assembly a = Assembly.GetExecutingAssembly();
            foreach (Type ty in a.GetTypes())
            {
                if (ty.IsSubclassOf(typeof(Item)) == true && ty.IsAbstract == false)
                {
                    object[] attributes = ty.GetCustomAttributes(typeof(ItemAttribute), true);
                    foreach (var item in attributes)
                    {
                        var fi = (ItemAttribute)item;
                        if (fi.TypeDescriptor == t)
                        {
                            ConstructorInfo ctor = ty.GetConstructor(new[] { typeof(string) });
                            if (ctor != null)
                            {
                                return (Item)ctor.Invoke(new object[] { val });
                            }
                        }
                    }
                }

            }
            return null;

        }

        public static ItemFormat ToItemFormat(string t)
        {
            // A throwaway instance built with "0" is used only to read its Format. An unknown
            // descriptor falls back to Ascii rather than failing.
            Assembly a = Assembly.GetExecutingAssembly();
            foreach (Type ty in a.GetTypes())
            {
                if (ty.IsSubclassOf(typeof(Item)) == true && ty.IsAbstract == false)
                {
                    object[] attributes = ty.GetCustomAttributes(typeof(ItemAttribute), true);
                    foreach (var item in attributes)
                    {
                        var fi = (ItemAttribute)item;
                        if (fi.TypeDescriptor == t)
                        {
                            ConstructorInfo ctor = ty.GetConstructor(new[] { typeof(string) });
                            if (ctor != null)
                            {
                                var i = (Item)ctor.Invoke(new object[] { "0" });
                                return i.Format;
                            }
                        }
                    }
                }
            }

            return ItemFormat.Ascii;
        }


        #region Helper methods

        /// <summary>
        /// Gets an indent string based on the level provided.
        /// </summary>
        /// <param name="level">The indent level.</param>
        /// <returns>A string representing the indent characters.</returns>
        protected virtual string GetIndentString(int level)
        {
            // Four spaces per level; level 2 gives eight spaces.
            return new string(' ', level * 4);
        }

        /// <summary>
        /// Writes the indent characters based on the indent level.
        /// </summary>
        /// <param name="sb">The Alraro.Talranix.SecsLib.Items.Item's string representation.</param>
        /// <param name="level">Indent level to use.</param>
        protected virtual void WriteIndent(StringBuilder sb, int level)
        {
            sb.Append(this.GetIndentString(level));
        }

        /// <summary>
        /// Writes the string start symbol.
        /// </summary>
        /// <param name="sb">The Alraro.Talranix.SecsLib.Items.Item's string representation.</param>
        /// <param name="level">Indent level to use.</param>
        /// <param name="id">Item name</param>
        /// <param name="includeLength">Add the length to the output.</param>
        protected virtual void WriteStart(StringBuilder sb, int level, string id, bool includeLength)
        {
            this.WriteIndent(sb, level);
            // The length argument is ignored by the short format. For example, a two-item list
            // gives "<L,2", while a U1 item gives "<U1".
            sb.Append(string.Format(includeLength ? "<{0},{1}" : "<{0}", id, this.Length));
        }

        /// <summary>
        /// Writes the string end symbol.
        /// </summary>
        /// <param name="sb">The Alraro.Talranix.SecsLib.Items.Item's string representation.</param>
        protected virtual void WriteEnd(StringBuilder sb)
        {
            // Each item ends its own line, so list children each start on a new line.
            sb.AppendLine(">");
        }

        /// <summary>
        /// Writes a string as Alraro.Talranix.SecsLib.Items.Item string representation including the item size. The provided value will be
        /// formated as a single value.
        /// </summary>
        /// <param name="sb">The Alraro.Talranix.SecsLib.Items.Item's string representation.</param>
        /// <param name="level">Indent level to use.</param>
        /// <param name="id">Item name</param>
        /// <param name="includeLength">Add the length to the output.</param>
        /// <param name="value">Value of the item.</param>
        protected virtual void WriteItem(StringBuilder sb, int level, string id, bool includeLength, string value)
        {
            this.WriteStart(sb, level, id, includeLength);
            sb.Append(string.Format(" {0}", value));
            this.WriteEnd(sb);
        }

        /// <summary>
        /// Writes an array as Alraro.Talranix.SecsLib.Items.Item string representation including the item size.
        /// </summary>
        /// <param name="sb">The Alraro.Talranix.SecsLib.Items.Item's string representation.</param>
        /// <param name="level">Indent level to use.</param>
        /// <param name="id">Item name</param>
        /// <param name="includeLength">Add the length to the output.</param>
        /// <param name="values">Array of Alraro.Talranix.SecsLib.Items.Item values.</param>
        protected virtual void WriteItemWithArray(StringBuilder sb, int level, string id, bool includeLength, Array values)
        {
            this.WriteStart(sb, level, id, includeLength);

            foreach (var item in values)
            {
                // Values are separated by single spaces, for example "<U1 5 6>".
                sb.Append(string.Format(" {0}", item));
            }

            this.WriteEnd(sb);
        }

        /// <summary>
        /// Writes the header to a binary stream.
        /// </summary>
        /// <param name="writer">Stream to write to.</param>
        private void WriteHeader(BinaryWriter writer)
        {
            // Picks the fewest length bytes that hold Length: one below 256, two below 65536,
            // three below 16777216.
            byte numberOfLengthBytes = 1;
            if (this.Length >= 16777216)
                numberOfLengthBytes = 4;
            else if (this.Length >= 65536)
                numberOfLengthBytes = 3;
            else if (this.Length >= 256)
                numberOfLengthBytes = 2;

            // The byte count is stored in two bits, so three is the maximum. Lengths of 16777216
            // or more are therefore rejected.
            if (numberOfLengthBytes > 3)
            {
                throw new SecsLibException("Item too long for creating item header. Item length does not fit in three length bytes.");
            }

            // Format takes the high six bits and the length-byte count the low two. This is the
            // inverse of the split done in Parse.
            byte item = (byte)(((byte)this.Format << 2) | numberOfLengthBytes);
            writer.Write(item);
            if (numberOfLengthBytes > 2)
            {
                // Length is below 16777216 here, so Length / 65536 fits in one byte. For example,
                // 70000 gives bytes 1, 17, 112.
                writer.Write((byte)(this.Length / 65536));
                writer.Write((byte)((this.Length / 256) % 256));
                writer.Write((byte)(this.Length % 256));
            }
            else if (numberOfLengthBytes > 1)
            {
                // For example, 300 gives bytes 1 and 44.
                writer.Write((byte)((this.Length / 256) % 256));
                writer.Write((byte)(this.Length % 256));
            }
            else
            {
                writer.Write((byte)((this.Length) % 256));
            }
        }

        #endregion
        public override string ToString()
        {
            // Every subclass must set _value, since this dereferences it; ListItem overrides this
            // method.
            return this._value.ToString();
        }

        #region Assertion Methods

        /// <summary>
        /// Asserts that the current item is of a certain type.
        /// </summary>
        /// <typeparam name="T">The target <see cref="IItem"/> type.</typeparam>
        /// <returns>The current item.</returns>
        /// <exception cref="ItemAssertionException">Thrown when the current item is not of type <typeparamref name="T"/>.</exception>
        public T AssertType<T>() where T : IItem
        {
            // Check if type matches
            if (!(this is T))
            {
                throw new ItemAssertionException($"Item is not of required type {typeof(T)}.");
            }

            // A direct cast from Item to a type parameter is not allowed, so the cast goes through
            // object.
            return (T)(object)this;
        }

        /// <summary>
        /// Asserts that the current item is of a type <see cref="ListItem"/>.
        /// </summary>
        /// <returns>The current item cast to <see cref="ListItem"/>.</returns>
        /// <exception cref="ItemAssertionException">Thrown when the current item is not of type <see cref="ListItem"/>.</exception>
        public ListItem AssertList()
        {
            return AssertType<ListItem>();
        }

        /// <summary>
        /// Asserts that the current item is of a type <see cref="ListItem"/> and has a certain length.
        /// </summary>
        /// <param name="length">The required length.</param>
        /// <returns>The current item cast to <see cref="ListItem"/>.</returns>
        /// <exception cref="ItemAssertionException">Thrown when the current item is not of type <see cref="ListItem"/> or does not have length <paramref name="length"/>.</exception>
        public ListItem AssertList(int length)
        {
            ListItem item = AssertList();

            // For a ListItem, Length is the number of children, so this checks the child count.
            return (ListItem)item.AssertLength(length);
        }

        /// <summary>
        /// Asserts that the current item has a certain length.
        /// </summary>
        /// <param name="length">The required length.</param>
        /// <returns>The current item.</returns>
        /// <exception cref="ItemAssertionException">Thrown when the length of the current item's value is not <paramref name="length"/>.</exception>
        public Item AssertLength(int length)
        {
            // Length comes from the subclass: the sub-item count for lists and the byte count for
            // UInt1 items.
            if (this.Length != length)
            {
                throw new ItemAssertionException($"Item is not of required length of {length}.");
            }

            return this;
        }

        /// <summary>
        /// Asserts that the current item's length is greater than or equal to a certain length.
        /// </summary>
        /// <param name="minLength">The required minimum length.</param>
        /// <returns>The current item.</returns>
        /// <exception cref="ItemAssertionException">Thrown when the length of the current item's value is less than <paramref name="minLength"/>.</exception>
        public Item AssertMinimumLength(int minLength)
        {
            if (this.Length < minLength)
            {
                throw new ItemAssertionException($"Item does not have required minimum length of {minLength}.");
            }

            return this;
        }

        /// <summary>
        /// Asserts that the current item's length is less than or equal to a certain length.
        /// </summary>
        /// <param name="maxLength">The required maximum length.</param>
        /// <returns>The current item.</returns>
        /// <exception cref="ItemAssertionException">Thrown when the length of the current item's value is greater than <paramref name="maxLength"/>.</exception>
        public Item AssertMaximumLength(int maxLength)
        {
            if (this.Length > maxLength)
            {
                throw new ItemAssertionException($"Item length exceeds maximum length of {maxLength}.");
            }

            return this;
        }

        #endregion
    }

    /// <summary>
    /// Represents Item item attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class ItemAttribute : Attribute
    {
        /// <summary>
        /// Secs2-II Type Descriptor
        /// </summary>
        public string TypeDescriptor { get; set; }
    }
}
