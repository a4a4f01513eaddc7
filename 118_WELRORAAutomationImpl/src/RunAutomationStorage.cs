/*
 * Holds the state of an automation run (run number, abort flag, measurement counts and a list of
 * DefineMatrixStorage entries) and converts it to and from XML by hand through IXmlSerializable.
 * WriteXml emits one element named after the runtime type, with a child element per value and an
 * optional MatrixStorage wrapper around the matrices. ReadXml walks the reader node by node and
 * fills properties by element name until it reaches the closing tag of this object. The three int
 * properties raise change notifications through the base class only when the value actually
 * changes, so reading back unchanged values fires no events.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged45;

namespace WELRORA.AutomationImpl {
  ////http://msdn.microsoft.com/en-us/library/system.xml.serialization.ixmlserializable.aspx
    public class RunAutomationStorage : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
    {
        /// <summary>
        /// Plain field with no change notification; it is still read and written by the XML methods
        /// like the properties below.
        /// </summary>
        public bool AutomationAborted;

            /// <summary>
            /// Stays null until ReadXml meets a MatrixStorage element or a caller assigns it; when
            /// it is null, WriteXml leaves out the wrapper entirely.
            /// </summary>
            public List<DefineMatrixStorage> MatrixStorage
            {  get; set; }

            private int _runNr ;
            public int RunNr
            {
                get
                {
                    return _runNr;
                }

                set
                {
                    if (_runNr != value)
                    {
                        _runNr = value;
                        OnPropertyChanged("RunNr");
                    }
                }

            }

            private int _totalNrMeasurements;
            public int TotalNrMeasurements
            {
                get
                {
                    return _totalNrMeasurements;
                }

                set
                {
                    if (_totalNrMeasurements != value)
                    {
                        _totalNrMeasurements = value;
                        OnPropertyChanged("TotalNrMeasurements");
                    }
                }

            }

            private int _totalNrFailedMeasLastRun;
            public int TotalNrFailedMeasLastRun
            {
                get
                {
                    return _totalNrFailedMeasLastRun;
                }

                set
                {
                    if (_totalNrFailedMeasLastRun != value)
                    {
                        _totalNrFailedMeasLastRun = value;
                        OnPropertyChanged("TotalNrFailedMeasLastRun");
                    }
                }

            }


        #region IXmlSerializable Members

        /// <summary>
        /// No schema is supplied; returning null is what the IXmlSerializable contract allows.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Element names not listed below are skipped as the loop keeps reading. ReadString returns
        /// the element's text, so &lt;RunNr&gt;3&lt;/RunNr&gt; sets RunNr to 3; text that is not a
        /// number makes int.Parse throw.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "RunNr":
                                RunNr = int.Parse(reader.ReadString());
                                break;

                            case "AutomationAborted":
                                AutomationAborted = bool.Parse(reader.ReadString());
                                break;

                            case "TotalNrMeasurements":
                                TotalNrMeasurements = int.Parse(reader.ReadString());
                                break;

                            case "TotalNrFailedMeasLastRun":
                                TotalNrFailedMeasLastRun = int.Parse(reader.ReadString());
                                break;

                                // Starts a fresh list and drops any matrices already held. The
                                // DefineMatrixStorage entries that follow are appended to this
                                // list, so the wrapper must come before them, which is the order
                                // WriteXml produces.
                                case "MatrixStorage":
                                    MatrixStorage = new List<DefineMatrixStorage>();
                                    break;
                                case "DefineMatrixStorage":
                                    var matrix = new DefineMatrixStorage();
                                    // The matrix reads the rest of its own element from the same
                                    // reader, so this loop resumes after that content.
                                    matrix.ReadXml(reader);
                                    MatrixStorage.Add(matrix);
                                    break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Returns only at this object's own closing tag, so the caller's reader is
                        // left on that end element; end tags of nested elements just continue the
                        // loop.
                        if (reader.Name == "RunAutomationStorage")
                        {
                            return;
                        }
                        break;
                    default:
                        break;
                }

            }


        }

        public void WriteXml(XmlWriter writer)
        {
            // The root name is the runtime type name, and ReadXml's end-element check expects it
            // to be RunAutomationStorage.
            writer.WriteStartElement(GetType().Name);

            writer.WriteElementString("RunNr", RunNr.ToString());
            // bool.ToString writes True or False, and bool.Parse reads either back.
            writer.WriteElementString("AutomationAborted", AutomationAborted.ToString());
            writer.WriteElementString("TotalNrMeasurements", TotalNrMeasurements.ToString());
            writer.WriteElementString("TotalNrFailedMeasLastRun", TotalNrFailedMeasLastRun.ToString());

            if (MatrixStorage != null)
            {
                writer.WriteStartElement("MatrixStorage");
                foreach (DefineMatrixStorage matrix in MatrixStorage)
                {
                    matrix.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

        }

        #endregion
    }
}
