/*
 * Parameters of an automation output command: an output channel and a value that must lie between
 * 0 and 1. Setters raise change notification only when a value actually changes. WriteXml and
 * ReadXml store both properties plus the command type as child elements of an element named after
 * the runtime class. They use invariant culture, so a saved value reads back identically on any
 * locale.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using System.Xml.Schema;
using System.Windows;
using System.Globalization;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Windows.Media.Animation;

namespace WELRORA.AutomationImpl
{
    public class GeneralPurposeOutPutCommandParameters : BaseAutomationCommandParameters, IGeneralPurposeOutPutCommandParameters, IEquatable<GeneralPurposeOutPutCommandParameters>
    {
        #region Members

        /// <summary>
        /// A new instance uses Channel2 until another channel is set.
        /// </summary>
        private ENGeneralPurposeOutPut _OutputChannel = AutomationImpl.ENGeneralPurposeOutPut.Channel2;
        private double _OutputValue;

        #endregion 

        #region Constructor

        public GeneralPurposeOutPutCommandParameters()
        {
            CommandType = ENAutomationCommandTypes.Output;
        }

        #endregion 

        #region Properties implementation IGeneralPurposeOutPutCommandParameters

        public ENGeneralPurposeOutPut OutputChannel
        {
            get
            {
                return _OutputChannel;
            }
            set
            {
                ENGeneralPurposeOutPut newVal = value;
                if (newVal != _OutputChannel)
                {
                    _OutputChannel = newVal;
                    OnPropertyChanged("OutputChannel");
                }
            }
        }

        public double OutputValue
        {
            get
            {
                return _OutputValue;
            }
            set
            {
                double newVal = value;
                if (newVal != _OutputValue)
                {
                    // Values outside 0..1 are dropped without error or notification, and the
                    // previous value is kept; setting 1.5 or -0.1 leaves a value of 0.4 as 0.4.
                    // NaN fails both comparisons, so it is dropped too.
                    if ((0 <= newVal) && (newVal <= 1.0))
                    {
                        _OutputValue = newVal;
                        OnPropertyChanged("OutputValue");
                    }
                }
            }
        }

        #endregion 

        #region Methods

        public override void ReadXml(System.Xml.XmlReader reader)
        {
            while (reader.Read())
            {
                // Stops at the closing tag of the root element; elements with other names are
                // passed over, so unknown elements do not stop reading.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == GenericRootElementName)
                    return;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "CommandType":
                            CommandType = BaseAutomationCommandParameters.ParseCommandTypes(reader.ReadString());
                            break;
                        case "OutputChannel":
                            // Enum.Parse needs the text to name an ENGeneralPurposeOutPut member,
                            // which is what WriteXml writes; any other text throws.
                            OutputChannel = (ENGeneralPurposeOutPut)Enum.Parse(typeof(ENGeneralPurposeOutPut), reader.ReadString());
                            break;
                        case "OutputValue":
                            // Goes through the OutputValue setter, so a stored value outside 0..1
                            // is ignored here as well.
                            OutputValue = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;
                    }
                }
            }
        }

        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(GetType().Name);
            writer.WriteElementString("CommandType", CommandType.ToString());
            writer.WriteElementString("OutputChannel", OutputChannel.ToString());
            // The round-trip format with invariant culture lets ReadXml parse back the exact
            // double.
            writer.WriteElementString("OutputValue", OutputValue.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return string.Format("Output parameter, channel: {0} , value: {1} [fraction]", OutputChannel, OutputValue);
        }

        /// <summary>
        /// Compares only channel and value; CommandType is not part of equality.
        /// </summary>
        public bool Equals(GeneralPurposeOutPutCommandParameters other)
        {
            if (this.OutputChannel != other.OutputChannel)
                return false;
            if (this.OutputValue != other.OutputValue)
                return false;
            return true;
        }
        #endregion 

    }
}
