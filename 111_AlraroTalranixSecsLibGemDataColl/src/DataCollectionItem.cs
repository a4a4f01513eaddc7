using System;
using System.Xml.Serialization;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
    [Serializable()]
    public abstract class DataCollectionItem
    {
        /// <summary>
        /// Bound to DATA ID of Event, RPT etc.
        /// DataID UInt4Item
        /// </summary>
        [XmlIgnore]
        public UInt4Item DataId
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor ov Base DCI Class
        /// inits the ID with 0.
        /// WARNING if this is for EVENT, this will result in gem error,
        /// because EVENTS ID has to be != 0. The same alarms.
        /// </summary>
        public DataCollectionItem()
        {
            // Every item starts with DataId 0. Events and alarms are expected to set a non-zero
            // ID, because 0 is not a valid ID for them.
            DataId = new UInt4Item(0);            
        }
    }
}
