/*
 * Defines the selected status request from host to equipment: a list of numeric status variable
 * identifiers. Create fills the list from a sequence, and Svid reads it back.
 * SelectedEquipmentStatusDataMessage.Create builds the reply from this message.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    /// <summary>
    /// [S1F3] Selected Equipment Status Request
    /// </summary>
    [System.Serializable()]
    [Metadata(F = 0x03,
        Mnemonic = "SSR",
        Direction = MessageAllowedDirection.HostToEquipmentOnly,
        ReplyOption = MessageReplyOption.Required)]
    public sealed class SelectedEquipmentStatusRequestMessage : EquipmentStatusMessage
    {
        #region Construct/Destruct
        internal SelectedEquipmentStatusRequestMessage(Alraro.Talranix.SecsLib.Items.Item item, MessageDirection direction)
            : base(item, direction)
        {
        } 
        #endregion

        #region Assertion Methods
        /// <summary>
		/// L {
		///		&lt;SVID1,2,3,...n&gt;
		/// }
        /// </summary>
        protected override void PerformAssertion()
        {
            // Only the base checks run; the list shape described above is not checked here.
            base.PerformAssertion();

            //Host only
        }
        #endregion

        #region Creation Methods
        public static SelectedEquipmentStatusRequestMessage Create(IEnumerable<INumericItem> svids)
        {
            // Identifiers are added in enumeration order. An empty sequence leaves an empty list,
            // which the reply builder treats as a request for every status variable.
            ListItem list = new ListItem();
            foreach (var item in svids)
                list.AddItem(item);

            return new SelectedEquipmentStatusRequestMessage(list, Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        #endregion

        #region Properties
        public IEnumerable<INumericItem> Svid
        {
            get
            {
                // Each entry is cast to INumericItem during enumeration, so a non-numeric entry
                // throws only when the iteration reaches it.
                foreach (var item in ((ListItem)Item).Items)
                {
                    yield return (INumericItem)item;
                }
            }
        } 
        #endregion

    }
}
