using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Items
{
    /// <summary>
    /// Alraro.Talranix.SecsLib.Items.Item for storing a List.
    /// </summary>
    [Serializable]
    [ItemAttribute(TypeDescriptor = "L")]
    public class ListItem : Item, IEnumerable<Item>
    {
        /// <summary>
        /// Outside code reaches this list only through the read-only Items view and the AddItem,
        /// RemoveItem and SetItemValue methods.
        /// </summary>
        private List<Item> items = new List<Item>();

        /// <summary>
        /// Gets the value of the item as internal type list.
        /// </summary>
        protected List<Item> ItemsInternal
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// Gets the sub items of this list item.
        /// </summary>
        public IList<Item> Items
        {
            get
            {
                // AsReadOnly wraps the live list, so later additions show through. Writing through
                // the wrapper throws NotSupportedException.
                return this.items.AsReadOnly();
            }
        }

        /// <summary>
        /// Returns the sub item at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The sub item in the list at the specified index.</returns>
        public Item this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException for an index outside 0 to Length - 1.
                return this.items[index];
            }
        }

        /// <summary>
        /// Gets the Alraro.Talranix.SecsLib.Items.Item's Alraro.Talranix.SecsLib.Items.ItemFormat
        /// </summary>
        public override ItemFormat Format
        {
            get
            {
                return ItemFormat.List;
            }
        }

        /// <summary>
        /// Gets the number of sub items.
        /// </summary>
        public override int Length
        {
            get
            {
                // Counts direct children only, not bytes or nested items; this is the value
                // written to the header.
                return this.items.Count;
            }
        }

        /// <summary>
        /// Returns the fixed text "ListItem".
        /// </summary>
        public override string ToString()
        {
            return "ListItem";
        }

        public void AddItem(Item item)
        {
            this.items.Add(item);
        }

        /// <summary>
        /// Adds an item given through one of its interfaces (INumericItem, INumericOrAsciiItem);
        /// every IItem is an Item.
        /// </summary>
        public void AddItem(IItem item)
        {
            this.items.Add((Item)item);
        }

        public void RemoveItem(Item item)
        {
            // List.Remove matches by Equals and removes only the first match. With value-equal
            // items such as UInt1Item, an equal but different instance may be removed; nothing
            // happens if there is no match.
            this.items.Remove(item);
        }

        /// <summary>
        /// Gets the Alraro.Talranix.SecsLib.Items.Item's string representation.
        /// </summary>
        /// <param name="sb">The Alraro.Talranix.SecsLib.Items.Item's string representation.</param>
        /// <param name="indentLevel">The indent level used to indent the Alraro.Talranix.SecsLib.Items.Item's string representation.</param>
        internal override void GetStringRepresentation(StringBuilder sb, int indentLevel)
        {
            // For two children the output is "<L,2" on its own line, each child one level deeper,
            // then ">" at the list's own indent.
            this.WriteStart(sb, indentLevel, "L", true);
            sb.AppendLine();

            foreach (Item item in this.items)
            {
                item.GetStringRepresentation(sb, indentLevel + 1);
            }

            this.WriteIndent(sb, indentLevel);
            this.WriteEnd(sb);
        }

        /// <summary>
        /// Writes the actual Alraro.Talranix.SecsLib.Items.Item's data structure to binary.
        /// </summary>
        /// <param name="writer">The current writers instance.</param>
        internal override void WriteContent(BinaryWriter writer)
        {
            foreach (Item item in this.items)
            {
                // Each child writes its full header plus content, so nesting is encoded
                // recursively.
                writer.Write(item.ToBinary());
            }
        }

        /// <summary>
        /// Initializes a new instance of the ListItem class.
        /// </summary>
        public ListItem()
        {
        }

        /// <summary>
        /// Initializes a new, empty instance of the ListItem class. The string is ignored.
        /// </summary>
        /// <param name="s">Ignored.</param>
        public ListItem(string s)
        {

        }

        public ListItem(Dictionary<string, Item> itemList)
        {
            foreach (var pair in itemList)
            {
                // Each pair becomes a two-element list of an Ascii key and the value, in the
                // dictionary's enumeration order.
                this.items.Add(new ListItem(
                    new AsciiItem(pair.Key),
                    pair.Value
                ));
            }
        }

        /// <summary>
        /// Initializes a new instance of the ListItem class.
        /// </summary>
        /// <param name="items">The sub items to use.</param>
        public ListItem(params Item[] items)
        {
            // A null array yields an empty list, whereas the IEnumerable constructor throws on
            // null.
            if (items != null)
            {
                this.items.AddRange(items);
            }
        }

        /// <summary>
        /// Initializes a new instance of the ListItem class. Like ListItem(string), the string
        /// (the list format setting) is ignored.
        /// </summary>
        /// <param name="s">Ignored.</param>
        /// <param name="items">The sub items to use.</param>
        public ListItem(string s, params Item[] items)
            : this(items)
        {
        }

        public ListItem(string tp, int count)
        {
            // Each slot gets an item built from descriptor tp with "0". An unknown descriptor adds
            // null entries, and a count of zero or less gives an empty list.
            for (int i = 0; i < count; i++)
            {
                this.items.Add(CreateItem(tp, "0"));
            }
        }

        /// <summary>
        /// Initializes a new instance of the ListItem class.
        /// </summary>
        /// <param name="items">The sub items to use.</param>
        public ListItem(IEnumerable<Item> items)
        {
            if (items == null)
            {
                throw new ArgumentException("Items must not be null.", "items");
            }

            this.items.AddRange(items);
        }

        public void SetItemValue(int idx, Item value)
        {
            // An index at or past Count is ignored silently; a negative index throws from List.
            if (idx < this.items.Count)
                this.items[idx] = value;
        }

        /// <summary>
        /// Initializes a new instance of the ListItem class.
        /// </summary>
        /// <param name="length">The number of sub items.</param>
        /// <param name="reader">Reader to create the sub items from.</param>
        internal ListItem(int length, BinaryReader reader)
        {
            // length is the number of sub items here. Each Parse call consumes one complete child,
            // including its own nested items.
            for (int i = 0; i < length; i++)
            {
                this.items.Add(Parse(reader));
            }
        }

        /// <summary>
        /// Asserts that all items in this ListItem instance are of a certain type.
        /// </summary>
        /// <typeparam name="T">The target IItem type.</typeparam>
        /// <returns>The current ListItem instance.</returns>
        public ListItem AssertTypeOfAllItemsInList<T>() where T : IItem
        {
            foreach (Item i in this.items)
            {
                // Stops at the first mismatching item with an ItemAssertionException.
                i.AssertType<T>();
            }

            return this;
        }

        #region IEnumerable

        public IEnumerator<Item> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion IEnumerable
    }

    /// <summary>
    /// Provides extension to convert list item to target item.
    /// </summary>
    public static class ListItemExtension
    {
        public static List<T> ToList<T>(this ListItem listItem) where T : IItem
        {
            List<T> ret = new List<T>();

            // As the current object is IEnumerable over items, we can iterate over this ...
            using (IEnumerator<IItem> enumerator = listItem.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // Throws InvalidCastException on the first item that is not a T.
                    ret.Add((T)enumerator.Current);
                }
            }

            return ret;
        }
    }
}
