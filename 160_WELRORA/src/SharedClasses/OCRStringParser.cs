using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Takes the text of an attached IContainsParseString (a scanned barcode or an OCR read) and
    /// gives the part that goes into a field. This parser takes the whole text; a
    /// BarcodeStringParser cuts out a character range. ParsedString follows the container: a
    /// change of its ParseString raises PropertyChanged for ParsedString.
    /// </summary>
    public class OCRStringParser : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
    {
        private IContainsParseString _parseStringContainer;

        public string ParsedString
        {
            get { return Parse(_parseStringContainer?.ParseString); }
        }

        public void SetParseStringContainer(IContainsParseString parseStringContainer)
        {
            if (_parseStringContainer != null)
                _parseStringContainer.PropertyChanged -= ParseStringContainer_PropertyChanged;
            _parseStringContainer = parseStringContainer;
            if (_parseStringContainer != null)
                _parseStringContainer.PropertyChanged += ParseStringContainer_PropertyChanged;
            OnPropertyChanged(nameof(ParsedString));
        }

        private void ParseStringContainer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IContainsParseString.ParseString))
                OnPropertyChanged(nameof(ParsedString));
        }

        /// <summary>
        /// The field value for the given text; null stays null.
        /// </summary>
        public virtual string Parse(string parseString)
        {
            return parseString;
        }

        #region IXmlSerializable
        // Public calls go through the interface, so a derived parser that implements
        // IXmlSerializable itself (BarcodeStringParser) writes and reads its own settings.
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            ((IXmlSerializable)this).ReadXml(reader);
        }

        public void WriteXml(XmlWriter writer)
        {
            ((IXmlSerializable)this).WriteXml(writer);
        }

        /// <summary>
        /// The whole-text parser has no settings: only its (empty) element is read.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            reader.MoveToElement();
            if (!reader.IsEmptyElement)
                reader.Skip();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
        }
        #endregion
    }
}
