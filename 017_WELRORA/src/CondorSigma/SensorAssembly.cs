/*
 * Represents one instrument module that pairs an optional tool with an optional sensor, and works
 * out combined limits such as maximum force, collision detect force and landing speed from
 * whichever of the two is present. The configuration goes to XML and back: GetConfigAsBytes and
 * Store write it to the image store set by AssociateStore, and SetConfigFromBytes reads it back,
 * falling back to defaults for front-end data. CompleteConfigurationBackup writes the same XML to
 * files and adds a separate front-end backup. A shared writingToAFile flag, set only during that
 * backup, tells WriteXml whether to embed the front-end eeprom. Store needs AssociateStore to have
 * been called first, otherwise it throws after serializing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.FrontEnd;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SensorAssemblies;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Instrument modules (ISensorAssembly) that combines the control of all of the pages/channels (ISensors) 
    /// with the management of a contact sensor (ITool) 
    /// </summary>
    public sealed class SensorAssembly : SimpleINotifyPropertyChangedImplementation,
                                         ISensorAssembly,
                                         IXmlSerializableConfiguration,
                                         INameProvider,
                                         ISelfStorable,
                                         INameProviderFrontEnd,
                                         IXmlSerializable,
                                         IEquatable<SensorAssembly>
    {
        /// <summary>
        /// Destination for Store. It is assigned only through AssociateStore and stays null until
        /// then, so Store throws a SensorAssemblyException if it is called earlier.
        /// </summary>
        ImageStoreForSensorAssembly imageStoreForSensorAssembly;

        #region ISensorAssembly implementation

        /// <summary>
        /// Root element name used by GetConfigAsBytes and GenerateSensorAssemblyFiles. ReadXml
        /// passes over it without action so that its children are parsed.
        /// </summary>
        public const string GenericRootElementName = "SensorAssembly";

        /// <summary>
        /// True when filter is operational
        /// </summary>
        public bool Available => SensorState == SensorState.NoError;

        /// <summary>
        /// Name of the attached sensor.
        /// In the case when no sensor is attached it is "<No sensor>"
        /// </summary>
        public string Name => Sensor != null ? Sensor.Name : (SensorState == SensorState.NoError ? "<Available, cleared eeprom>" : "<No sensor>");

        /// <summary>
        /// Filter/Sensor maximum value in current units of force
        /// </summary>
        public double MaxValue
        {
            // With both parts present the smaller limit wins, e.g. a 50 N tool on a 20 N sensor
            // gives 20 N. Either part alone gives its own maximum, and with neither the result is
            // 0.0.
            get
            {
                if (Tool != null)
                {
                    if (Sensor != null)
                    {
                        return Math.Min(Tool.MaxValue, Sensor.MaxValue);
                    }
                    else
                    {
                        return Tool.MaxValue;
                    }
                }
                else if (Sensor != null)
                {
                    return Sensor.MaxValue;
                }
                else
                {
                    return 0.0;
                }
            }
        }

        /// <summary>
        /// Force threshold for tool collision detection in current units
        /// </summary>
        public double CollisionDetectForce
        {
            // A configured tool always wins. Without a tool the value defaults to a tenth of the
            // sensor maximum, e.g. 20 N gives 2 N, and with neither part it is 0.0.
            get
            {
                if (Tool != null)
                {
                    return Tool.CollisionDetectForce;
                }
                else if (Sensor != null)
                {
                    return Sensor.MaxValue / 10.0;
                }
                else
                {
                    return 0.0;
                }
            }
        }

        ///<summary>
        /// Sensor attached to this tool's maximum landing speed or zero in case of absent sensor
        ///</summary>
        public double MaxLandingSpeed => Sensor?.MaxLandingSpeed ?? 0.0;

        /// <summary>
        /// Fill it with some unique number if it can help to locate your element
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Backing field. The setter raises OnPropertyChanged only on a real change, so assigning
        /// the same value again does not refresh bindings; the other flag properties below follow
        /// the same pattern.
        /// </summary>
        bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Backing field, serialized and compared in Equals together with Disabled.
        /// </summary>
        bool _clampCalibrationRequired;
        /// <summary>
        /// Some tools with resistance sensors require readjustment after clamp connection/disconnection.
        /// </summary>
        public bool ClampCalibrationRequired
        {
            get
            {
                return _clampCalibrationRequired;
            }
            set
            {
                if (_clampCalibrationRequired != value)
                {
                    _clampCalibrationRequired = value;
                    OnPropertyChanged("ClampCalibrationRequired");
                }
            }
        }

        /// <summary>
        /// Divisor in GetMaxCalibrationWeight: the calibration weight is held at 1/1.2, about 83 %,
        /// of what the sensor range would allow.
        /// </summary>
        internal const double ForceMarginFraction = 1.2;

        #endregion ISensorAssembly implementation

        bool _disabled;
        /// <summary>
        /// Persisted by WriteXml, read back by ReadXml, part of Equals and GetHashCode, and flagged
        /// in the summary report.
        /// </summary>
        public bool Disabled
        {
            get
            {
                return _disabled;
            }
            set
            {
                if (_disabled != value)
                {
                    _disabled = value;
                    OnPropertyChanged("Disabled");
                }
            }
        }
        /// <summary>
        /// May be null independently of Sensor. The members below check each one before using it.
        /// </summary>
        public ITool Tool { get; set; }
        public ISensor Sensor { get; set; }

        /// <summary>
        /// True if unsaved changes are present
        /// </summary>
        public bool IsDirty { get; set; }

        ADCFrontEndEeprom _frontEndEeprom;
        /// <summary>
        /// Eeprom object that is associated with the front end
        /// </summary>
        public ADCFrontEndEeprom FrontEndEeprom
        {
            get
            {
                return _frontEndEeprom;
            }
            // Assigning a different, non-null eeprom copies its temperature-compensation flag.
            // Assigning null leaves TemperatureCompensationFEInEffect as it was, and no change
            // notification is raised for this property itself.
            set
            {
                if (_frontEndEeprom != value)
                {
                    _frontEndEeprom = value;
                    if (_frontEndEeprom != null)
                    {
                        TemperatureCompensationFEInEffect = _frontEndEeprom.TemperatureCompensationFEInEffect;
                    }
                }
            }
        }

        bool _temperatureCompensationFEInEffect;
        /// <summary>
        /// Mirrors the front-end eeprom's flag, copied by the FrontEndEeprom setter and again by
        /// SetConfigFromBytes.
        /// </summary>
        public bool TemperatureCompensationFEInEffect
        {
            get { return _temperatureCompensationFEInEffect; }
            set
            {
                if (_temperatureCompensationFEInEffect != value)
                {
                    _temperatureCompensationFEInEffect = value;
                    OnPropertyChanged("TemperatureCompensationFEInEffect");
                }
            }
        }

        /// <summary>
        /// State of the imdividual sensor controller (that controls some of the channels), i.e. of all the Controller/Sensors/FrontEnds in the SensorAssembly
        /// </summary>
        public SensorState SensorState { get; set; }
        /// <summary>
        /// Builds a new info control on every call, handing it this assembly together with all the
        /// services it needs; nothing is cached here.
        /// </summary>
        public UIElement GetUIElementSensorAssemblyInfo(
                ImageStoreForSensorAssembly imageStore,
                ISensorController sensorController,
                IFrontEndCommunicator frontEndCommunicator,
                IForceReader forceReader,
                IApplyLoadProvider applyLoadProvider,
                bool isSelected, IUserRightsEvaluator userRightsEvaluator,
                IMachineParametersSensorsWithFilters machineParametersSensorsWithFilters)
        {
            return new UserControlSensorAssemblyInfo(this, imageStore, sensorController, frontEndCommunicator, forceReader, applyLoadProvider, isSelected, userRightsEvaluator,
                machineParametersSensorsWithFilters);
        }

        /// <summary>
        /// Builds a new operator view each call. Editing is allowed unless the caller passes false.
        /// </summary>
        public UIElement GetUIElementSensorAssemblyInfoOperator(IUserRightsEvaluator userRightsEvaluator, int displayLevel, bool allowEditing = true)
        {
            return new UserControlSensorAssemblyInfoOperator(this, userRightsEvaluator, displayLevel, allowEditing);
        }

        #region ISensorAssemblySensor methods

        /// <summary>
        /// Throws NoSensorInAssemblyException instead of returning null when no sensor is attached.
        /// </summary>
        public Type GetSensorType()
        {
            if (Sensor == null)
            {
                throw new NoSensorInAssemblyException("Sensor type not applicable (no sensor in assembly)");
            }
            return Sensor.GetSensorType();
        }

        /// <summary>
        /// Fixed list that does not depend on the attached sensor; its contents match
        /// GetSensorTypes.
        /// </summary>
        public List <Type> GetAllSensorTypes()
        {
            return new List<Type>
            {
                typeof(IPullSensor), 
                typeof(IShearSensor)
            };
        }

        /// <summary>
        /// Ranges in ascending order from 10 gf to 1000 kgf, converted to SI units. The order
        /// matters because GetForceRange takes the first range the sensor accepts.
        /// </summary>
        public List<double> GetAllForceRanges()
        {
            return new List<double>
            {
                SiUnitsBase.FromGramForce(10),
                SiUnitsBase.FromGramForce(50),
                SiUnitsBase.FromGramForce(100),
                SiUnitsBase.FromGramForce(250),
                SiUnitsBase.FromGramForce(500),

                SiUnitsBase.FromKiloGramForce(1),
                SiUnitsBase.FromKiloGramForce(2),
                SiUnitsBase.FromKiloGramForce(2.5),
                SiUnitsBase.FromKiloGramForce(5),
                SiUnitsBase.FromKiloGramForce(10),
                SiUnitsBase.FromKiloGramForce(20),
                SiUnitsBase.FromKiloGramForce(50),
                SiUnitsBase.FromKiloGramForce(100),
                SiUnitsBase.FromKiloGramForce(200),
                SiUnitsBase.FromKiloGramForce(300),
                SiUnitsBase.FromKiloGramForce(500),
                SiUnitsBase.FromKiloGramForce(1000)
            };
        }

        /// <summary>
        /// Returns 0 unless IsValid holds, which guarantees that Sensor is non-null in the lambda.
        /// It then returns the smallest listed range the sensor accepts; if none fits, Find returns
        /// default(double), also 0.
        /// </summary>
        public double GetForceRange()
        {
            if (!IsValid())
            {
                return 0;
            }

            return GetAllForceRanges().Find(f => Sensor.IsSuitableForForceRange(f));
        }

        /// <summary>
        /// Throws NoSensorInAssemblyException when no sensor is attached; the serial number itself
        /// may still be null or empty.
        /// </summary>
        public string GetSensorSerialNumber()
        {
            if (Sensor == null)
            {
                throw new NoSensorInAssemblyException("Serial number not available (no sensor in assembly)");
            }
            return Sensor.SerialNumber;
        }

        #endregion ISensorAssemblySensor methods

        /// <summary>
        /// Requires a tool, a sensor and a non-empty sensor serial number. GetForceRange depends on
        /// this check before it dereferences Sensor.
        /// </summary>
        public bool IsValid()
        {
            if (Tool == null)
            {
                return false;
            }
            if (Sensor == null)
            {
                return false;
            }
            if (String.IsNullOrEmpty(Sensor.SerialNumber))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The tool's maximum scaled by BaseSensor.ForceMargin must cover the limit; without a tool
        /// that check is skipped. The sensor then decides, and without a sensor the result is
        /// always false.
        /// </summary>
        public bool IsSuitableForForce(double forceLimit)
        {
            if (Tool != null)
            {
                if (Tool.MaxValue * BaseSensor.ForceMargin < forceLimit)
                {
                    return false;
                }
            }

            if (Sensor != null)
            {
                return Sensor.IsSuitableForForce(forceLimit);
            }
            return false;
        }

        #region Reports

        private static string GetAppConfig()
        {
            Settings settings = Settings.Default;

            StringBuilder sb = new StringBuilder();
            return sb.ToString();
        }

        /// <summary>
        /// Builds a text block framed by separators. The name line always appears and is tagged
        /// when Disabled. The force lines appear only when SensorState is NoError, and the serial
        /// line only when a sensor is also attached.
        /// </summary>
        public string GetSummaryOfSensorAssembly()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Utils.Separator2);

            sb.AppendLine("Sensor summary");

            // header line, follw by sensor summary
            string formatString = "{0,-22}: '{1}'";
            // The label is left-aligned in 22 columns so that its colon lines up with the
            // fixed-width labels of the force lines below.
            sb.Append(String.Format(formatString, "Name", Name == null ? "(Null)" : Name));
            if (Disabled)
            {
                sb.Append(" (Disabled!)");
            }
            sb.AppendLine();
            if (Available)
            {
                if (Sensor != null)
                {
                    sb.AppendLine(String.Format(formatString, "Serial number", Sensor.SerialNumber == null ? "(Null)" : Sensor.SerialNumber));
                }
                // Prints each force both in gram-force, by dividing by NewtonPerGramForce, and in
                // newtons. Invariant culture keeps '.' as the decimal separator on every locale.
                sb.AppendLine(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Max force             : {0,8:F1} [gf] (= {1,6:F1} [N])", MaxValue / SiUnitsBase.NewtonPerGramForce,
                                                                             MaxValue));
                sb.AppendLine(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Collision detect force: {0,8:F1} [gf] (= {1,6:F1} [N])", CollisionDetectForce / SiUnitsBase.NewtonPerGramForce,
                                                                             CollisionDetectForce));
            }

            sb.AppendLine(Utils.Separator2);

            return sb.ToString();
        }
        #endregion Reports

        #region IMeasurementTool implementation

        /// <summary>
        /// Turns the sensor maximum into a mass by dividing by the margin and the gravitational
        /// constant. For example, a maximum of 12 × GravitationalConstant gives 12 / 1.2 = 10.
        /// </summary>
        public double GetMaxCalibrationWeight()
        {
            if (Sensor != null)
            {
                return Sensor.MaxValue / (ForceMarginFraction * SiUnitsBase.GravitationalConstant);
            }
            return 0.0;
        }

        /// <summary>
        /// The sensor reference is copied once, so the whole call uses one sensor. On first use the
        /// value is computed from GetMaxCalibrationWeight times NewtonPerKilogramForce and stored
        /// in sensor.MaxCalValue; later calls return the stored value, e.g. a weight of 10 gives 10
        /// × NewtonPerKilogramForce.
        /// </summary>
        public double GetMaxCalibrationForce()
        {
            ISensor sensor = Sensor;
            if (sensor != null)
            {
                if (sensor.MaxCalValue.HasValue)
                {
                    return (double)sensor.MaxCalValue;
                }
                sensor.MaxCalValue = SiUnitsBase.NewtonPerKilogramForce * GetMaxCalibrationWeight();
                return (double)sensor.MaxCalValue;
            }
            return 0.0;
        }

        public List<Type> GetSensorTypes()
        {
            return new List<Type> { typeof(IPullSensor), typeof(IShearSensor) };
        }

        #endregion IMeasurementTool implementation
        #region IGlobalConfiguration implementation

        /// <summary>
        /// Produces a tree node headed "Name (S/N serial)", with an empty serial when there is no
        /// sensor. Tag carries this assembly so code that handles the node can reach it.
        /// </summary>
        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            return new System.Windows.Controls.TreeViewItem
            {
                Header = String.Format("{0} (S/N {1})", Name, Sensor == null ? String.Empty : Sensor.SerialNumber),
                Tag = this
            };
        }

        #endregion IGlobalConfiguration implementation

        #region IXmlSerializable

        /// <summary>
        /// Creates an empty assembly and fills it from the reader's current position.
        /// </summary>
        public static SensorAssembly FromXml(XmlReader reader)
        {
            SensorAssembly sensorAssembly = new SensorAssembly();
            sensorAssembly.ReadXml(reader);
            return sensorAssembly;
        }

        /// <summary>
        /// Returning null is the usual IXmlSerializable convention when no schema is provided.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Parses the bytes directly as an XML stream, the same way
        /// SetConfigFromBytesUsingMemoryStream does.
        /// </summary>
        public void ReadXml(byte[] bytes)
        {
            using (var ms = new System.IO.MemoryStream(bytes))
            using (var reader = XmlReader.Create(ms))
            {
                ReadXml(reader);
            }
        }

        /// <summary>
        /// Reads nodes in sequence and returns at the first end tag the loop meets. Empty elements
        /// such as &lt;Tool/&gt; are skipped, so the matching property keeps its earlier value.
        /// Boolean.Parse accepts only true or false, ignoring case, and throws FormatException
        /// otherwise. Any element name not listed here goes to XmlUtils.HandleUnhandledElement.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            if (!reader.IsEmptyElement)
                            {
                                string elementName = reader.Name;
                                switch (elementName)
                                {
                                    case GenericRootElementName:
                                        break;
                                    case "Disabled":
                                        Disabled = Boolean.Parse(reader.ReadString());
                                        break;
                                    case "ClampCalibrationRequired":
                                        ClampCalibrationRequired = Boolean.Parse(reader.ReadString());
                                        break;
                                    case "Tool":
                                        Tool = LocalXmlUtilsSensorAssemblies.Read<ITool>(reader);
                                        break;
                                    case "Sensor":
                                        Sensor = LocalXmlUtilsSensorAssemblies.Read<ISensor>(reader);
                                        break;
                                    default:
                                        XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
                                        break;
                                }
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Booleans are written with the invariant culture so that Boolean.Parse in ReadXml reads
        /// them back. Tool and sensor are written with type information only when present. The
        /// front-end eeprom is added only while writingToAFile is true, which happens inside
        /// CompleteConfigurationBackup; Store clears the flag first, so the bytes it stores leave
        /// it out.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Disabled", Disabled.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("ClampCalibrationRequired", ClampCalibrationRequired.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (Tool != null)
            {
                XmlUtils.XmlWriteWithTypeInfo(writer, "Tool", Tool as IXmlSerializable);
            }
            if (Sensor != null)
            {
                XmlUtils.XmlWriteWithTypeInfo(writer, "Sensor", Sensor as IXmlSerializable);
            }


            if (writingToAFile && FrontEndEeprom != null)
            {
                XmlUtils.XmlWriteWithTypeInfo(writer, "ADCFrontEndEeprom", FrontEndEeprom);
            }
        }
        #endregion IXmlSerializable


        #region Super boring IEquatable<T>
        /// <summary>
        /// Compares the two flags, then tool and sensor through Utils.Equals. Index, IsSelected,
        /// SensorState and FrontEndEeprom are not compared.
        /// </summary>
        public bool Equals(SensorAssembly other)
        { 
            if (!ClampCalibrationRequired.Equals(other.ClampCalibrationRequired))
            {
                return false;
            }
            if (!Disabled.Equals(other.Disabled))
            {
                return false;
            }
            if (!Utils.Equals(Tool, other.Tool))
            {
                return false;
            }
            if (!Utils.Equals(Sensor, other.Sensor))
            {
                return false;
            }
            return true;
        }
 
        /// <summary>
        /// The type test is false for null and for any other type, so such arguments return false
        /// before the typed overload runs.
        /// </summary>
        public override bool Equals(Object other)
        {
            if (!(other is SensorAssembly))
            {
                return false;
            }
            return Equals((SensorAssembly)other);
        }

        /// <summary>
        /// When the sensor has a serial number, the hash is that string's hash alone. Otherwise it
        /// is the XOR of both flag hashes and the hashes of whichever parts are present.
        /// </summary>
        public override int GetHashCode()
        {
            if (Sensor?.SerialNumber != null)
            {
                return Sensor.SerialNumber.GetHashCode();
            }
            int result = Disabled.GetHashCode();
            result ^= ClampCalibrationRequired.GetHashCode();
            if (Tool != null)
            {
                result ^= Tool.GetHashCode();
            }
            if (Sensor != null)
            {
                result ^= Sensor.GetHashCode();
            }
            return result;
        }

        /// <summary>
        /// One semicolon-separated, fixed-width row: name padded to 20, flags to 5, forces
        /// formatted F2 and padded to 7, landing speed F6 padded to 8. The tool and sensor texts
        /// are appended only when present.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Name.PadRight(20));
            sb.Append(';');
            sb.Append(Disabled.ToString().PadRight(5));
            sb.Append(';');
            sb.Append(ClampCalibrationRequired.ToString().PadRight(5));
            sb.Append(';');
            sb.Append(MaxValue.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadRight(7));
            sb.Append(';');
            sb.Append(CollisionDetectForce.ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadRight(7));
            sb.Append(';');
            sb.Append(MaxLandingSpeed.ToString("F6", System.Globalization.CultureInfo.InvariantCulture).PadRight(8));
            if (Tool != null)
            {
                sb.Append(';');
                sb.Append(Tool.ToString());
            }
            if (Sensor != null)
            {
                sb.Append(';');
                sb.Append(Sensor.ToString());
            }
            return sb.ToString();
        }

        #endregion

        #region INameProvider implementation

        static private readonly string prefix = "Sensor_";

        /// <summary>
        /// Expands to "Sensor_*.sensorassembly.xml", which matches every name SuggestFilename
        /// builds.
        /// </summary>
        public string DeletePattern => String.Format("{0}*{1}", prefix, extensionSensorAssembly);

        static private readonly string extensionSensorAssembly = ".sensorassembly.xml";

        /// <summary>
        /// With a sensor the name is "Sensor_&lt;serial&gt;_&lt;name&gt;", made file-name safe.
        /// Without one it is the prefix plus the current time, so two calls can give different
        /// names. The extension is appended in both cases.
        /// </summary>
        public string SuggestFilename()
        {
            string name;
            if (Sensor != null)
            {
                name = Utils.mkValidFileNameWithoutDots(String.Format("{0}{1}_{2}", prefix, Sensor.SerialNumber, Sensor.Name));
            }
            else
            {
                name = prefix + Utils.mkValidFileNameWithoutDots(Utils.FormatDateTimeForFileName(DateTime.Now));
            }

            return name + extensionSensorAssembly;
        }
        #endregion  INameProvider implementation

        
        /// <summary>
        /// Fallback parse: the bytes are first turned into a string by TesterBitConverter and then
        /// read as text. SetConfigFromBytes uses it only after the direct stream parse throws an
        /// XmlException.
        /// </summary>
        private void SetConfigFromBytesUsingXmlString(byte[] bytes)
        {
            using (var sr = new System.IO.StringReader(TesterInterface.TesterBitConverter.ByteArrayToString(bytes)))
            using (var reader = XmlReader.Create(sr))
            {
                ReadXml(reader);
            }
        }

        private void SetConfigFromBytesUsingMemoryStream(byte[] bytes)
        {
            using (var ms = new System.IO.MemoryStream(bytes))
            using (var reader = XmlReader.Create(ms))
            {
                ReadXml(reader);
            }
        }

        /// <summary>
        /// Passes false, so missing front-end data is reported and replaced with defaults.
        /// </summary>
        public void SetConfigFromBytes(byte[] bytes)
        {
            SetConfigFromBytes(bytes, false);
        }

        /// <summary>
        /// Assign config bytes
        /// </summary>
        /// <param name="bytes">Data that have been read from the eeprom</param>
        /// <param name="ignoreMissingFrontEndData">
        /// true: assume no front end data available. This is necessary because no other way exists to 
        /// reliably navigate the pages available in the eeprom.
        /// false: if FE data are missing, assume they got lost and insert default settings
        /// </param>
        public void SetConfigFromBytes(byte[] bytes, bool ignoreMissingFrontEndData)
        {
            // Null bytes clear the tool, sensor and front end. Every path, including the clearing
            // one, marks the assembly dirty. Exceptions from the fallback parse, and parse errors
            // other than XmlException, propagate to the caller.
            if (bytes != null)
            {
                try
                {
                    SetConfigFromBytesUsingMemoryStream(bytes);
                }
                catch (XmlException xe)
                {
                    Utils.HandleExpectedException(xe);
                    Trace.WriteLine("Fallback to read xml string");
                    SetConfigFromBytesUsingXmlString(bytes);
                }

                // When no front end is present after parsing, a default is built using the
                // sensor's XTraGain, or 1.0 without a sensor; assigning it through the setter also
                // copies its compensation flag. The else branch copies the flag explicitly,
                // because the setter copies it only when a different instance is assigned.
                if (FrontEndEeprom == null)
                {
                    if (!ignoreMissingFrontEndData)
                    {
                        Utils.ReportError(new SensorAssemblyException("Frontend data missing: Fallback to default", SensorAssemblyErrors.FrontEndDataMissing));
                        double xTraGain = Sensor != null ? Sensor.XTraGain : 1.0;
                        FrontEndEeprom = GetDefaultADCFrontEndEeprom(4.096, xTraGain);
                    }
                }
                else
                {
                    TemperatureCompensationFEInEffect = FrontEndEeprom.TemperatureCompensationFEInEffect;
                }
            }
            else
            {
                Tool = null;
                Sensor = null;
                FrontEndEeprom = null;
            }
            IsDirty = true;
        }

        /// <summary>
        /// Serializes the whole assembly under the root element. Whether the front end is included
        /// depends on writingToAFile at the moment of the call.
        /// </summary>
        public byte[] GetConfigAsBytes()
        {
            return XmlUtils.XmlWriteWithTypeInfoToByteArray(GenericRootElementName, this);
        }

        /// <summary>
        /// Write a lot of SensorAssemblies for debugging purposes
        /// </summary>
        /// <param name="directory"></param>
        public static void GenerateSensorAssemblyFiles(string directory)
        {
            // Writes each sample assembly to the directory under its suggested name;
            // XmlWriter.Create replaces an existing file with the same path.
            List<SensorAssembly> sensorAssemblies = SensorAssemblyExampleData.GetSampleRmuSensorAssemblies();
            foreach (SensorAssembly sensorAssembly in sensorAssemblies)
            {
                string filename = sensorAssembly.SuggestFilename();
                string path = System.IO.Path.Combine(directory, filename);
                Trace.WriteLine(String.Format("Writing '{0}'", path));
                using (var writer = XmlWriter.Create(path, Utils.MyXmlWriterSettings))
                {
                    XmlUtils.XmlWriteWithTypeInfo(writer, GenericRootElementName, sensorAssembly);
                }
            }
        }

        /// <summary>
        /// Must be called before Store; later calls replace the target.
        /// </summary>
        public void AssociateStore(ImageStoreForSensorAssembly imageStoreForSensorAssembly)
        {
            this.imageStoreForSensorAssembly = imageStoreForSensorAssembly;
        }

        /// <summary>
        /// Read by WriteXml. It is true only between the start and end of
        /// CompleteConfigurationBackup.
        /// </summary>
        bool writingToAFile = false;

        /// <summary>
        /// The sanity check runs first with severe errors thrown, so a collision detect force above
        /// MaxValue aborts before any bytes are produced. The flag is then cleared to keep the
        /// front end out of the stored image, and a missing store throws only after serialization.
        /// </summary>
        public void Store()
        {
            Utils.ReportProgress(String.Format("Storing configuration of {0}", imageStoreForSensorAssembly?.Name));

            SanityCheck(true);

            writingToAFile = false;
            byte[] bytes = GetConfigAsBytes();
            if (imageStoreForSensorAssembly == null)
            {
                throw new SensorAssemblyException("Could not store sensor module data in eeprom", SensorAssemblyErrors.CannotStoreSensorDataInEeprom);
            }
            imageStoreForSensorAssembly.Store(bytes);
            Utils.ReportProgress(String.Format("Configuration of {0} has been stored", imageStoreForSensorAssembly.Name));
        }

        /// <summary>
        /// Forwards to SensorAssemblyDefaults; SetConfigFromBytes calls it with an explicit
        /// reference voltage and the sensor's gain.
        /// </summary>
        public static WELRORA.FrontEnd.ADCFrontEndEeprom GetDefaultADCFrontEndEeprom(double vRef = 4.096, double xtraGain = 1.0)
        {
            return SensorAssemblyDefaults.GetDefaultADCFrontEndEeprom(vRef, xtraGain);
        }

        /// <summary>
        /// Writes SensorAssembly config including front end to a file
        /// In the case front end is present the second file with .fe.xml is written
        /// </summary>
        /// <returns>FilenameCalibration of the sensor assembly</returns>
        public string CompleteConfigurationBackup(string destinationDirectory)
        {
            // Sets the flag so that WriteXml embeds the front-end eeprom, writes or overwrites the
            // assembly file, then backs up the front end to a second file whose extensions are
            // changed to ".fe.xml". The flag is cleared before the path is returned.
            writingToAFile = true;
            byte[] bytes = GetConfigAsBytes();
            string filenameSensorAssembly = SuggestFilename();
            string filepathSensorAssembly = System.IO.Path.Combine(destinationDirectory, filenameSensorAssembly);
            Trace.WriteLine(string.Format("Saving '{0}' config into '{1}'", Name, filepathSensorAssembly));
            System.IO.File.WriteAllBytes(filepathSensorAssembly, bytes);

            if (FrontEndEeprom != null)
            {
                string filenameFrontEnd = Utils.ChangeMultipleExtensions(filenameSensorAssembly, extensionFE);
                string filepathFrontEnd = System.IO.Path.Combine(destinationDirectory, filenameFrontEnd);
                FrontEndEeprom.mkBackup(filepathFrontEnd);
            }

            writingToAFile = false;

            return filepathSensorAssembly;
        }

        /// <summary>
        /// Assemblies below the threshold are skipped entirely. The default collision force starts
        /// at MaxValue / 10 and is replaced by the sensor's own default when a sensor is present.
        /// For example, with MaxValue 20 N and a default of 2 N, tool values between 1 N and 10 N
        /// pass silently, 15 N is reported as high, and 25 N exceeds MaxValue, which is thrown when
        /// throwOnSevereErrors is set and reported otherwise.
        /// </summary>
        public void SanityCheck(bool throwOnSevereErrors = false)
        {
            // under a certain threshold just skip sanity check
            if (MaxValue < BaseTool.ThresholdForceBelowWhichSanityChecksOnCollisionDetectAreSkipped)
            {
                return;
            }

            double defaultCollisionDetectForce = MaxValue / 10;

            if (Sensor != null)
            {
                // Tells the sensor's own check whether the tool has a tweezer, so the sensor can
                // count it as part of the channel.
                Sensor.SanityCheck(Tool is IHasTweezer); // for tools with tweezers I consider them part of the channel
                defaultCollisionDetectForce = Sensor.DefaultCollisionDetectForce;
            }

            // Without a tool there is no configured collision force to compare, so only the sensor
            // check above runs.
            if (Tool != null)
            {
                double collisionDetectForceOfTool = Tool.CollisionDetectForce;
                double cdf_too_small_threshold = defaultCollisionDetectForce / 2.0;
                double cdf_too_high_threshold = MaxValue / 2.0;
                if (collisionDetectForceOfTool < cdf_too_small_threshold)
                {
                    Utils.ReportError(new SanityException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                    "Sensor '{0}': The 'collision detect force' is set to {1:F2} [N], which is low for a {2:F1} [N] tool. {3:F2} [N] is a good default. Complaining stops when between [{4}, {5}] [N]",
                                                    Name, collisionDetectForceOfTool, MaxValue, defaultCollisionDetectForce, cdf_too_small_threshold, cdf_too_high_threshold),
                                                    SanityExceptionErrors.CollisionDetectForceTooLow));
                }

                if (collisionDetectForceOfTool > cdf_too_high_threshold)
                {
                    Utils.ReportError(new SanityException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                    "Sensor '{0}': The 'collision detect force' is set to {1:F2} [N], which is high for a {2:F1} [N] tool. {3:F2} [N] is a good default. Complaining stops when between [{4}, {5}] [N]",
                                                    Name, collisionDetectForceOfTool, MaxValue, defaultCollisionDetectForce, cdf_too_small_threshold, cdf_too_high_threshold),
                                                    SanityExceptionErrors.CollisionDetectForceTooHigh));
                }

                if (collisionDetectForceOfTool > MaxValue) // this one is invariant, so there is no need to shut it off
                {
                    SanityException se = new SanityException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                    "Sensor '{0}': The 'collision detect force' is set to {1:F2} [N], which is too high for a {2:F1} [N] tool. {3:F2} [N] is a good default",
                                                    Name, collisionDetectForceOfTool, MaxValue, defaultCollisionDetectForce),
                                                    SanityExceptionErrors.CollisionDetectForceGreaterMaxValue);

                    if (throwOnSevereErrors)
                    {
                        throw se;
                    }
                    else
                    {
                        Utils.ReportError(se);
                    }
                }

            }
        }

        /// <summary>
        /// Writes the derived limits with the "R" round-trip format, then a Sensor element carrying
        /// its full type name. The sensor's nested details appear only if it implements
        /// ISupportsReportConfiguration; the Tool element always includes the tool's report. Here
        /// the sensor comes before the tool, the reverse of the order in WriteXml.
        /// </summary>
        public void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteElementString("MaxValue", MaxValue.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("CollisionDetectForce", CollisionDetectForce.ToString("R", System.Globalization.CultureInfo.InvariantCulture));

            if (Sensor != null)
            {
                writer.WriteStartElement("Sensor");
                writer.WriteAttributeString("type", Sensor.GetType().FullName);
                (Sensor as ISupportsReportConfiguration)?.ReportConfiguration(writer);
                writer.WriteEndElement();
            }
            if (Tool != null)
            {
                writer.WriteStartElement("Tool");
                writer.WriteAttributeString("type", Tool.GetType().FullName);
                Tool.ReportConfiguration(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Explicit interface member that expands to "Sensor_*.fe.xml". It is reachable only
        /// through an INameProviderFrontEnd reference.
        /// </summary>
        string INameProviderFrontEnd.DeletePattern => string.Format("{0}*{1}", prefix, extensionFE);

        /// <summary>
        /// Also used by CompleteConfigurationBackup to name the front-end backup file.
        /// </summary>
        public const string extensionFE = ".fe.xml";

        /// <summary>
        /// Derives the front-end name from the assembly's suggested name. Without a sensor that
        /// name contains the current time, so separate calls can produce names that do not match.
        /// </summary>
        string INameProviderFrontEnd.SuggestFilename()
        {
            string baseFilename = ((INameProvider)this).SuggestFilename();
            return WELRORA.UtilsManaged.Utils.ChangeMultipleExtensions(baseFilename, extensionFE);
        }

        /// <summary>
        /// Dialog filter string listing front-end files first, then all xml files.
        /// </summary>
        string INameProviderFrontEnd.FileFilterFrontEnd =>
            string.Format("FrontEnd configuration file (*{0})|*{0}", extensionFE) +
            "|All xml files (*.xml)|*.xml";
    }
}
