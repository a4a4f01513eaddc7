/*
 * Extracts an inclusive character range from the barcode held by an attached container, and raises
 * ParsedString change notifications whenever either position or that container's barcode changes.
 * The two positions and an automation flag are written and read as XML child elements, and those
 * same three values alone define equality and the hash code. Until SetBarcodeContainer is given a
 * container, ParsedString is null because Parse returns null for a null barcode.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma {
    public class BarcodeStringParser : OCRStringParser, IXmlSerializable, IEquatable<BarcodeStringParser>  {

        public int FromCharPosition {
            get {
                return _fromCharPosition;
            }
            set {
                // ParsedString is raised as well because the parsed result depends on this
                // position; assigning the current value raises nothing.
                if( _fromCharPosition != value) {
                    _fromCharPosition = value;
                    OnPropertyChanged("FromCharPosition");
                    OnPropertyChanged("ParsedString");
                }
            }
        }

        public int UntilCharPosition {
            get {
                return _untilCharPosition;
            }
            set {
                if( _untilCharPosition != value) { 
                    _untilCharPosition = value;
                    OnPropertyChanged("UntilCharPosition");
                    OnPropertyChanged("ParsedString");
                }
            }
        }

        /// <summary>
        /// Computed afresh on each read from the container's current barcode, with a trace line per
        /// read, so bound views only refresh through the ParsedString notifications.
        /// </summary>
        public string ParsedString {
            get {
                string parsedString = Parse(_barcodeContainer?.Barcode);

                Trace.WriteLine("Parsed string: '" + parsedString + "'");
                                
                return parsedString;
            }
        }

        private IContainsBarcode _barcodeContainer;
        private int _fromCharPosition;
        private int _untilCharPosition;
        private bool _useBarcodeAutomationHasBeenStartedWith;
        public bool UseBarcodeAutomationHasBeenStartedWith {
            get {
                return _useBarcodeAutomationHasBeenStartedWith;
            }
            set {
                if(_useBarcodeAutomationHasBeenStartedWith != value) {
                    _useBarcodeAutomationHasBeenStartedWith = value;
                    OnPropertyChanged("UseBarcodeAutomationHasBeenStartedWith");
                }
            }
        }

        public void SetBarcodeContainer(IContainsBarcode barcodeContainer) {
            _barcodeContainer = barcodeContainer;
            if(_barcodeContainer != null) {
                // Relays the container's Barcode changes as ParsedString changes; other property
                // names are ignored.
                _barcodeContainer.PropertyChanged += (s,e) => {
                    if (e.PropertyName == "Barcode") {
                        OnPropertyChanged("ParsedString");
                    }
                };
            }
            
            // Raised unconditionally so bound views re-read the result for the newly attached
            // container, including when null is passed.
            OnPropertyChanged("ParsedString");
        }

        /// <summary>
        /// Parses barcode string with given from-until character position values. Substring eg. hhh[from]je[until]hh, from is from 0 and until is included
        /// </summary>
        /// <param name="barcodeString"></param>
        /// <returns></returns>
        public override string Parse(string barcodeString) {

            if (barcodeString == null) {
                return null;
            }

            // from position is included, until is included
            int lastChar = barcodeString.Length - 1;
            // Example with "ABCDEFG" (lastChar 6): From 2, Until 4 gives Substring(2, 3) = "CDE";
            // Until 7 gives null. An empty string has lastChar -1, so any non-negative From
            // returns null. Negative positions pass these checks and make Substring throw.
            if(FromCharPosition > lastChar) {
                return null;
            }
            if(UntilCharPosition > lastChar) {
                return null;
            }
            if(FromCharPosition > UntilCharPosition) {
                return null;
            }

            return barcodeString.Substring(this.FromCharPosition, this.UntilCharPosition - this.FromCharPosition + 1);
        }

        #region IXmlSerializable

        public XmlSchema GetSchema() {
            return null;
        }

        public void ReadXml(XmlReader reader) {

            // Element order does not matter and unknown elements are skipped; int.Parse and
            // bool.Parse throw on malformed text.
            while (reader.Read()) {

                switch (reader.NodeType) {

                case XmlNodeType.Element:

                    switch (reader.Name) {

                    case "FromCharPosition":

                        FromCharPosition = int.Parse(reader.ReadString());

                        break;

                    case "UntilCharPosition":

                        UntilCharPosition = int.Parse(reader.ReadString());

                        break;
                        
                    case "UseBarcodeAutomationHasBeenStartedWith":

                        UseBarcodeAutomationHasBeenStartedWith = bool.Parse(reader.ReadString());

                        break;
                    }
                break;

                case XmlNodeType.EndElement:
                    // Stops at this object's own closing tag, so the reader is not run past the
                    // element into following content.
                    if (reader.Name == "BarcodeStringParser") {
                        return;
                    }
                    break;
                }
            }
        }

        public void WriteXml(XmlWriter writer) {

            // Only the three values are written as children; the surrounding element is written by
            // the caller, as XmlSerializer does for IXmlSerializable types.
            writer.WriteElementString("FromCharPosition", FromCharPosition.ToString());
            writer.WriteElementString("UntilCharPosition", UntilCharPosition.ToString());
            writer.WriteElementString("UseBarcodeAutomationHasBeenStartedWith", UseBarcodeAutomationHasBeenStartedWith.ToString());
        }
        #endregion

        #region IEquatable

        /// <summary>
        /// The barcode container is not compared, so parsers with the same range and flag are equal
        /// even when bound to different containers.
        /// </summary>
        public bool Equals(BarcodeStringParser other) {

            // if other object is null, not equal
            if ((object)other == null) {
                return false;
            }

            // and compare
            if (FromCharPosition != other.FromCharPosition) {
                return false;
            }
            if(UntilCharPosition != other.UntilCharPosition) {
                return false;
            }
            if(UseBarcodeAutomationHasBeenStartedWith != other.UseBarcodeAutomationHasBeenStartedWith) {
                return false;
            }

            return true;
        }

        public override bool Equals(object other) {

            BarcodeStringParser barcodeStringParser = other as BarcodeStringParser;

            if (barcodeStringParser == null) {
                return false;
            }

            return Equals(barcodeStringParser);
        }


        public override int GetHashCode() {
            // Equal positions cancel out under XOR: From 3 and Until 3 give 0 before the flag's
            // hash is mixed in.
            return FromCharPosition.GetHashCode() ^ UntilCharPosition.GetHashCode() ^ UseBarcodeAutomationHasBeenStartedWith.GetHashCode();
        }
        #endregion
    }
}
