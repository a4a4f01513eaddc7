/*
 * Describes one threshold band: whether it is set automatically, a mode and a range taken from two
 * enums, and two integer limits. Every setter raises PropertyChanged only when the value actually
 * changes, so a bound view gets no redundant updates. Clone and CopyProperties copy all five
 * values through those setters. ReadXml and WriteXml give each band its own XML element, which
 * ThresholdImageProcessingCommand writes once per list entry inside its Thresholds element.
 */
namespace WELRORA.Halcon.VersionIndependent
{
    using System;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Globalization;
    using WELRORA.UtilsManaged45;

    /// <summary>
    /// class for Treshold
    /// </summary>
    public class Threshold : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
    {
        /// <summary>
        ///private bool AutoThreshold
        /// </summary>
        private bool _autoThreshold;

        /// <summary>
        /// private ENThresholdMode ThresholdMode
        /// </summary>
        private ENThresholdMode _thresholdMode;

        /// <summary>
        ///private ENThresholdRange ThresholdRange
        /// </summary>
        private ENThresholdRange _thresholdRange;

        /// <summary>
        ///private Int32 _theshold1
        /// </summary>
        private int _theshold1;

        /// <summary>
        ///private Int32 _theshold2
        /// </summary>
        private int _theshold2;

        /// <summary>
        /// property for AutoThreshold
        /// </summary>
        public bool AutoThreshold
        {
            get { return this._autoThreshold; }
            set
            {
                if (this._autoThreshold != value)
                {
                    this._autoThreshold = value;
                    this.OnPropertyChanged("AutoThreshold");
                }
            }
        }

        /// <summary>
        /// property for ThresholdMode
        /// </summary>
        public ENThresholdMode ThresholdMode
        {
            get { return this._thresholdMode; }
            set
            {
                if (this._thresholdMode != value)
                {
                    this._thresholdMode = value;
                    this.OnPropertyChanged("ThresholdMode");
                }
            }
        }

        /// <summary>
        /// property for ThresholdRange
        /// </summary>
        public ENThresholdRange ThresholdRange
        {
            get { return this._thresholdRange; }
            set
            {
                if (this._thresholdRange != value)
                {
                    this._thresholdRange = value;
                    this.OnPropertyChanged("ThresholdRange");
                }
            }
        }

        /// <summary>
        /// property for Threshold1
        /// </summary>
        public int Threshold1
        {
            get { return this._theshold1; }
            set
            {
                if (this._theshold1 != value)
                {
                    this._theshold1 = value;
                    this.OnPropertyChanged("Threshold1");
                }
            }
        }

        /// <summary>
        /// property for Threshold2
        /// </summary>
        public int Threshold2
        {
            get { return this._theshold2; }
            set
            {
                if (this._theshold2 != value)
                {
                    this._theshold2 = value;
                    this.OnPropertyChanged("Threshold2");
                }
            }
        }

        /// <summary>
        /// Clone the Threshold
        /// </summary>
        /// <returns>Threshold</returns>
        public Threshold Clone()
        {
            // A fresh Threshold starts with every field at its default value and then takes each
            // value of this one through CopyProperties.
            Threshold thres = new Threshold();
            CopyProperties(this, thres);
            return thres;
        }

        /// <summary>
        /// copy Properties of threshold
        /// </summary>
        /// <param name="source">source</param>
        /// <param name="target">target</param>
        public void CopyProperties(Threshold source, Threshold target)
        {
            // Works only on the two arguments and ignores the instance it is called on. Values go
            // through the target's setters, so the target raises PropertyChanged for each value
            // that differs from what it held.
            target.Threshold1 = source.Threshold1;
            target.Threshold2 = source.Threshold2;
            target.ThresholdMode = source.ThresholdMode;
            target.ThresholdRange = source.ThresholdRange;
            target.AutoThreshold = source.AutoThreshold;
        }

        /// <summary>
        /// Override of ToString
        /// </summary>
        /// <returns>ToString</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // {1,5} right-aligns the flag in five characters, so True gets one pad space:
            // "AutoThreshold =  True", while False fills the width exactly.
            sb.Append(string.Format("{0} = {1,5}", "AutoThreshold", this.AutoThreshold));

            // Limits are shown only for manual thresholds. With values 10 and 200 this appends ",
            // Threshold1 =  10, Threshold2 = 200", because {1,3} pads 10 with a leading space.
            if (!this.AutoThreshold)
            {
                sb.Append(string.Format(", {0} = {1,3}", "Threshold1", this.Threshold1));
                sb.Append(string.Format(", {0} = {1,3}", "Threshold2", this.Threshold2));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Get schema
        /// </summary>
        /// <returns>schema</returns>
        public XmlSchema GetSchema()
        {
            // No schema is supplied, which is the usual return for IXmlSerializable.GetSchema.
            return null;
        }

        /// <summary>
        /// Read Xml
        /// </summary>
        /// <param name="reader">reader</param>
        public void ReadXml(XmlReader reader)
        {
            // Expects the reader on the Threshold start tag; each Read moves to the next node, and
            // known child elements are applied by name while all other nodes are skipped.
            // bool.Parse, Enum.Parse and int.Parse throw on text they cannot convert.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "AutoThreshold":
                                this.AutoThreshold = bool.Parse(reader.ReadString());
                                break;
                            case "ThresholdMode":
                                this.ThresholdMode = (ENThresholdMode)System.Enum.Parse(typeof(ENThresholdMode), reader.ReadString());
                                break;
                            case "ThresholdRange":
                                this.ThresholdRange = (ENThresholdRange)System.Enum.Parse(typeof(ENThresholdRange), reader.ReadString());
                                break;
                            case "Threshold1":
                                this.Threshold1 = int.Parse(reader.ReadString());
                                break;
                            case "Threshold2":
                                this.Threshold2 = int.Parse(reader.ReadString());
                                break;
                        }

                        break;
                    case XmlNodeType.EndElement:
                        // The end of the Threshold element is consumed here, so the reader is left
                        // on the node after it for the caller's loop.
                        if (reader.Name == "Threshold")
                        {
                            reader.ReadEndElement();
                            return;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Write Xml
        /// </summary>
        /// <param name="writer">writer</param>
        public void WriteXml(XmlWriter writer)
        {
            // Always use the typename as root node!
            writer.WriteStartElement(this.GetType().Name);
            // The flag is written as "True" or "False", which bool.Parse in ReadXml accepts.
            writer.WriteElementString("AutoThreshold", this.AutoThreshold.ToString(CultureInfo.InvariantCulture));
            // Enums are stored by member name to match Enum.Parse on the read side, so a stored
            // file loads only while those member names still exist.
            writer.WriteElementString("ThresholdMode", this.ThresholdMode.ToString());
            writer.WriteElementString("ThresholdRange", this.ThresholdRange.ToString());
            writer.WriteElementString("Threshold1", this.Threshold1.ToString());
            writer.WriteElementString("Threshold2", this.Threshold2.ToString());
            writer.WriteEndElement();
        }
    }
}
