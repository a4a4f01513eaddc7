/*
 * Holds the settings of a fiducial recognition command: camera and manual options, tolerance,
 * sensor data, positions, and two fiducial lists with a selected index each. Scalar settings raise
 * change notifications, while the positions, serial number and lists are plain properties. ReadXml
 * accepts both the list format that WriteXml produces and an older layout with single base and
 * rotational fields and legacy flag names. After its read loop, ReadXml folds that older data into
 * one-item lists and combined flags. The Current getters turn a selected index into a list item,
 * correcting out-of-range indexes, and Equals compares the settings and lists item by item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.AutomationImpl;
using WELRORA.BridgeInterfaces;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// Stores all parameters for the fiducial recognition command.
    /// </summary>
    public class FiducialParameters : BaseAutomationCommandParameters, INotifyPropertyChanged, IEquatable<FiducialParameters>
    {
        /// <summary>
        /// Stays at -1 until a read or the first access through CurrentBaseFiducial turns it into
        /// 0, which raises a notification.
        /// </summary>
        private int _selectedBaseFiducial = -1; // avoid an event at the start
        private int _selectedRotationalFiducial = -1; // avoid an event at the start
        private Type _SensorType;
        private double _ForceRange;
        private bool _IsRelativeMove;
        /// <summary>
        /// The default of 1.0 applies when the XML has no Tolerance element.
        /// </summary>
        private double _Tolerance = 1.0;
        private bool _UseCamera;
        private bool _EnableRotationalCorrection;
        private bool _enableManualFiducial;
        /// <summary>
        /// Default position kept when the XML has no FiducialCameraPosition element.
        /// </summary>
        private StagePosition _fiducialCameraPosition = StagePosition.CameraFiducialRecognitionPosition;
        private bool _useCameraAutoFocusForBase;
        private bool _useCameraAutoFocusForRotation;
        private string _fiducialType;


        /// <summary>
        /// Written with type info and read back with Position.FromXml. It is omitted from XML when
        /// null.
        /// </summary>
        public Position ProgrammedFiducialStartPosition { get; set; }


        public Position PositionForRotationalCorrection { get; set; }

        /// <summary>
        /// Read back through BaseXYZPVector.FromXml and omitted from XML when null.
        /// </summary>
        public BasePELVILIAVector ProgrammedToolToCameraOffset { get; set; }

        public string SensorSerialNumber { get; set; }

        /// <summary>
        /// Both lists are non-null after ReadXml. They can still be null on an instance filled some
        /// other way, which CurrentBaseFiducial, WriteXml and Equals all check for.
        /// </summary>
        public List<Fiducial> BaseFiducials { get; set; }

        public List<Fiducial> RotationalFiducials { get; set; }

        public int SelectedBaseFiducial
        {
            get { return _selectedBaseFiducial; }
            set
            {
                if (_selectedBaseFiducial != value)
                {
                    _selectedBaseFiducial = value;
                    OnPropertyChanged("SelectedBaseFiducial");
                }
            }
        }

        public int SelectedRotationalFiducial
        {
            get { return _selectedRotationalFiducial; }
            set
            {
                if (_selectedRotationalFiducial != value)
                {
                    _selectedRotationalFiducial = value;
                    OnPropertyChanged("SelectedRotationalFiducial");
                }
            }
        }

        /// <summary>
        /// Written as the assembly-qualified name so that Type.GetType can resolve it on read.
        /// </summary>
        public Type SensorType
        {
            get { return _SensorType; }
            set
            {
                if (_SensorType != value)
                {
                    _SensorType = value;
                    OnPropertyChanged("SensorType");
                }
            }
        }

        /// <summary>
        /// Notifies only when the value changes, and is stored in XML in the "R" round-trip format.
        /// </summary>
        public Double ForceRange
        {
            get { return _ForceRange; }
            set
            {
                Double newVal = value;
                if (newVal != _ForceRange)
                {
                    _ForceRange = newVal;
                    OnPropertyChanged("ForceRange");
                }
            }
        }


        /// <summary>
        /// Gets or sets whether this is a relative move or Not. 
        /// </summary>
        public bool IsRelativeMove
        {
            get { return _IsRelativeMove; }
            set
            {
                if (_IsRelativeMove != value)
                {
                    _IsRelativeMove = value;
                    OnPropertyChanged("IsRelativeMove");
                }
            }
        }
                       
        /// <summary>
        /// Gets or sets the tolerance for programmed fiducial recognition.
        /// </summary>
        public double Tolerance
        {
            get
            {
                return _Tolerance;
            }
            set
            {
                // Notifies on every assignment, even an unchanged one. UseCamera and
                // EnableRotationalCorrection behave the same way.
                _Tolerance = value;
                OnPropertyChanged("Tolerance");
            }
        }

        /// <summary>
        /// Enable/Disable camera for calculate offset.
        /// </summary>
        public bool UseCamera
        {
            get
            {
                return _UseCamera;
            }
            set
            {
                _UseCamera = value;
                OnPropertyChanged("UseCamera");
            }
        }

        /// <summary>
        /// Enable/Disable Fiducials for rotating of wafer.
        /// </summary>
        public bool EnableRotationalCorrection
        {
            get
            {
                return _EnableRotationalCorrection;
            }
            set
            {
                _EnableRotationalCorrection = value;
                OnPropertyChanged("EnableRotationalCorrection");
            }
        }

        /// <summary>
        /// Enable/Disable manual fiducials.
        /// </summary>
        public bool EnableManualFiducial
        {
            get => _enableManualFiducial;
            set
            {
                if (_enableManualFiducial != value)
                {
                    _enableManualFiducial = value;
                    OnPropertyChanged("EnableManualFiducial");
                }
            }
        }

        /// <summary>
        /// Gets or sets the fiducial camera position.
        /// </summary>
        /// <value>The fiducial camera position.</value>
        public StagePosition FiducialCameraPosition
        {
            get => _fiducialCameraPosition;
            set
            {
                if (value != _fiducialCameraPosition)
                {
                    _fiducialCameraPosition = value;
                    OnPropertyChanged("FiducialCameraPosition");
                }
            }
        }

        public bool UseCameraAutoFocusForBase
        {
            get => _useCameraAutoFocusForBase;
            set
            {
                if (_useCameraAutoFocusForBase != value)
                {
                    _useCameraAutoFocusForBase = value;
                    OnPropertyChanged(nameof(UseCameraAutoFocusForBase));
                }
            }
        }

        public bool UseCameraAutoFocusForRotation
        {
            get => _useCameraAutoFocusForRotation;
            set
            {
                if (_useCameraAutoFocusForRotation != value)
                {
                    _useCameraAutoFocusForRotation = value;
                    OnPropertyChanged(nameof(UseCameraAutoFocusForRotation));
                }
            }
        }

        public string FiducialType
        {
            get => _fiducialType;
            set
            {
                if (_fiducialType == value)
                    return;
                _fiducialType = value;
                OnPropertyChanged("FiducialType");
            }
        }

        /// <summary>
        /// A selected index past the end resets the selection to 0 and returns null for this call.
        /// The next call then returns the first fiducial. A negative index selects the first fiducial.
        /// </summary>
        public Fiducial CurrentBaseFiducial
        {
            get
            {
                // A null or empty list gives null and leaves the selection untouched.
                if (BaseFiducials == null || BaseFiducials.Count == 0)
                    return null;
                // Writing the index from inside a getter raises SelectedBaseFiducial's change
                // notification, so merely reading this property can notify listeners.
                if (SelectedBaseFiducial < 0)
                    SelectedBaseFiducial = 0;
                if (BaseFiducials.Count <= SelectedBaseFiducial)
                {
                    SelectedBaseFiducial = 0;
                    return null;
                }
                return BaseFiducials[SelectedBaseFiducial];
            }
        }

        /// <summary>
        /// Uses the same index handling as CurrentBaseFiducial, applied to RotationalFiducials and
        /// SelectedRotationalFiducial. A negative index becomes 0, and an index past the end resets
        /// to 0 and returns null for that call. Both changes raise a notification.
        /// </summary>
        public Fiducial CurrentRotationalFiducial
        {
            get
            {
                if (RotationalFiducials == null || RotationalFiducials.Count == 0)
                    return null;
                if (SelectedRotationalFiducial < 0)
                    SelectedRotationalFiducial = 0;
                if (RotationalFiducials.Count <= SelectedRotationalFiducial)
                {
                    SelectedRotationalFiducial = 0;
                    return null;
                }
                return RotationalFiducials[SelectedRotationalFiducial];
            }
        }

        /// <summary>
        /// Reads from XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void ReadXml(XmlReader reader)
        {
            // These legacy fiducials collect the single-fiducial fields of the older layout. Each
            // starts named with its resource prefix plus " 1" and with Order 1.
            Fiducial baseFiducial = new Fiducial(Fiducial.BaseFiducialName, 1);
            Fiducial rotationFiducial = new Fiducial(Fiducial.RotationalFiducialName, 1);
            // Set when the older layout supplied enough data to keep the matching legacy fiducial
            // after the loop.
            bool inicBaseFid = false;
            bool inicRotationFid = false;
            // Preset so that files without a FiducialType element end up with this type. A
            // FiducialType element read later overrides it.
            FiducialType = "FiducialRecognitionApiImplWithSyvelia";
            // Stops at the end tag named GenericRootElementName or at the end of input. Other end
            // tags are stepped over by the EndElement case below.
            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Name == GenericRootElementName))
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Read all settings.
                        switch (reader.Name)
                        {
                            case "PositionForRotationalCorrection":
                                PositionForRotationalCorrection = Position.FromXml(reader);
                                break;
                            case "ProgrammedFiducialStartPosition":
                                ProgrammedFiducialStartPosition = Position.FromXml(reader);
                                break;
                            case "IsRelativeMove":
                                IsRelativeMove = bool.Parse(reader.ReadElementString());
                                break;
                            case "BaseFiducialFileName":
                                reader.ReadElementString(); // no longer needed, because we use fiducial list.
                                break;
                            case "RotationalFiducialFileName":
                                reader.ReadElementString(); // no longer needed, because we use fiducial list.
                                break;
                            case "EnableFiducialForOffset":
                                // Older element name for UseCamera, which is assigned outright.
                                UseCamera = bool.Parse(reader.ReadElementString());
                                break;
                            case "EnableFiducialForRotationalCorrection":
                            {
                                // The legacy rotational flag is OR-ed into UseCamera only when
                                // UseCamera is still false. If EnableFiducialForOffset appears
                                // after this element, its value replaces the combination.
                                var useCameraForRotationalCorrection = bool.Parse(reader.ReadElementString());
                                if (!UseCamera)
                                    UseCamera = useCameraForRotationalCorrection;
                                break;
                            }
                            case "EnableManualBaseFiducial":
                                EnableManualFiducial = bool.Parse(reader.ReadElementString());
                                break;
                            case "EnableManualRotationalFiducial":
                            {
                                // Follows the same OR rule for the manual flags. A true rotational
                                // value can only turn EnableManualFiducial on, and a later
                                // EnableManualBaseFiducial overwrites the result.
                                var enableManualRotationalFiducial = bool.Parse(reader.ReadElementString());
                                if (!EnableManualFiducial)
                                    EnableManualFiducial = enableManualRotationalFiducial;
                                break;
                            }
                            case "Tolerance":
                                Tolerance = double.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
                                break;
                            case "UseCamera":
                                UseCamera = bool.Parse(reader.ReadElementString());
                                break;
                            case "UseCameraAutoFocusForBase":
                                UseCameraAutoFocusForBase = bool.Parse(reader.ReadElementString());
                                break;
                            case "UseCameraAutoFocusForRotation":
                                UseCameraAutoFocusForRotation = bool.Parse(reader.ReadElementString());
                                break;
                            case "EnableRotationalCorrection":
                                EnableRotationalCorrection = bool.Parse(reader.ReadElementString());
                                break;
                            case "FiducialType":
                                FiducialType = reader.ReadElementString();
                                break;
                            case "BaseFiducials":
                                // ReadFiducialsListFromXML consumes everything up to the closing
                                // BaseFiducials tag. An unterminated list yields null, which
                                // becomes an empty list after the loop.
                                BaseFiducials = Fiducial.ReadFiducialsListFromXML(reader, "BaseFiducials", Fiducial.BaseFiducialName);
                                break;
                            case "SelectedBaseFiducial":
                                // The index is taken as stored. An out-of-range value is corrected
                                // only when CurrentBaseFiducial is read, or replaced by 0 if
                                // legacy migration runs.
                                SelectedBaseFiducial = int.Parse(reader.ReadElementString());
                                break;
                            case "RotationalFiducials":
                                RotationalFiducials = Fiducial.ReadFiducialsListFromXML(reader, "RotationalFiducials", Fiducial.RotationalFiducialName);
                                break;
                            case "SelectedRotationalFiducial":
                                SelectedRotationalFiducial = int.Parse(reader.ReadElementString());
                                break;
                            case "BaseOffsetX":
                            {
                                // TryParse means unparseable text leaves OffsetX null but still
                                // marks the legacy base fiducial as present. BaseOffsetY below
                                // throws on bad text instead.
                                if (double.TryParse(reader.ReadElementString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double baseOffsetX))
                                    baseFiducial.OffsetX = baseOffsetX;
                                inicBaseFid = true;
                                break;
                            }
                            case "BaseOffsetY":
                                baseFiducial.OffsetY = double.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
                                break;
                            case "RotationalOffsetX":
                                // The rotational offsets alone do not mark the legacy rotational
                                // fiducial as present; only RotationalFiducialParameters does.
                                rotationFiducial.OffsetX = double.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
                                break;
                            case "RotationalOffsetY":
                                rotationFiducial.OffsetY = double.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
                                break;
                            case "BaseExposureParameters":
                                baseFiducial.ExposureParameters = Convert.FromBase64String(reader.ReadElementString());
                                break;
                            case "BaseFiducialParameters":
                                // Like BaseOffsetX, the parameters mark the legacy base fiducial
                                // as present.
                                baseFiducial.TheFiducialParameters = Convert.FromBase64String(reader.ReadElementString());
                                inicBaseFid = true;
                                break;
                            case "BaseFiducialImage":
                                baseFiducial.FiducialImage = Convert.FromBase64String(reader.ReadElementString());
                                break;
                            case "RotationalExposureParameters":
                                rotationFiducial.ExposureParameters = Convert.FromBase64String(reader.ReadElementString());
                                break;
                            case "RotationalFiducialParameters":
                                rotationFiducial.TheFiducialParameters = Convert.FromBase64String(reader.ReadElementString());
                                inicRotationFid = true;
                                break;
                            case "RotationalFiducialImage":
                                rotationFiducial.FiducialImage = Convert.FromBase64String(reader.ReadElementString());
                                break;
                            case "RelativeBasePositionFromCamera":
                                baseFiducial.RelativePositionOffset = Position.FromXml(reader);
                                break;
                            case "RelativeRotaPositionFromCamera":
                                rotationFiducial.RelativePositionOffset = Position.FromXml(reader);
                                break;
                            case "ProgrammedToolToCameraOffset":
                                ProgrammedToolToCameraOffset = BaseXYZPVector.FromXml(reader);
                                break;
                            case "SensorType":
                                {
                                    // ReadString returns the element's text, and the EndElement
                                    // case then steps over the closing tag.
                                    var sensorTypeAsString = reader.ReadString();
                                    // The first lookup resolves the assembly-qualified name that
                                    // WriteXml stores. If it returns null, the legacy partial-name
                                    // lookup is tried.
                                    SensorType = Type.GetType(sensorTypeAsString);
                                    if (SensorType == null) // for backward compatibility
                                        SensorType = AutomationImplUtils.LegacyPartialSensorTypeNameToSensorType(sensorTypeAsString);
                                    break;
                                }
                            case "ForceRange":
                                ForceRange = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "SensorSerialNumber":
                                SensorSerialNumber = reader.ReadString();
                                break;
                            case "FiducialCameraPosition":
                                // Parsed by enum member name, matching
                                // FiducialCameraPosition.ToString() in WriteXml. An unknown name
                                // makes Enum.Parse throw.
                                FiducialCameraPosition = (StagePosition)Enum.Parse(typeof(StagePosition), reader.ReadString());
                                break;
                            case "EnableManualFiducial":
                                EnableManualFiducial = bool.Parse(reader.ReadElementString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        break;
                }
            }

            // Legacy data becomes a one-item list only when no list element supplied any
            // fiducials, so a non-empty BaseFiducials list wins and the legacy fields are dropped.
            // For example, an old file with BaseFiducialParameters and no BaseFiducials produces a
            // list holding one base fiducial with Order 1, and the selection becomes 0.
            if (inicBaseFid)
            {
                if (BaseFiducials == null || BaseFiducials.Count == 0)
                {
                    if (baseFiducial != null)
                    {
                        BaseFiducials = new List<Fiducial>();
                        BaseFiducials.Add(baseFiducial);
                        // The selection is set to the only item, replacing any
                        // SelectedBaseFiducial value read earlier.
                        SelectedBaseFiducial = 0;
                    }
                }
            }

            if (inicRotationFid)
            {
                if (RotationalFiducials == null || RotationalFiducials.Count == 0)
                {
                    if (rotationFiducial != null)
                    {
                        RotationalFiducials = new List<Fiducial>();
                        RotationalFiducials.Add(rotationFiducial);
                        // The same reset applies to the rotational selection when the legacy
                        // rotational fiducial is used.
                        SelectedRotationalFiducial = 0;
                    }
                }
            }
            // Both lists are non-null after every read, and empty when nothing was found.
            if (BaseFiducials == null)
                BaseFiducials = new List<Fiducial>();
            if (RotationalFiducials == null)
                RotationalFiducials = new List<Fiducial>();
        }

        /// <summary>
        /// Writes to XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void WriteXml(XmlWriter writer)
        {
            // Emits only the list format and never writes the legacy element names, so reading an
            // old file and writing it back converts it.
            writer.WriteStartElement(GetType().Name);

            // Write all settings.
            if (PositionForRotationalCorrection != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "PositionForRotationalCorrection", PositionForRotationalCorrection);
            writer.WriteElementString("IsRelativeMove", IsRelativeMove.ToString(CultureInfo.InvariantCulture));
            if (ProgrammedFiducialStartPosition != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "ProgrammedFiducialStartPosition", ProgrammedFiducialStartPosition);
            if (ProgrammedToolToCameraOffset != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "ProgrammedToolToCameraOffset", ProgrammedToolToCameraOffset);
            // The assembly-qualified name lets ReadXml resolve the type with Type.GetType without
            // the legacy fallback.
            if (SensorType != null)
                writer.WriteElementString("SensorType", SensorType.AssemblyQualifiedName);

            // A null or empty list is omitted together with its selected index. On read, the list
            // then becomes empty, and the index keeps whatever value the instance already had.
            if (BaseFiducials != null && BaseFiducials.Count > 0)
            {
                writer.WriteStartElement("BaseFiducials");
                Fiducial.WriteFiducialstListToXML(BaseFiducials, writer);
                writer.WriteEndElement();//BaseFiducials
                writer.WriteElementString("SelectedBaseFiducial", SelectedBaseFiducial.ToString());
            }

            if (RotationalFiducials != null && RotationalFiducials.Count > 0)
            {
                writer.WriteStartElement("RotationalFiducials");
                Fiducial.WriteFiducialstListToXML(RotationalFiducials, writer);
                writer.WriteEndElement();//RotationalFiducials
                writer.WriteElementString("SelectedRotationalFiducial", SelectedRotationalFiducial.ToString());
            }
            // Doubles use the "R" format with the invariant culture, so double.Parse in ReadXml
            // recovers the identical value.
            writer.WriteElementString("ForceRange", ForceRange.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("SensorSerialNumber", SensorSerialNumber);
            writer.WriteElementString("Tolerance", Tolerance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("UseCamera", UseCamera.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableRotationalCorrection", EnableRotationalCorrection.ToString());
            writer.WriteElementString("EnableManualFiducial", EnableManualFiducial.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("FiducialCameraPosition", FiducialCameraPosition.ToString());
            writer.WriteElementString("UseCameraAutoFocusForBase", UseCameraAutoFocusForBase.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("UseCameraAutoFocusForRotation", UseCameraAutoFocusForRotation.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("FiducialType", FiducialType);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Ignores SensorType, ForceRange, SensorSerialNumber and both selected indexes. Every
        /// other property declared in this class must match.
        /// </summary>
        public bool Equals(FiducialParameters other)
        {
            if (IsRelativeMove != other.IsRelativeMove)
                return false;

            // Exactly one null list means unequal, while two null lists count as equal for that
            // list.
            if (BaseFiducials != null && other.BaseFiducials == null || BaseFiducials == null && other.BaseFiducials != null)
                return false;

            if (BaseFiducials != null && other.BaseFiducials != null)
            {
                if (BaseFiducials.Count != other.BaseFiducials.Count)
                    return false;

                // Items are compared pairwise in order through Fiducial.Equals. The same fiducials
                // in a different order are unequal, and differences in blobs or images are not
                // detected.
                for (int i = 0; i < BaseFiducials.Count; i++)
                {
                    if (!BaseFiducials[i].Equals(other.BaseFiducials[i]))
                    {
                        return false;
                    }
                }
            }

            if (RotationalFiducials != null && other.RotationalFiducials == null || RotationalFiducials == null && other.RotationalFiducials != null)
                return false;

            if (RotationalFiducials != null && other.RotationalFiducials != null)
            {
                if (RotationalFiducials.Count != other.RotationalFiducials.Count)
                    return false;

                for (int i = 0; i < RotationalFiducials.Count; i++)
                {
                    if (!RotationalFiducials[i].Equals(other.RotationalFiducials[i]))
                    {
                        return false;
                    }
                }
            }

            // Tolerance is compared exactly, with no epsilon.
            if (Tolerance != other.Tolerance)
                return false;

            if (UseCamera != other.UseCamera)
                return false;

            if (UseCameraAutoFocusForBase != other.UseCameraAutoFocusForBase)
                return false;

            if (UseCameraAutoFocusForRotation != other.UseCameraAutoFocusForRotation)
                return false;

            if (EnableRotationalCorrection != other.EnableRotationalCorrection)
                return false;

            if (EnableManualFiducial != other.EnableManualFiducial)
                return false;

            if (FiducialCameraPosition != other.FiducialCameraPosition)
                return false;

            if (FiducialType != other.FiducialType)
                return false;

            // When this position is null, the other must be null too. When it is set, the result
            // comes from the position's own Equals with the other value, which may be null.
            if (ProgrammedFiducialStartPosition == null && other.ProgrammedFiducialStartPosition != null)
                return false;

            if (ProgrammedFiducialStartPosition != null && !ProgrammedFiducialStartPosition.Equals(other.ProgrammedFiducialStartPosition))
                return false;

            if (PositionForRotationalCorrection == null && other.PositionForRotationalCorrection != null)
                return false;

            if (PositionForRotationalCorrection != null && !PositionForRotationalCorrection.Equals(other.PositionForRotationalCorrection))
                return false;

            if (ProgrammedToolToCameraOffset == null && other.ProgrammedToolToCameraOffset != null)
                return false;

            // Uses the same null handling as the two positions above, applied to the
            // tool-to-camera offset.
            if (ProgrammedToolToCameraOffset != null && !ProgrammedToolToCameraOffset.Equals(other.ProgrammedToolToCameraOffset))
                return false;

            return true;
        }
    }
}
