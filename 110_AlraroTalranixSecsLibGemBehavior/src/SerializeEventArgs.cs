/*
 * Abstract EventArgs base that implements IXmlSerializable with no schema and empty read and write
 * methods, so derived event args override only ReadXml and WriteXml to control their XML form.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace Alraro.Talranix.SecsLib.Gem.Behavior
{
    public abstract class SerializeEventArgs : EventArgs, IXmlSerializable
    {
        #region IXmlSerialize Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public virtual void ReadXml(XmlReader reader)
        {

        }

        public virtual void WriteXml(XmlWriter writer)
        {

        }
        #endregion

    }
}
