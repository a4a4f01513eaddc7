/*
 * Builds and reads the reply to a status variable namelist request: an outer list with one
 * three-entry list per variable, holding identifier, name and units. Create writes that shape from
 * StatusVariable objects. Svnrr turns it back into StatusVariableNameListItem objects by reading
 * the same three positions.
 */
using System;
using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Common.Properties;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Data.Messages.MessageDatasets;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [System.Serializable()]
    [Metadata(
        F = 0x0C,
        Mnemonic = "SVNRR",
        Direction = MessageAllowedDirection.EquipmentToHostOnly)]
    public sealed class StatusVariableNamelistReply : EquipmentStatusMessage
    {
        #region Construct/Destruct

        internal StatusVariableNamelistReply(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        #endregion

        #region Creation methods

        public static StatusVariableNamelistReply Create(IEnumerable<StatusVariable> svnrrList)
        {
            ListItem l = new ListItem();
            foreach (var item in svnrrList)
            {
                // The entry order 0 identifier, 1 name, 2 units must match what Svnrr reads. The
                // VId item is added as given, without wrapping.
                ListItem vItem = new ListItem();
                vItem.AddItem(item.VId);
                vItem.AddItem(new AsciiItem(item.Name));
                vItem.AddItem(new AsciiItem(item.Unit));
                l.AddItem(vItem);
            }

            // Direction follows Settings.Default.IsHost.
            return new StatusVariableNamelistReply(l, Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);

        }
        #endregion

        #region Properties

        /// <summary>
        ///  External List: List of StatusVariableNameListItem
        /// </summary>
        public List<StatusVariableNameListItem> Svnrr
        {
            get
            {
                // A new list is built on every get, so adding or removing entries in it does not
                // change the message body.
                List<StatusVariableNameListItem> output = new List<StatusVariableNameListItem>();
                // The foreach casts every outer entry to ListItem, so a non-list entry throws
                // InvalidCastException.
                foreach (ListItem item in (ListItem)Item)
                {
                    StatusVariableNameListItem t = new StatusVariableNameListItem();
                    t.Svid = (INumericItem)item[0];
                    t.Svname = ((AsciiItem)item[1]).Value;
                    t.Units = ((AsciiItem)item[2]).Value;
                    output.Add(t);
                }
                return output;
            }

        }
        #endregion

    }
}
