/*
 * Builds and reads a reply listing equipment constants, each as a six-element list: ID, name,
 * minimum, maximum, default and units. Create flattens a sequence of constant groups into one list
 * and writes a placeholder entry for each null constant. EquipmentConstantNameList reads each
 * six-element list back into an EquipmentConstantNamelistItem by position. The order the factory
 * writes and the indexes the reader uses must stay in step.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Data.Messages.MessageDatasets;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Common.Properties;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 0x1E, Mnemonic = "ECN", Direction = MessageAllowedDirection.EquipmentToHostOnly, HeaderOnly = false)]
    public sealed class EquipmentConstantNamelistMessage : EquipmentControlAndDiagnosticsMessage
    {
        #region Constructor

        internal EquipmentConstantNamelistMessage(Item item, MessageDirection direction)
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
        /// Sends a list of ECIDs and all of their attributes.
        /// </summary>
        public static EquipmentConstantNamelistMessage Create(IEnumerable<IEnumerable<EquipmentConstant>> ecnList)
        {
            ListItem list = new ListItem();
            // One empty ASCII item is created once and added to every placeholder slot, instead of
            // a new item for each slot.
            AsciiItem empty = new AsciiItem("");

            foreach (IEnumerable<EquipmentConstant> ecns in ecnList)
            {
                foreach (EquipmentConstant ecn in ecns)
                {
                    ListItem ecnItem = new ListItem();

                    // A null constant still takes a position, filled with six empty ASCII items,
                    // so there is one entry per input element and the reader's fixed indexes stay
                    // valid. Example: groups [[a, null]] give two six-element lists, the second
                    // all empty.
                    if (ecn == null)
                    {
                        for (int i = 0; i < 6; i++)
                            ecnItem.AddItem(empty);
                    }
                    else
                    {
                        ecnItem.AddItem(ecn.EcId);
                        // Name and Unit pass through an AsciiItem cast, while the ID and the three
                        // values are added as they are.
                        ecnItem.AddItem((AsciiItem)ecn.Name);
                        ecnItem.AddItem(ecn.MinValue);
                        ecnItem.AddItem(ecn.MaxValue);
                        ecnItem.AddItem(ecn.DefValue);
                        ecnItem.AddItem((AsciiItem)ecn.Unit);
                    }

                    list.AddItem(ecnItem);
                }
            }

            return new EquipmentConstantNamelistMessage(list, (Settings.Default.IsHost) ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }
        
        #endregion
        #region Message Body Data Properties

        public List<EquipmentConstantNamelistItem> EquipmentConstantNameList
        {
            get
            {
                List<EquipmentConstantNamelistItem> list = new List<EquipmentConstantNamelistItem>();

                // Each child is cast to ListItem by the foreach, so a child that is not a list
                // throws while the property is read.
                foreach (ListItem itemList in (ListItem)Item)
                {
                    EquipmentConstantNamelistItem ecn = new EquipmentConstantNamelistItem();
                    // Ecid uses as rather than a cast, so a placeholder entry written for a null
                    // constant reads back with a null Ecid instead of throwing. Its name and units
                    // then hold the empty ASCII items.
                    ecn.Ecid      = itemList.Items[0] as INumericItem;
                    ecn.Ecname    = (AsciiItem)   itemList.Items[1];
                    ecn.Ecmin     =               itemList.Items[2];
                    ecn.Ecmax     =               itemList.Items[3];
                    ecn.Ecdef     =               itemList.Items[4];
                    ecn.Units     = (AsciiItem)   itemList.Items[5];

                    list.Add(ecn);
                }

                return list;
            }
        }

        #endregion
    }
}
