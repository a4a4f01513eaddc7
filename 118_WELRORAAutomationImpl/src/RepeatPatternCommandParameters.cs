/*
 * Parameters for repeating a pattern: a repeat count and whether repeating also happens during
 * verify. Setters notify only when the value changes. WriteXml writes the command type and both
 * values under an element named after the runtime class, and ReadXml reads them back in any order
 * until the root end tag. ToString and Equals use the two values.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using System.Xml.Schema;
using System.Windows;
using WELRORA.SigmaInterfaces;

namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// Command to repeat the next pattern
    /// </summary>
    public class RepeatPatternCommandParameters : BaseAutomationCommandParameters, IEquatable<RepeatPatternCommandParameters>
    {
        #region Members

        /// <summary>
        /// PerformDuringVerify starts true and the count starts at 1.
        /// </summary>
        private bool _performDuringVerify = true;
        private long _nrRepeats = 1;

        #endregion

        #region Constructor

        public RepeatPatternCommandParameters()
        {
            CommandType = ENAutomationCommandTypes.RepeatPattern;
        }

        #endregion 

        #region Properties

        /// <summary>
        /// Perform the repeated pattern also during verify
        /// </summary>
        public bool PerformDuringVerify
        {
            get
            {
                return _performDuringVerify;
            }

            set
            {
                if (_performDuringVerify != value)
                {
                    _performDuringVerify = value;
                    OnPropertyChanged("PerformDuringVerify");
                }
            }
        }

        /// <summary>
        /// Nr of times the next pattern should be repeated when executed in run mode.
        /// </summary>
        public long NrRepeats
        {
            get
            {
                return _nrRepeats;
            }

            set
            {
                // Any long is accepted as given, zero and negative values included; only an
                // unchanged value is skipped.
                if (_nrRepeats != value)
                {
                    _nrRepeats = value;
                    OnPropertyChanged("NrRepeats");
                }
            }
        }
        #endregion

        #region Methods 

        #region Methods BaseAutomationCommandParameters

        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "CommandType":
                                // Parsed with Enum.Parse, so the text must be an exact
                                // ENAutomationCommandTypes member name as written by WriteXml;
                                // anything else throws.
                                CommandType = (ENAutomationCommandTypes)Enum.Parse(typeof(ENAutomationCommandTypes), reader.ReadString());
                                break;
                            case "PerformDuringVerify":
                                PerformDuringVerify = bool.Parse(reader.ReadString());
                                break;
                           case "NrRepeats":
                                // long.Parse uses the current culture, matching NrRepeats.ToString
                                // in WriteXml on the same machine.
                                NrRepeats = long.Parse(reader.ReadString());
                                break;                                
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Only the closing root tag ends the loop; other end tags and unknown
                        // elements are passed over.
                        if (reader.Name == GenericRootElementName)
                            return;
                        break;
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(GetType().Name);

            writer.WriteElementString("CommandType", CommandType.ToString());
            writer.WriteElementString("PerformDuringVerify", PerformDuringVerify.ToString());
            writer.WriteElementString("NrRepeats", NrRepeats.ToString());

            writer.WriteEndElement();
        }

        #endregion

        #region Methods IAutomationCommandParameters

        public override string ToString()
        {
            // Shows only the count: NrRepeats 3 gives Nr of repeats: 3. The verify flag is not
            // shown.
            return string.Format("Nr of repeats: {0}", NrRepeats);
        }

        #endregion

        #region Methods IEquatable

        public bool Equals(RepeatPatternCommandParameters other)
        {
            // Both the verify flag and the count must match; CommandType is not compared.
            if (this.PerformDuringVerify != other.PerformDuringVerify)
                return false;
            if (this.NrRepeats != other.NrRepeats)
                return false;
            return true;
        }
        #endregion
        #endregion
    }
}
