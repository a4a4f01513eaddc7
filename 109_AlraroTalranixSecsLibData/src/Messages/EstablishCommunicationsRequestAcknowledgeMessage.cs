/*
 * Wraps the acknowledge reply to an establish-communications request: a two-entry list of a
 * one-byte acknowledge code and a nested list of model name and software revision. Create builds
 * that shape, PerformAssertion checks its outer parts, and the two properties read the nested
 * strings back.
 */
using System;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [System.Serializable()]
    [Metadata(
        F = 0x0E,
        Mnemonic = "CRA")]
    public sealed class EstablishCommunicationsRequestAcknowledgeMessage : EquipmentStatusMessage
    {
        #region Construct/Destruct

        internal EstablishCommunicationsRequestAcknowledgeMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }
        #endregion

        #region Assertion Methods
        protected override void PerformAssertion()
        {
            // Base checks run first; then the body must be a two-entry list whose first entry is a
            // binary item of exactly one byte.
            base.PerformAssertion();
            ((BinaryItem)AssertItem().AssertList(2)[0].AssertType<BinaryItem>())
                .AssertLength(1);
        }
        #endregion

        #region Creation methods

        public static EstablishCommunicationsRequestAcknowledgeMessage Create(byte commack, string mdln, string softrev)
        {
            ListItem item =
                new ListItem(
                            new BinaryItem(new byte[] { commack }),
                            new ListItem(
                                         new AsciiItem(mdln),
                                         new AsciiItem(softrev)
                                         )
                            );

            // Direction follows the configured role: HostToEquipment when Settings.Default.IsHost
            // is true, otherwise EquipmentToHost.
            return new EstablishCommunicationsRequestAcknowledgeMessage(item, Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);

        }

        public static EstablishCommunicationsRequestAcknowledgeMessage Create(byte commack)
        {
            // Both strings are empty, so the nested list still has its two entries.
            return Create(commack, string.Empty, string.Empty);
        }
        #endregion

        #region Properties

        public string Mdln
        {
            // Null for host messages; otherwise takes body entry 1, the nested list, and reads its
            // entry 0. Softref reads entry 1 the same way.
            get { return IsFromHost ? null : ((AsciiItem)((ListItem)((ListItem)Item)[1])[0]).Value; }
        }
        public string Softref
        {
            get { return IsFromHost ? null : ((AsciiItem)((ListItem)((ListItem)Item)[1])[1]).Value; }
        }

        #endregion

    }
}
