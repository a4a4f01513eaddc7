/*
 * Defines the status variable namelist request from host to equipment, a message that requires a
 * reply. Its body is a list of numeric identifiers that Create fills in order.
 */
using System;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;
using System.Collections.Generic;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [System.Serializable()]
    [Metadata(
        F = 0x0B,
        Mnemonic = "SVNR",
        Direction = MessageAllowedDirection.HostToEquipmentOnly,
        ReplyOption=MessageReplyOption.Required)]
    public sealed class StatusVariableNamelistRequest : EquipmentStatusMessage
    {
        #region Construct/Destruct

        /// <summary>
        /// The constructor is internal, so callers outside this assembly get instances through
        /// Create.
        /// </summary>
        internal StatusVariableNamelistRequest(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        #endregion

        #region Assertion Methods

        protected override void PerformAssertion()
        {
            // Adds no checks beyond the base class.
            base.PerformAssertion();

            //Host Only
        }
        #endregion

        #region Creation methods

        public static StatusVariableNamelistRequest Create(IEnumerable<INumericItem> svids)
        {
            // Adds one list entry per identifier, in enumeration order; an empty sequence gives an
            // empty list.
            ListItem list = new ListItem();
            foreach (var item in svids)
                list.AddItem(item);

            // Direction is HostToEquipment when Settings.Default.IsHost is true and
            // EquipmentToHost otherwise.
            return new StatusVariableNamelistRequest(list, Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);

        }
        #endregion

        #region Properties

        /// <summary>
        /// Status Variable Identifier Null = no SVID supplied
        /// </summary>
        public List<INumericItem> SvID { get { return ((ListItem)Item).ToList<INumericItem>(); } }
        #endregion

    }
}
