/*
 * Builds an individual report reply as a flat list of current variable values, one for each
 * variable of the given report and in report order, read from the shared equipment configuration
 * when Create runs. VariableDataItems yields those items back one at a time. The direction is
 * chosen by the IsHost setting.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 20, Mnemonic = "IRD", Direction = MessageAllowedDirection.EquipmentToHostOnly, HeaderOnly = false)]
    public sealed class IndividualReportData : DataCollectionMessage
    {
        internal IndividualReportData(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        /// <summary>
        /// Adds no checks beyond those of the base class.
        /// </summary>
        protected override void PerformAssertion()
        {
            base.PerformAssertion();
        }

        public static IndividualReportData Create(EventReport report)
        {
            var li = new ListItem();

            // Only values are written, without IDs, so a reader must know the report's variable
            // order to match them. A report with no variables produces an empty list.
            foreach (Item v in report.Variables)
            {
                li.AddItem(EquipmentConfiguration.Instance.VariableCollection.GetVariableValue(v));
            }

            return new IndividualReportData(li, Common.Properties.Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        public IEnumerable<Item> VariableDataItems
        {
            get
            {
                // Iteration is deferred, so the ListItem cast runs on the first MoveNext, not when
                // the property is read.
                foreach (Item item in ((ListItem) Item).Items)
                {
                    yield return item;
                }
            }
        }
    }
}
