/*
 * Builds and reads an inquiry whose body is the two-element list [data ID, data length]; it needs
 * a reply and is allowed only from host to equipment. Create fixes that order and takes the
 * direction from the host setting. Dataid and Datalength read indexes 0 and 1 back.
 */
using System;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Common.Properties;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 0x27, Mnemonic = "DMBI", Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required)]
    public sealed class MultiBlockInquireMessage : EquipmentControlAndDiagnosticsMessage
    {
        #region Constructor

        internal MultiBlockInquireMessage(Item item, MessageDirection direction)
            : base(item, direction)
        { }

        #endregion
        #region Performance Assertions

        protected override void PerformAssertion()
        {
            base.PerformAssertion();
        }

        #endregion 
        #region Factory Method

        /// <summary>
        /// The data ID may be numeric or ASCII, while the length must be numeric. Both are cast to
        /// Item so they can be added to the list.
        /// </summary>
        public static MultiBlockInquireMessage Create(INumericOrAsciiItem dataid, INumericItem datalength)
        {
            ListItem item = new ListItem();
            item.AddItem((Item)dataid);
            item.AddItem((Item)datalength);

            return new MultiBlockInquireMessage(item, (Settings.Default.IsHost) ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }
        #endregion
        #region Message Body Data Properties

        public INumericOrAsciiItem Dataid
        {
            get { return ((INumericOrAsciiItem)((ListItem)Item).Items[0]); }
        }

        public INumericItem Datalength
        {
            // Reads the second item itself.
            get { return (INumericItem)((ListItem)Item).Items[1]; }
        }

        #endregion
    }
}
