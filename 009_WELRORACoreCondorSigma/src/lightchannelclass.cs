/*
 * Represents a light channel identified only by its Name. FromXml creates an instance and reads it
 * from XML. Each child element goes to the virtual ReadXMLElement, so subclasses can accept
 * further elements. WriteXml writes only the Name element and no enclosing root element. Equality,
 * hashing and ToString all depend on Name alone.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma {
    public class LightChannelClass : SimpleINotifyPropertyChangedImplementation {
        public const string GenericRootElementName = "LightChannelClass";

        #region Properties
        public String Name { get; set; }
        #endregion

        #region Static methods
        public static LightChannelClass FromXml(XmlReader reader) {
            LightChannelClass lightChannelClass = new LightChannelClass();
            lightChannelClass.ReadXml(reader);
            return lightChannelClass;
        }
        #endregion

        #region IXmlSerializable Members
        public XmlSchema GetSchema() {
            return null;
        }

        /// <summary>
        /// Returns true for an element it consumed; subclasses can handle their own elements and
        /// fall back to this base for the rest. Any element other than Name is handed to
        /// HandleUnhandledElement and yields false.
        /// </summary>
        protected virtual Boolean ReadXMLElement(String elementName, XmlReader reader) {
            if (elementName == "Name") {
                this.Name = reader.ReadString();
                return true;
            }
            else {
                reader.HandleUnhandledElement(elementName, this.GetType());
                return false;
            }
        }

        private void ReadXml(XmlReader reader) { //See: MSDN http://msdn.microsoft.com/en-us/library/system.xml.serialization.ixmlserializable.readxml(v=vs.110).aspx
            // Reading stops at the first end tag named LightChannelClass or when the reader runs
            // out. End tags with other names, such as the closing tag of Name, are skipped.
            while (reader.Read()) {
                XmlNodeType nodeType = reader.NodeType;
                switch (nodeType) {
                    case XmlNodeType.Element:
                        String elementName = reader.Name;
                        // The handled or unhandled result is not used, so unknown elements never
                        // stop the loop.
                        this.ReadXMLElement(elementName, reader);
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == GenericRootElementName) {
                            return;
                        }
                        break;
                }
            }
        }

        public virtual void WriteXml(XmlWriter writer) {
            writer.WriteElementString("Name", this.Name);
        }
        #endregion

        #region Equals
        public override Boolean Equals(Object other) {
            // Also true for subclass instances, so a subclass object and a base object with the
            // same Name compare equal.
            if (other == null || !(other is LightChannelClass)) return false;
            return Equals((LightChannelClass)other);
        }

        public override Int32 GetHashCode() {
            Int32 hash = 0;
            // A null Name hashes to 0. Basing the hash only on Name keeps it consistent with
            // Equals.
            if (this.Name != null) hash ^= this.Name.GetHashCode();
            return hash;
        }

        public override String ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            // Appending a null Name adds nothing, so an unnamed channel prints as an empty string.
            stringBuilder.Append(this.Name);
            return stringBuilder.ToString();
        }

        public Boolean Equals(LightChannelClass other) {
            if (other == null) return false;
            // Uses an ordinal, case-sensitive string comparison, so two channels with null names
            // are equal.
            if (this.Name != other.Name) return false;
            return true;
        }
        #endregion
    }
}
