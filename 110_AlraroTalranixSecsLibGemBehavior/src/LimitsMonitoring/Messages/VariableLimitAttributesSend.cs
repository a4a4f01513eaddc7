/*
 * Builds and reads S2F48 (VLAS), the reply listing each requested variable's limit attributes.
 * Create writes one L,2 {VID, attributes} per LimitAttribute, in input order. The attributes part
 * is L,0 when limits are not supported and otherwise L,4 {units, min, max, limit list}. Vlas reads
 * the entries back but leaves the attributes part undecoded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring.Messages
{
 [Serializable, Metadata(F = 48, Mnemonic = "VLAS", Direction = MessageAllowedDirection.HostToEquipment)]
    public sealed class VariableLimitAttributesSend: EquipmentControlAndDiagnosticsMessage
    {
        internal VariableLimitAttributesSend(Item item, MessageDirection direction)
            : base(item, direction)
        {
            //empty
        }

        protected override void PerformAssertion()
        {
            base.PerformAssertion();
        }

        public static VariableLimitAttributesSend Create(List<LimitAttribute> attributes)
        {
            List<Item> itemList = new List<Items.Item>();
            ListItem limits = null;
            foreach (var attribute in attributes)
            {
                List<Item> limitItems = new List<Item>();
                foreach (var limit in attribute.Limits)
                {
                    // Each limit becomes L,3 {LIMITID, upper, lower}, the same upper-before-lower
                    // order that S2F45 parsing expects.
                    limitItems.Add(new ListItem(new BinaryItem(new byte[] { limit.LimitId }), limit.UpperBoundary, limit.LowerBoundary));
                }
                // The limit entries are built for every attribute but used only when
                // LimitSupported is true.
                if (!attribute.LimitSupported)
                {
                    limits = new ListItem();
                }
                else if (attribute.LimitSupported)
                {
                    limits = new ListItem(new AsciiItem(attribute.Units), attribute.LimitMin, attribute.LimitMax, new ListItem(limitItems.ToArray()));
                }
                itemList.Add(new ListItem(new UInt4Item(attribute.VID), limits));
            }
            return new VariableLimitAttributesSend(new ListItem(itemList.ToArray()),
                                                                 Alraro.Talranix.SecsLib.Common.Properties.Settings.Default.IsHost ? MessageDirection.Primary : MessageDirection.Secondary);
        }


        /// <summary>
        /// Rebuilt on each get. ListOfItems holds the entry's second element as a single item, e.g.
        /// the whole L,4 or the empty list.
        /// </summary>
        public List<VariableLimitAttribute> Vlas
        {
            get
            {
                List<VariableLimitAttribute> vlas = new List<VariableLimitAttribute>();
                foreach (ListItem item in ((ListItem) Item).Items)
                {
                    VariableLimitAttribute vla = new VariableLimitAttribute();
                    vla.Vid = (INumericItem) item.Items[0];
                    vla.ListOfItems.Add(item.Items[1]);
                    vlas.Add(vla);
                }
                return vlas;
            }
        }
    }
}
