/*
 * Holds the settings for one sensor: four tool-to-camera offsets, four named positions, the
 * clean-tool procedure parameters, a Z value for the calibration work area, and a test counter
 * with its warning limits. It reads and writes itself as XML, compares by the values of these
 * members, and hashes the same members. Through ISensorSpecificInfo it also exposes the touchdown
 * test vector. The constructor creates every offset and position, because ReadXml reads into those
 * existing objects instead of creating new ones.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;


namespace WELRORA.CondorSigma
{

    public class SensorSpecificStorage : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<SensorSpecificStorage>, ISensorSpecificInfo
    {

        private BaseXYZPVector _offsetFromToolToCameraLeft;

        /// <summary>
        /// Raises PropertyChanged only when the new value differs under the != operator.
        /// </summary>
        public BaseXYZPVector OffsetFromToolToCameraLeft
        {
            get { return _offsetFromToolToCameraLeft;}
            set
            { 
                if(_offsetFromToolToCameraLeft!= value)
                {
                    _offsetFromToolToCameraLeft= value;
                    OnPropertyChanged(nameof(OffsetFromToolToCameraLeft));
                }
            }
        }
        /// <summary>
        /// The other three offsets and the positions are auto-properties, so replacing them raises
        /// no PropertyChanged.
        /// </summary>
        public BaseXYZPVector OffsetFromToolToCameraRight { get; set; }
        public BaseXYZPVector OffsetFromToolToCameraLeftLeft { get; set; }
        public BaseXYZPVector OffsetFromToolToCameraRightRight { get; set; }

        /// <summary>
        /// The constructor creates each position with its display name. ReadXml reads into these
        /// instances.
        /// </summary>
        public SensorSpecificPosition InitialPosition { get; set; }
        public SensorSpecificPosition UnloadPosition { get; set; }
        public SensorSpecificPosition CleanPosition { get; set; }

        private CleanToolProcedureParameters _cleanToolProcedureParameters;
        /// <summary>
        /// The constructor does not create this object, so it stays null until it is read from XML
        /// or set. WriteXml and GetHashCode skip it while it is null.
        /// </summary>
        public CleanToolProcedureParameters CleanToolProcedureParameters
        {
            get { return _cleanToolProcedureParameters;}
            set
            { 
                if(_cleanToolProcedureParameters!= value)
                {
                    _cleanToolProcedureParameters= value;
                    OnPropertyChanged(nameof(CleanToolProcedureParameters));
                }
            }
        }

        public SensorSpecificPosition TouchdownTestPosition { get; set; }

        /// <summary>
        /// With this false, both ShouldShowToolChangeWarning and ToolChangeNeeded are false
        /// whatever the counts are.
        /// </summary>
        private bool _enableWarningAfterNrOfTests = false;
        public bool EnableWarningAfterNrOfTests
        {
            get { return _enableWarningAfterNrOfTests; }
            set
            {
                if (_enableWarningAfterNrOfTests != value)
                {
                    _enableWarningAfterNrOfTests = value;
                    OnPropertyChanged(nameof(EnableWarningAfterNrOfTests));
                }
            }
        }
        private int _allowedNrOfTests;
        /// <summary>
        /// The test count at which a tool change is needed.
        /// </summary>
        public int AllowedNrOfTests
        {
            get { return _allowedNrOfTests; }
            set
            {
                if (_allowedNrOfTests != value)
                {
                    _allowedNrOfTests = value;
                    OnPropertyChanged(nameof(AllowedNrOfTests));
                }
            }
        }
        private int _warningMargin;
        /// <summary>
        /// How many tests before AllowedNrOfTests the warning starts.
        /// </summary>
        public int WarningMargin
        {
            get { return _warningMargin; }
            set
            {
                if (_warningMargin != value)
                {
                    _warningMargin = value;
                    OnPropertyChanged(nameof(WarningMargin));
                }
            }
        }

        /// <summary>
        /// Stored in XML as invariant-culture round-trip text.
        /// </summary>
        private double _calibrationMaxWorkAreaZ;
        public double CalibrationMaxWorkAreaZ
        {
            get { return _calibrationMaxWorkAreaZ; }
            set
            {
                if (_calibrationMaxWorkAreaZ != value)
                {
                    _calibrationMaxWorkAreaZ = value;
                    OnPropertyChanged(nameof(CalibrationMaxWorkAreaZ));
                }
            }
        }
        private int _nrOfTests;
        /// <summary>
        /// Number of tests counted so far. It is compared against AllowedNrOfTests and
        /// WarningMargin.
        /// </summary>
        public int NrOfTests
        {
            get { return _nrOfTests; }
            set
            {
                if (_nrOfTests != value)
                {
                    _nrOfTests = value;
                    OnPropertyChanged(nameof(NrOfTests));
                }
            }
        }



        /// <summary>
        /// For example, with AllowedNrOfTests 1000 and WarningMargin 50, the warning shows from 950
        /// tests on. No PropertyChanged is raised for this value when the counts change.
        /// </summary>
        public bool ShouldShowToolChangeWarning
        {
            get
            {
                return (EnableWarningAfterNrOfTests && NrOfTests >= AllowedNrOfTests-WarningMargin);
            }
        }
        /// <summary>
        /// With AllowedNrOfTests 1000, this becomes true at exactly 1000 tests, 50 tests after the
        /// warning in the example above.
        /// </summary>
        public bool ToolChangeNeeded
        {
            get
            {
                return (EnableWarningAfterNrOfTests && NrOfTests >= AllowedNrOfTests);
            }
        }

        #region ISensorSpecificInfo

        /// <summary>
        /// The interface sees only the vector of the touchdown position, not its name.
        /// </summary>
        BasePELVILIAVector ISensorSpecificInfo.TouchdownTestPosition
        {
            get
            {
                return TouchdownTestPosition.Vector;
            }
        }

        #endregion

        public SensorSpecificStorage()
        {
            OffsetFromToolToCameraLeft = new BaseXYZPVector();
            OffsetFromToolToCameraRight = new BaseXYZPVector();
            OffsetFromToolToCameraLeftLeft = new BaseXYZPVector();
            OffsetFromToolToCameraRightRight = new BaseXYZPVector();
            InitialPosition = new SensorSpecificPosition("Initial position");
            UnloadPosition = new SensorSpecificPosition("Unload position");
            CleanPosition = new SensorSpecificPosition("Clean position");
            TouchdownTestPosition = new SensorSpecificPosition("Touchdown test position");
        }



        /// <summary>
        /// Only the initial and unload positions count here; the clean and touchdown positions are
        /// not checked.
        /// </summary>
        internal bool InitialAndUnloadPositionHaveDefaultValues()
        {
            if (!InitialPosition.HasDefaultValue())
            {
                return false;
            }
            if (!UnloadPosition.HasDefaultValue())
            {
                return false;
            }
            return true;
        }

        #region IXmlSerializable

        public XmlSchema? GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads child elements until the end tag of the enclosing element. Each known element
        /// fills one property. Simple values are read as text, and the offsets and positions read
        /// their own content into the existing objects. An exception on one node is reported, and
        /// reading goes on with the next node, so that property keeps its earlier value.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Set when a step already left the reader on the next node, which Read would skip.
            bool onNextNode = false;
            // When onNextNode is set, Read is skipped because the reader already sits on an
            // unprocessed node.
            while (onNextNode || reader.Read())
            {
                onNextNode = false;
                try
                {
                    switch (reader.NodeType)
                    {

                        case XmlNodeType.Element:
                            {
                                // An empty element such as <NrOfTests/> is skipped, so the
                                // property keeps the value it had.
                                if (!reader.IsEmptyElement)
                                {
                                    string namee = reader.Name;
                                    switch (namee)
                                    {
                                        case "OffsetFromToolToCameraLeft":
                                            OffsetFromToolToCameraLeft.ReadXml(reader);
                                            break;
                                        case "OffsetFromToolToCameraRight":
                                            OffsetFromToolToCameraRight.ReadXml(reader);
                                            break;
                                        case "OffsetFromToolToCameraLeftLeft":
                                            OffsetFromToolToCameraLeftLeft.ReadXml(reader);
                                            break;
                                        case "OffsetFromToolToCameraRightRight":
                                            OffsetFromToolToCameraRightRight.ReadXml(reader);
                                            break;
                                        case "InitialPosition":
                                            InitialPosition.ReadXml(reader, namee);
                                            break;
                                        case "UnloadPosition":
                                            UnloadPosition.ReadXml(reader, namee);
                                            break;
                                        case "CleanPosition":
                                            CleanPosition.ReadXml(reader, namee);
                                            break;
                                        case "CleanToolProcedureParameters":
                                            // Replaces the whole object, while the offsets and
                                            // positions are filled in place.
                                            CleanToolProcedureParameters = CleanToolProcedureParameters.FromXml(reader);
                                            break;
                                        case "TouchdownTestPosition":
                                            TouchdownTestPosition.ReadXml(reader, namee);
                                            break;
                                        case "EnableWarningAfterNrOfTests":
                                            // bool.Parse accepts "True" and "False" in any case,
                                            // which matches the bool.ToString output that WriteXml
                                            // writes.
                                            EnableWarningAfterNrOfTests = bool.Parse(reader.ReadString());
                                            break;
                                        case "WarningMargin":
                                        // Both names fill WarningMargin; WriteXml writes only
                                        // WarningMargin.
                                        case "WarnAfterNrOfTests":
                                            WarningMargin = int.Parse(reader.ReadString());
                                            break;
                                        // Both names fill AllowedNrOfTests; WriteXml writes only
                                        // AllowedNrOfTests.
                                        case "AllowedNrOfTest":
                                        case "AllowedNrOfTests":
                                            AllowedNrOfTests = int.Parse(reader.ReadString());
                                            break;
                                        case "CalibrationMaxWorkAreaZ":
                                            // Remark: This must remain in string format due to compatibility issue.
                                            CalibrationMaxWorkAreaZ = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                            break;
                                        case "NrOfTests":
                                            NrOfTests = int.Parse(reader.ReadString());
                                            break;
                                        //Obsolete; should be removed after some time
                                        case "ToolWidth":
                                            // This one was here previously, but was never used anywhere
                                            // It must remain here for compatibility reasons
                                            double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                            break;
                                        case "ToolDepth":
                                            // This one was here previously, but was never used anywhere
                                            // It must remain here for compatibility reasons
                                            double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                            break;
                                        default:
                                            // Any other element name goes to
                                            // XmlUtils.HandleUnhandledElement together with this
                                            // type.
                                            XmlUtils.HandleUnhandledElement(reader, namee, GetType());
                                            break;
                                    }
                                    // Values stop on their own end tag; the nested objects read theirs
                                    // as well and stop on the next node.
                                    onNextNode = reader.NodeType != XmlNodeType.EndElement || reader.Name != namee;
                                }
                            }
                            break;
                        // End tags that reach this point belong to the nested objects or to the
                        // enclosing element.
                        case XmlNodeType.EndElement:
                            {
                                switch (reader.Name)
                                {
                                    case "OffsetFromToolToCameraLeft":
                                    case "OffsetFromToolToCameraRight":
                                    case "OffsetFromToolToCameraLeftLeft":
                                    case "OffsetFromToolToCameraRightRight":
                                    case "InitialPosition":
                                    case "UnloadPosition":
                                    case "CleanPosition":
                                    case "TouchdownTestPosition":
                                        // ReadEndElement already moves to the next node, so the
                                        // next Read must be skipped.
                                        reader.ReadEndElement();
                                        onNextNode = true;
                                        break;
                                    default:
                                        // Any other end tag is taken as the end of this object. It
                                        // is consumed, and reading stops with the reader on the
                                        // node after it.
                                        reader.ReadEndElement();
                                        return;
                                }
                            }
                            break;
                       
                    }
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc, false);
                }
            }
        }

        /// <summary>
        /// Nested objects that are null are left out, while the simple values are always written.
        /// The writing order differs from the order ReadXml handles them in, which does not matter
        /// because ReadXml matches elements by name.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (OffsetFromToolToCameraLeft != null)
            {
                writer.WriteStartElement("OffsetFromToolToCameraLeft");
                OffsetFromToolToCameraLeft.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (OffsetFromToolToCameraRight != null)
            {
                writer.WriteStartElement("OffsetFromToolToCameraRight");
                OffsetFromToolToCameraRight.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (OffsetFromToolToCameraLeftLeft != null)
            {
                writer.WriteStartElement("OffsetFromToolToCameraLeftLeft");
                OffsetFromToolToCameraLeftLeft.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (OffsetFromToolToCameraRightRight != null)
            {
                writer.WriteStartElement("OffsetFromToolToCameraRightRight");
                OffsetFromToolToCameraRightRight.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (InitialPosition != null)
            {
                writer.WriteStartElement("InitialPosition");
                InitialPosition.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (UnloadPosition != null)
            {
                writer.WriteStartElement("UnloadPosition");
                UnloadPosition.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (CleanPosition != null)
            {
                writer.WriteStartElement("CleanPosition");
                CleanPosition.WriteXml(writer);
                writer.WriteEndElement();
            }
            if(TouchdownTestPosition!=null)
            {
                writer.WriteStartElement("TouchdownTestPosition");
                TouchdownTestPosition.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteElementString("EnableWarningAfterNrOfTests", EnableWarningAfterNrOfTests.ToString());
            writer.WriteElementString("AllowedNrOfTests", AllowedNrOfTests.ToString());
            writer.WriteElementString("WarningMargin", WarningMargin.ToString());

            // Remark: This must remain in string format due to compatibility issue.
            writer.WriteElementString("CalibrationMaxWorkAreaZ", CalibrationMaxWorkAreaZ.ToString("R", CultureInfo.InvariantCulture));

            writer.WriteElementString("NrOfTests", NrOfTests.ToString());
            if (CleanToolProcedureParameters != null)
            {
                writer.WriteStartElement("CleanToolProcedureParameters");
                CleanToolProcedureParameters.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion

        #region IEquatable

        /// <summary>
        /// Compares the simple values first and then the nested objects. Doubles are compared
        /// exactly, with no tolerance.
        /// </summary>
        public bool Equals(SensorSpecificStorage? other)
        {
            if (other is null)
            {
                return false;
            }
            if (CalibrationMaxWorkAreaZ != other.CalibrationMaxWorkAreaZ)
            {
                return false;
            }
            if (EnableWarningAfterNrOfTests != other.EnableWarningAfterNrOfTests)
            {
                return false;
            }
            if (WarningMargin != other.WarningMargin)
            {
                return false;
            }
            if (AllowedNrOfTests != other.AllowedNrOfTests)
            {
                return false;
            }
            if (NrOfTests != other.NrOfTests)
            {
                return false;
            }
            if (!Utils.Equals<BaseXYZPVector>(OffsetFromToolToCameraLeft, other.OffsetFromToolToCameraLeft))
            {
                return false;
            }
            if (!Utils.Equals<BaseXYZPVector>(OffsetFromToolToCameraRight, other.OffsetFromToolToCameraRight))
            {
                return false;
            }
            if (!Utils.Equals<BaseXYZPVector>(OffsetFromToolToCameraLeftLeft, other.OffsetFromToolToCameraLeftLeft))
            {
                return false;
            }
            if (!Utils.Equals<BaseXYZPVector>(OffsetFromToolToCameraRightRight, other.OffsetFromToolToCameraRightRight))
            {
                return false;
            }
            if (!Utils.Equals<SensorSpecificPosition>(InitialPosition, other.InitialPosition))
            {
                return false;
            }
            if (!Utils.Equals<SensorSpecificPosition>(UnloadPosition, other.UnloadPosition))
            {
                return false;
            }
            if (!Utils.Equals<SensorSpecificPosition>(CleanPosition, other.CleanPosition))
            {
                return false;
            }
            if (!Utils.Equals<SensorSpecificPosition>(TouchdownTestPosition, other.TouchdownTestPosition))
            {
                return false;
            }
            if (!Utils.Equals<CleanToolProcedureParameters>(CleanToolProcedureParameters, other.CleanToolProcedureParameters))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The "is not" check also returns false for null, so the cast below always succeeds.
        /// </summary>
        public override bool Equals(object? other)
        {
            if (other is not SensorSpecificStorage)
            {
               return false;
            }
            return Equals((SensorSpecificStorage)other);
        } 

        /// <summary>
        /// Combines the hashes of the same members that Equals compares. Nested objects that are
        /// null add nothing.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            hash ^= this.CalibrationMaxWorkAreaZ.GetHashCode();
            hash ^= this.NrOfTests.GetHashCode();
            hash ^= this.AllowedNrOfTests.GetHashCode();
            hash ^= this.WarningMargin.GetHashCode();
            hash ^= this.EnableWarningAfterNrOfTests.GetHashCode();
            if (OffsetFromToolToCameraLeft != null)
            {
                hash ^= OffsetFromToolToCameraLeft.GetHashCode();
            }
            if (OffsetFromToolToCameraRight != null)
            {
                hash ^= OffsetFromToolToCameraRight.GetHashCode();
            }
            if (OffsetFromToolToCameraLeftLeft != null)
            {
                hash ^= OffsetFromToolToCameraLeftLeft.GetHashCode();
            }
            if (OffsetFromToolToCameraRightRight != null)
            {
                hash ^= OffsetFromToolToCameraRightRight.GetHashCode();
            }
            if (InitialPosition != null)
            {
                hash ^= this.InitialPosition.GetHashCode();
            }
            if (UnloadPosition != null)
            {
                hash ^= this.UnloadPosition.GetHashCode();
            }
            if (CleanPosition != null)
            {
                hash ^= this.CleanPosition.GetHashCode();
            }
            if (TouchdownTestPosition != null)
            {
                hash ^= this.TouchdownTestPosition.GetHashCode();
            }
            if (CleanToolProcedureParameters != null)
            {
                hash += this.CleanToolProcedureParameters.GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// The offsets appear only when they are not at their defaults. The four positions are
        /// always appended, separated by ';'. The counter values and the clean-tool parameters are
        /// not included.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (!this.OffsetFromToolToCameraLeft.IsDefault())
            {
                sb.AppendFormat("{0}: {1};", "OffsetFromToolToCameraLeft", (object)this.OffsetFromToolToCameraLeft);
            }
            if (!this.OffsetFromToolToCameraRight.IsDefault())
            {
                sb.AppendFormat("{0}: {1};", "OffsetFromToolToCameraRight", (object)this.OffsetFromToolToCameraRight);
            }
            if (!this.OffsetFromToolToCameraLeftLeft.IsDefault())
            {
                sb.AppendFormat("{0}: {1};", "OffsetFromToolToCameraLeftLeft", (object)this.OffsetFromToolToCameraLeftLeft);
            }
            if (!this.OffsetFromToolToCameraRightRight.IsDefault())
            {
                sb.AppendFormat("{0}: {1};", "OffsetFromToolToCameraRightRight", (object)this.OffsetFromToolToCameraRightRight);
            }

            sb.Append(this.InitialPosition);
            sb.Append(';');
            sb.Append(this.UnloadPosition);
            sb.Append(';');
            sb.Append(this.CleanPosition);
            sb.Append(';');
            sb.Append(this.TouchdownTestPosition);
            return sb.ToString();
        }

        #endregion

    }
}
