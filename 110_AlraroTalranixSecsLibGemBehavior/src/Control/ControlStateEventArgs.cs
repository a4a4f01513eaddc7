/*
 * Event data carrying one GemControlState. Its XML form is a single State element holding the
 * state's integer value, written in WriteXml and parsed back into the enum in ReadXml.
 */
using System.Xml;
using Alraro.Talranix.SecsLib.Common;
namespace Alraro.Talranix.SecsLib.Gem.Behavior.Control
{
    public class ControlStateEventArgs : SerializeEventArgs
    {
        public GemControlState State { get; private set; }

        /// <summary>
        /// The parameterless form leaves State at the enum's default value until ReadXml fills it.
        /// </summary>
        public ControlStateEventArgs()
            : base()
        {
        }

        public ControlStateEventArgs(GemControlState state)
            : base()
        {
            this.State = state;
        }

        #region Serialization
        public override void ReadXml(XmlReader reader)
        {
            reader.Read();
            this.State = (GemControlState)int.Parse(reader.ReadElementString("State"));
        }

        public override void WriteXml(XmlWriter writer)
        {
            // The "00" format pads to two digits, so a state with value 3 is written as "03",
            // which int.Parse in ReadXml reads back as 3.
            writer.WriteElementString("State", ((int)this.State).ToString("00"));
        }
        #endregion // Serialization
    }
}
