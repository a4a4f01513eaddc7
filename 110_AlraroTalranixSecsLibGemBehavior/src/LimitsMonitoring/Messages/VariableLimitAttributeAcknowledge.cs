/*
 * Builds and reads S2F46 (VLAA), the reply to a limit definition. Create(ack) yields L,2 {VLAACK,
 * L,0}. Create(ack, errors) fills the second list with one L,3 {VID, LVACK, L,0 or L,2 {LIMITID,
 * LIMITACK}} per error. Vlaack and InvalidParameters read the same layout back. Both factories
 * mark the message Primary when the settings say this side is the host, and Secondary otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Data;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring.Messages
{
    [Serializable, Metadata(F = 46, Mnemonic = "VLAA", Direction = MessageAllowedDirection.HostToEquipment)]
    public sealed class VariableLimitAttributeAcknowledge : EquipmentControlAndDiagnosticsMessage
    {
        internal VariableLimitAttributeAcknowledge(Item item, MessageDirection direction)
            : base(item, direction)
        {
            //empty
        }

        protected override void PerformAssertion()
        {
            base.PerformAssertion();
        }

        /// <summary>
        /// LimitsMonitoring uses this form whenever there are no per-VID errors, including the
        /// reply to a malformed definition.
        /// </summary>
        public static VariableLimitAttributeAcknowledge Create(VariableLimitAttributeAcknowledgeCode vlaack)
        {
            return new VariableLimitAttributeAcknowledge(new ListItem(new BinaryItem(new byte[] { (byte)vlaack }),
                                                                 new ListItem()),
                                                                 Alraro.Talranix.SecsLib.Common.Properties.Settings.Default.IsHost ? MessageDirection.Primary : MessageDirection.Secondary);
        }

        /// <summary>
        /// e.g. VID 5 with LimitValueError and an upper-bound failure on LID 2 becomes L,3 {U4 5, B
        /// LimitValueError, L,2 {B 2, B UpperBoundViolation}}, each code written as one byte.
        /// </summary>
        public static VariableLimitAttributeAcknowledge Create(VariableLimitAttributeAcknowledgeCode vlaack, List<LimitsMonitoringError> errors)
        {
            List<Item> itemList = new List<Items.Item>();
            itemList.Add(new BinaryItem(new byte[] { (byte)vlaack }));

            List<Item> errList = new List<Item>();
            foreach (var error in errors)
            {
                List<Item> tmpItemList = new List<Items.Item>();
                tmpItemList.Add(new UInt4Item(error.VID));
                tmpItemList.Add(new BinaryItem(new byte[] { (byte)error.LimitErrorReason }));
                // Errors without a limit-level reason, such as an undefined VID, get an empty list
                // as third element, so every entry has three elements.
                if (error.VariableErrorReason != null)
                {
                    tmpItemList.Add(new ListItem(
                                    new BinaryItem(new byte[] {error.VariableErrorReason.Value.Key}),
                                    new BinaryItem(new byte[] {(byte) error.VariableErrorReason.Value.Value})
                                    ));
                }
                else
                {
                    tmpItemList.Add(new ListItem());
                }

                errList.Add(new ListItem(tmpItemList.ToArray()));
            }

            itemList.Add(new ListItem(errList.ToArray()));
            
            return new VariableLimitAttributeAcknowledge(new ListItem(itemList.ToArray()),
                                                                 Alraro.Talranix.SecsLib.Common.Properties.Settings.Default.IsHost ? MessageDirection.Primary : MessageDirection.Secondary);
        }

        public BinaryItem Vlaack
        {
            get
            {
                // Assumes the message item is a list whose first element is a binary item; any
                // other shape makes the cast throw InvalidCastException.
                return (BinaryItem)((ListItem)Item).Items[0];
            }
        }

        public List<InvalidParameter> InvalidParameters
        {
            get
            {
                List<InvalidParameter> invParams = new List<InvalidParameter>();
                // Each entry is expected as L,3 whose third element is a list of L,2 pairs, and
                // any other shape throws InvalidCastException. The list is rebuilt on every get.
                foreach (ListItem invPar in  (ListItem)((ListItem)Item).Items[1])
                {
                    InvalidParameter invParam = new InvalidParameter();
                    invParam.Vid = (INumericItem)((ListItem)invPar).Items[0];
                    invParam.Lvack = (BinaryItem)((ListItem) invPar).Items[1];
                    foreach (ListItem limVaAck in (ListItem)((ListItem) invPar).Items[2])
                    {
                        invParam.LimitDictionary.Add((BinaryItem)((ListItem)limVaAck).Items[0], (BinaryItem)((ListItem)limVaAck).Items[1]);
                    }
                    invParams.Add(invParam);
                }
                return invParams;
            }
        }
}
}
