/*
 * Builds the equipment's reply to a selected status request from current values in
 * EquipmentConfiguration.Instance.VariableCollection. An empty request selects every status
 * variable. Otherwise each requested identifier yields one reply entry in request order, with a
 * placeholder for unknown identifiers. Sv reads the entries back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [System.Serializable()]
    [Metadata(F = 0x04,
        Mnemonic = "SSD",
        Direction = MessageAllowedDirection.EquipmentToHostOnly)]
    public sealed class SelectedEquipmentStatusDataMessage : EquipmentStatusMessage
    {
        #region Construct/Destruct

        internal SelectedEquipmentStatusDataMessage(Alraro.Talranix.SecsLib.Items.Item item, MessageDirection direction)
            : base(item, direction)
        {
        }
        #endregion

        public static SelectedEquipmentStatusDataMessage Create(SelectedEquipmentStatusRequestMessage m)
        {
            List<Item> svs = new List<Item>();
            ListItem l = (ListItem)m.Item;
            // An empty request list means all status variables: only entries classified as
            // StatusVariable are taken, in the collection's enumeration order.
            if (l.Items.Count == 0)
            {
                foreach (var item in EquipmentConfiguration.Instance.VariableCollection.Values)
                {
                    if (item.Classification == VariableType.StatusVariable)
                    {
                        svs.Add(item.Value); //reply with current value
                    }
                }
            }
            else
            {
                foreach (Item item in l.Items)
                {
                    VariableItem sv = EquipmentConfiguration.Instance.VariableCollection.GetVariable(item);
                    if (sv != null)
                    {
                        svs.Add(sv.Value); //reply with current value
                    }
                    else
                    {
                        // Unknown identifiers still get an entry, which keeps positions aligned
                        // with the request. For requested ids 1 and 99 where only 1 is known, the
                        // reply is the value of 1 followed by this placeholder.
                        svs.Add(new ListItem(""));
                    }
                }
            }
            Item svdItem = null;
            // If nothing was collected, as with an empty request and no status variables, the body
            // falls back to the same ListItem("") form.
            if (svs.Count == 0)
            {
                //return empty list
                svdItem = new ListItem("");
            }
            else
            {
                svdItem = new ListItem(svs.ToArray());
            }
            // Direction is fixed to EquipmentToHost regardless of Settings.Default.IsHost.
            return new SelectedEquipmentStatusDataMessage(svdItem, MessageDirection.EquipmentToHost);
        }

        public IEnumerable<Item> Sv
        {
            get
            {
                // The iterator runs lazily, so the body is cast to ListItem only when enumeration
                // starts.
                foreach (var item in ((ListItem)Item).Items)
                {
                    yield return item;
                }
            }
        }
    }
}
