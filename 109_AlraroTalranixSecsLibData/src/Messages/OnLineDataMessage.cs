/*
 * Stream 1, function 2 message carrying a two-element ASCII list of model name and software
 * revision. Create takes its direction from the IsHost setting. The parameterless Create sends two
 * empty strings. No header-only flag is set, so construction does not check the item.
 */
using System;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 2, Mnemonic = "D")]
    public sealed class OnLineDataMessage : EquipmentStatusMessage
    {
        internal OnLineDataMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {}

        protected override void PerformAssertion()
        {
            base.PerformAssertion();
        }

        public static OnLineDataMessage Create(string mdln, string softrev)
        {
            return new OnLineDataMessage( new ListItem(new Item[] { new AsciiItem(mdln), new AsciiItem(softrev) }), 
                                          Common.Properties.Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        public static OnLineDataMessage Create()
        {
            return OnLineDataMessage.Create(string.Empty, string.Empty);
        }


        public string Mdln
        {
            // Returns null for host-sent messages. Otherwise it casts the item and its first
            // element, so an item of another shape throws.
            get { return IsFromHost ? null : ((AsciiItem)((ListItem)Item)[0]).Value; }
        }

        public string Softref
        {
            get { return IsFromHost ? null : ((AsciiItem)((ListItem)Item)[1]).Value; }
        }
    }
}
