/*
 * Holds a single cleaning Duration as an editable value that is saved to XML, and builds a WPF
 * editor for it on demand. FromXml creates an instance and hands the reader to ReadXml. ReadXml
 * walks the child elements and passes each non-empty one by name to the virtual ReadXMLElement.
 * WriteXml writes the same element name, so a written object reads back with an equal Duration.
 * Derived classes extend ReadXMLElement and WriteXml and may replace the virtual UserControl,
 * while equality and hashing here depend on Duration alone.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaInterfaces
{
    public class BasicCleanParameters : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<BasicCleanParameters>
    {
        #region Serialization

        public double Duration { get; set; }

        private UserControl _userControlBasicCleanParameters;
        
        /// <summary>
        /// Virtual so a derived class can return its own editor; here it returns the shared control
        /// that is created on first use.
        /// </summary>
        public virtual UserControl UserControl
        {
            get { return UserControlBasicCleanParameters; }
        }
        public UserControl UserControlBasicCleanParameters
        {
            // The control is built on first access with this object as DataContext and is reused
            // on every later call.
            get { return _userControlBasicCleanParameters ?? (_userControlBasicCleanParameters = new UserControlBasicCleanParameters {DataContext = this}); }
        }
        #endregion

        #region Constructors
        public BasicCleanParameters()
        {
        }
        /// <summary>
        /// Copies Duration only; other must not be null.
        /// </summary>
        public BasicCleanParameters(BasicCleanParameters other)
        {
            Duration = other.Duration;
        }
        #endregion

        #region Public Methods
        public static BasicCleanParameters FromXml(XmlReader reader)
        {
            BasicCleanParameters result = new BasicCleanParameters();
            result.ReadXml(reader);
            return result;
        }
        #endregion

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }
        /// <summary>
        /// Returns true when the name is recognised. ReadString reads the element's text and leaves
        /// the reader on its end tag. Duration is parsed with the invariant culture, so "2.5" means
        /// two and a half on any machine. Unknown names go to XmlUtils.HandleUnhandledElement and
        /// return false.
        /// </summary>
        public virtual bool ReadXMLElement(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case "Duration": Duration = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); return true;
                default: XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true); return false;
            }
        }
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Empty elements such as <Duration/> are skipped, so the property
                            // keeps its current value.
                            if (!reader.IsEmptyElement)
                            {
                                ReadXMLElement(reader.Name, reader);
                            }
                            break;
                        // Each element reader stops on its own end tag and the next Read steps
                        // past it, so the first EndElement seen here is the enclosing one.
                        // Consuming it leaves the reader after this object's XML.
                        case XmlNodeType.EndElement: reader.ReadEndElement(); return;
                    }
                }
                catch (Exception e)
                {
                    // A failure in one element is passed to Utils.HandleException; unless that
                    // call throws, the loop goes on with the next node.
                    Utils.HandleException(e, false);
                }
            }
        }
        public virtual void WriteXml(XmlWriter writer)
        {
            // The "R" round-trip format and the invariant culture let ReadXMLElement parse the
            // text back to the identical double.
            writer.WriteElementString("Duration", Duration.ToString("R", CultureInfo.InvariantCulture));
        }
        #endregion

        #region Equality
        public bool Equals(BasicCleanParameters other)
        {
            if (Duration != other.Duration)
            {
                return false;
            }
            return true;
        }
        public override bool Equals(object other)
        {
            if (!(other is BasicCleanParameters))
            {
                return false;
            }
            return Equals((BasicCleanParameters)other);
        }
        public override int GetHashCode()
        {
            return Duration.GetHashCode();
        }
        #endregion

        #region Misc
        public override string ToString()
        {
            StringBuilder descriptionBuilder = new StringBuilder();
            // Produces text such as "Duration: 2.5;"; unlike WriteXml, the number is formatted
            // with the current culture.
            descriptionBuilder.AppendFormat("{0}: {1};", "Duration", Duration);
            return descriptionBuilder.ToString();
        }
        #endregion
    }
}
