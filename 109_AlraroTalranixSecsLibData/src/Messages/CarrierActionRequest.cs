/*
 * Holds a carrier action request and converts it to and from a five-element list item. The
 * elements are a zero UInt4, the action name, the carrier id, a port number and a list of named
 * attributes. Create reads a received list and GetItem builds one to send. An unrecognised action
 * name becomes CarrierAction.Unknown, for which GetItem returns null instead of an item.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    public class CarrierActionRequest
    {
        public CarrierAction CarrierAction { get; private set; }
        public string CarrierId { get; private set; }
        public byte MaterialPortNumber { get; private set; }
        /// <summary>
        /// Maps attribute names to their value items. Create fills it with Dictionary.Add, so a
        /// repeated name throws; Create catches that and returns the object filled only up to that
        /// point.
        /// </summary>
        public Dictionary<string, Item> CarrierAttributes = new Dictionary<string, Item>();

        public CarrierActionRequest(CarrierAction action)
        {
            this.CarrierAction = action;
        }

        public CarrierActionRequest(string action)
        {
            try
            {
                // Matching ignores case, so "proceedwithcarrier" and "ProceedWithCarrier" give the
                // same value. A name the enum lacks, or a null string, makes Enum.Parse throw, and
                // the action falls back to Unknown.
                this.CarrierAction = (CarrierAction)Enum.Parse(this.CarrierAction.GetType(), action, true);
            }
            catch { this.CarrierAction = CarrierAction.Unknown; }
        }

        public Item GetItem()
        {
            if (this.CarrierAction != CarrierAction.Unknown)
            {
                return new ListItem(new Item[] { new UInt4Item(0), new AsciiItem(this.CarrierAction.ToString()), 
                    new AsciiItem(this.CarrierId), new UInt1Item(this.MaterialPortNumber), new ListItem(this.CarrierAttributes) });
            }
            else return null;
        }

        /// <summary>
        /// Returns null when the item is not a list of exactly five elements. A non-list item
        /// leaves mainList null, and the resulting exception is caught. Once the request exists,
        /// any later malformed element ends parsing and returns the partly filled request.
        /// </summary>
        public static CarrierActionRequest Create(Item item)
        {
            CarrierActionRequest retValue = null;
            try
            {
                ListItem mainList = item as ListItem;
                if (mainList.Items.Count == 5)
                {
                    retValue = new CarrierActionRequest((mainList.Items[1] as AsciiItem).Value);                    
                    retValue.CarrierId = string.Empty;
                    // The carrier id stays an empty string unless element 2 is a non-empty ASCII
                    // item.
                    if (mainList.Items[2].GetType() == typeof(AsciiItem) && (mainList.Items[2] as AsciiItem).Length > 0)
                    {
                        retValue.CarrierId = (mainList.Items[2] as AsciiItem).Value;
                    }
                    if (mainList.Items[3].GetType() == typeof(UInt1Item))
                    {
                        retValue.MaterialPortNumber = (mainList.Items[3] as UInt1Item).Value;
                    }
                    else if (mainList.Items[3].GetType() == typeof(BinaryItem))
                    { 
                        // For a binary port field only the first byte is used. For example, data {
                        // 2, 7 } gives port 2.
                        retValue.MaterialPortNumber = (mainList.Items[3] as BinaryItem).Data[0]; 
                    }
                    // Each attribute must be a two-element list: an ASCII name, then any value
                    // item.
                    foreach (ListItem var in (mainList.Items[4] as ListItem).Items)
                    {
                        retValue.CarrierAttributes.Add((var.Items[0] as AsciiItem).Value, var.Items[1]);
                    }
                }
                return retValue;
            }
            catch { return retValue; }
        }
    }
}
