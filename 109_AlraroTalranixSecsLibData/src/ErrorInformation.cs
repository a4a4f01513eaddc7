/*
 * Converts error records into a SECS list item. Each ErrorItem becomes a two-element list of a
 * four-byte unsigned code and an ASCII text. ErrorCollection gathers those lists into one outer
 * list, in collection order.
 */
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data
{
    public class ErrorCollection : List<ErrorItem>
    {
        public ErrorCollection() { }

        public ErrorCollection(IEnumerable<ErrorItem> collection) : base(collection) { }

        public ListItem ToListItem()
        {
            // An empty collection yields an empty list, not null.
            ListItem retValue = new ListItem();
            foreach (ErrorItem error in this)
            {
                retValue.AddItem(error.ToItem());
            }
            return retValue;
        }
    }
    public class ErrorItem
    {
        public ErrorCode ErrCode { get; private set; }
        public string ErrText { get; private set; }

        public ErrorItem(ErrorCode errcode, string errtext)
        {
            ErrCode = errcode;
            ErrText = errtext;
        }

        public Item ToItem()
        {
            return new ListItem(new Item[] { new UInt4Item((uint)ErrCode), new AsciiItem(ErrText) });
        }
    }
}
