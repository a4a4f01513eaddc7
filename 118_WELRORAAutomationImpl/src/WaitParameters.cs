using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.BridgeInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// Parameters to set wait time.
    /// </summary>
    public class WaitParameters : BaseAutomationCommandParameters, IAutomationCommandParameters, IWaitParameters,
        INotifyPropertyChanged, IXmlSerializable, IEquatable<WaitParameters>
    {
        #region "Command specific"

        /// <summary>
        /// These defaults (time mode, 1000 ms) stay in place when the XML has no TimeMode or Wait
        /// element.
        /// </summary>
        private bool _TimeMode = true;

        private double _Wait = 1000d;

        /// <summary>
        /// Wait for time instead of button pressed.
        /// </summary>
        public bool TimeMode
        {
            get => _TimeMode;
            set
            {
                if (_TimeMode != value)
                {
                    _TimeMode = value;
                    OnPropertyChanged("TimeMode");
                }
            }
        }

        /// <summary>
        /// Time to wait in ms.
        /// </summary>
        public double Wait
        {
            get => _Wait;
            set
            {
                if (_Wait != value)
                {
                    _Wait = value;
                    OnPropertyChanged("Wait");
                }
            }
        }

        #endregion

        #region "Constructor, Read Write Xml"
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public WaitParameters()
        {

        }

        /// <summary>
        /// Method used to read XML data into the object.
        /// </summary>
        /// <param name="reader">Data reader.</param>
        public override void ReadXml(XmlReader reader)
        {
            bool advanced = false;
            while (advanced || reader.Read())
            {
                advanced = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:

                        switch (reader.Name)
                        {
                            case "TimeMode":
                                TimeMode = bool.Parse(reader.ReadElementString());
                                advanced = true;
                                break;
                            case "Wait":
                                // Invariant culture on both read and write keeps '.' as the
                                // decimal separator on any machine locale, for example 1500.5 is
                                // stored and read back as "1500.5".
                                Wait = double.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
                                advanced = true;
                                break;
                        }

                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Name == GenericRootElementName)
                            return;
                        break;


                } // switch(reader.NodeType)
            } // while(reader.Read())
        }

        /// <summary>
        /// Method used to write XML data to disk.
        /// </summary>
        /// <param name="writer">Data writer.</param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(GetType().Name);
            writer.WriteElementString("TimeMode", TimeMode.ToString());
            // The "R" format writes enough digits for the parsed double to equal the written one
            // exactly. This matters because Equals compares Wait with !=.
            writer.WriteElementString("Wait", Wait.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }


        /// <summary>
        /// Display as text.
        /// </summary>
        /// <returns>Return value.</returns>
        public override string ToString()
        {
            // In time mode this shows Wait with the time unit, otherwise "Button Test". Here Wait
            // is formatted with the current culture, unlike the XML.
            return $"Wait, {(TimeMode ? "Time: " + Wait + " " + UnitTimePreset.UnitInBrackets : "Button Test")}";
        }

        #endregion

        #region "Accept and Reject"

        /// <summary>
        /// Compare with other value.
        /// </summary>
        /// <param name="other">Another object to compare with.</param>
        /// <returns>True if values are the same.</returns>
        public bool Equals(WaitParameters other)
        {
            // Wait is compared even when TimeMode is false, so two button-mode settings with
            // different stored times are not equal.
            if (TimeMode != other.TimeMode) return false;
            if (Wait != other.Wait) return false;
            return true;
        }

        #endregion
    }
}
