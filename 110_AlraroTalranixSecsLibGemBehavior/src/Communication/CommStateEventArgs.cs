/*
 * Wraps a communication state in an event argument that serializes to XML as one State element
 * holding the state's integer value.
 */
using System.Xml;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Communication
{
    public class CommStateEventArgs : SerializeEventArgs
    {
        #region Properties
        public CommStates State { get; private set; }
        #endregion

        public CommStateEventArgs() : base()
        { }

        public CommStateEventArgs(CommStates state) : base()
        {
            State = state;
        }

        public override void ReadXml(XmlReader reader)
        {
            reader.Read();
            // Read first steps past the enclosing element, then the State text is parsed as an
            // integer, which throws on non-numeric text.
            State = (CommStates)int.Parse(reader.ReadElementString("State"));
        }

        public override void WriteXml(XmlWriter writer)
        {
            // Format "00" pads single digits, so state value 5 is written as "05".
            writer.WriteElementString("State", ((int)State).ToString("00"));
        }
    }
}
