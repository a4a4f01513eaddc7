/*
 * Wraps the establish-communications request, whose body depends on the sender: an empty list from
 * the host, or a list of model name and software revision from equipment. The two Create overloads
 * build each form. PerformAssertion checks the shape that matches IsFromHost, and the properties
 * read the strings only for the equipment form.
 */
using System;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [System.Serializable()]
    [Metadata(
        F = 0x0D,
        Mnemonic = "CR",
        ReplyOption = MessageReplyOption.Required)]
    public sealed class EstablishCommunicationsRequestMessage : EquipmentStatusMessage
    {

        #region Construct/Destruct

        internal EstablishCommunicationsRequestMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }
        #endregion

        #region Assertion Methods

        /// <summary>
        /// From Host     : Empty Body
        /// From Equipment: L {
        ///								&lt;A MDLN&gt;
        ///								&lt;A SOFTREV&gt;
        ///                  }
        /// </summary>
        protected override void PerformAssertion()
        {
            base.PerformAssertion();

            // This branch uses the same IsFromHost test as the properties. Host messages must hold
            // a zero-entry list, and equipment messages must hold exactly two ASCII entries, each
            // no longer than 20.
            if (IsFromHost)
            {
                //From Host     : Empty Body
                AssertItem()
                    .AssertList(0);
            }
            else
            {
                //From Equipment: L {
                //								&lt;A MDLN&gt;
                //								&lt;A SOFTREV&gt;
                //                  }
                var list = AssertItem()
                    .AssertList(2);

                ((AsciiItem)list[0].AssertType<AsciiItem>())
                    .AssertMaximumLength(20);

                ((AsciiItem)list[1].AssertType<AsciiItem>())
                    .AssertMaximumLength(20);
            }
        }
        #endregion

        #region Creation methods

        public static EstablishCommunicationsRequestMessage Create()
        {
            // Host form: an empty ListItem with a fixed HostToEquipment direction, the shape the
            // empty-body branch of PerformAssertion expects.
            return new EstablishCommunicationsRequestMessage(new ListItem(), MessageDirection.HostToEquipment);
        }

        public static EstablishCommunicationsRequestMessage Create(string mdln, string softrev)
        {
            ListItem item =
                new ListItem(
                            new AsciiItem(mdln),
                            new AsciiItem(softrev)
                            );

            // Direction comes from Settings.Default.IsHost rather than being fixed, so this
            // overload serves either role.
            return new EstablishCommunicationsRequestMessage(item, Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);

        }
        #endregion

        #region Properties

        /// <summary>
        /// Model Number 20 char
        /// </summary>
        public string Mdln
        {
            // Returns null for host messages, whose body is asserted to have no entries; otherwise
            // returns entry 0 of the list.
            get { return IsFromHost ? null : ((AsciiItem)((ListItem)Item)[0]).Value; }
        }
        /// <summary>
        /// Software Revision Number 20 char
        /// </summary>
        public string Softref
        {
            // Uses the same rule as Mdln but reads entry 1.
            get { return IsFromHost ? null : ((AsciiItem)((ListItem)Item)[1]).Value; }
        }

        #endregion

    }
}
