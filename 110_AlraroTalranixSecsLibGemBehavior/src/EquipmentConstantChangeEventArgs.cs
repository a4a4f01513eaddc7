/*
 * Carries an equipment-constant change (ID, old value and new value) to handlers, which can set
 * Reject to veto it. The SerializeEventArgs overrides round-trip the object through XML, and
 * ReadXml expects the elements in exactly the order WriteXml emits them.
 */
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Data;

namespace Alraro.Talranix.SecsLib.Gem.Behavior
{
    public class EquipmentConstantChangeEventArgs : SerializeEventArgs
    {
        public UInt4Item ID
        {
            get;
            private set;
        }

        public Item NewValue
        {
            get;
            private set;
        }

        public Item OldValue
        {
            get;
            private set;
        }

        public bool Reject
        {
            get;
            set;
        }


        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object before calling
        /// ReadXml; all properties stay null or false until then.
        /// </summary>
        public EquipmentConstantChangeEventArgs()
        {

        }

        public EquipmentConstantChangeEventArgs(UInt4Item id, Item oldValue, Item newValue)
        {
            this.ID = id;
            this.OldValue = oldValue;
            this.NewValue = newValue;
            this.Reject = false;
        }

        /// <summary>
        /// The order must match WriteXml: ID, NewValue, OldValue, Reject. Both values are read back
        /// through a serializer for the base Item type, while WriteXml picks each value's runtime
        /// type.
        /// </summary>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            ID = new UInt4Item(reader.ReadElementString("ID"));
            XmlSerializer xml = new XmlSerializer(typeof(Item));
            NewValue = (Item)xml.Deserialize(reader);
            OldValue = (Item)xml.Deserialize(reader);

            Reject = bool.Parse(reader.ReadElementString("Reject"));
        }

        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("ID", ID.ToString());
            
            XmlSerializer xml = new XmlSerializer(NewValue.GetType());
            xml.Serialize(writer, NewValue);

            xml = new XmlSerializer(OldValue.GetType());
            xml.Serialize(writer, OldValue);

            // bool.ToString writes True or False, and bool.Parse in ReadXml accepts either.
            writer.WriteElementString("Reject", Reject.ToString());
        }
    }
}
