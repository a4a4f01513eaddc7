/*
 * Holds the data shared by every measurement, converts it to and from XML, and builds the CSV
 * header lines. ReadMeasurement opens the file, decompressing it when only the ".gz" copy exists,
 * and hands the root element to the deserialization support. ReadXml feeds each child element to
 * ReadXMLElement, which must leave the reader on that element's end tag; its private ReadSubtree
 * helper guarantees this for nested objects. The support stored by SetDeserializationSupportServer
 * is the shared state ReadXMLElement needs to rebuild tester, method, measurement unit and sensor
 * assembly. AddCustomValue turns a formula over the test results into a single Custom result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The data every Sigma measurement holds (numbers, times, tester, method, sensor, events),
    /// its XML form and the CSV header. The concrete measurement (140 MeasurementForce) adds its
    /// samples and results: it reads its own elements and passes the others to ReadXMLElement,
    /// and it writes its elements after base.WriteXml. The root element ("Measurement", written
    /// with the type of the measurement) is written by the caller.
    /// </summary>
    public abstract partial class BaseMeasurement : IXmlSerializable, IEquatable<BaseMeasurement>
    {
        /// <summary>
        /// Null until SetDeserializationSupportServer is called. ReadXMLElement uses it to rebuild
        /// the four referenced objects, while the static ReadMeasurement uses its own parameter
        /// instead.
        /// </summary>
        private IXmlDeserializationSupport deserializationSupport;

        /// <summary>
        /// These four are written to XML only when the object implements IXmlSerializable and are
        /// read back only through the deserialization support. Of the four, Equals compares only
        /// Method.
        /// </summary>
        public ITester Tester { get; set; }
        public IMethod Method { get; set; }
        public IMeasurementUnit MeasurementUnit { get; set; }
        public ISensorAssembly SensorAssembly { get; set; }
        public User User { get; set; }

        /// <summary>
        /// SampleNr and SequenceNr name the file in the CSV header and take part in GetHashCode.
        /// </summary>
        public int SampleNr { get; set; }
        public int SequenceNr { get; set; }
        public long ResultcodeIndex { get; set; }
        public string Remark { get; set; }
        public string AutomationDesignation { get; set; }

        /// <summary>
        /// Both times are written in the round-trip "o" format and parsed with RoundtripKind, so
        /// the offset survives.
        /// </summary>
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public double TestTimeInSeconds { get; set; }

        /// <summary>
        /// Supplies the variables x, y, z and p to AddCustomValue.
        /// </summary>
        public Position StartPosition { get; set; }

        public double SensorTemperature { get; set; }
        public double SensorTemperatureADC { get; set; }
        /// <summary>
        /// Null means unknown. Then neither the XML element nor the CSV line is written, and
        /// reading a file without the element leaves it null.
        /// </summary>
        public bool? TemperatureCompensationInEffect { get; set; }

        /// <summary>
        /// Null until the first AddMeasurementEvent, or until a "MeasurementEvents" element is
        /// read. For Equals an empty list and null are different.
        /// </summary>
        public List<IMeasurementEvent> MeasurementEvents { get; set; }

        /// <summary>
        /// The base has no samples and returns null; a measurement with samples overrides this.
        /// </summary>
        public virtual List<ForceGraphData> GetMeasurementSamples()
        {
            return null;
        }

        public void SetDeserializationSupportServer(IXmlDeserializationSupport DeserializationSupportServer)
        {
            // Must be called before ReadXml for the tester, method, measurement unit and sensor
            // assembly to be restored. Otherwise their elements are skipped and the properties
            // keep their values.
            deserializationSupport = DeserializationSupportServer;
        }

        #region events

        public void AddMeasurementEvent(IMeasurementEvent measurementEvent)
        {
            // Creates the list on first use, so callers need not check for null. A duplicate event
            // is added again here.
            if (MeasurementEvents == null)
                MeasurementEvents = new List<IMeasurementEvent>();
            MeasurementEvents.Add(measurementEvent);
        }

        /// <summary>
        /// Adds the events (e.g. the tester's of this test) that the measurement does not hold yet.
        /// </summary>
        protected void MergeMeasurementEvents(List<IMeasurementEvent> measurementEvents)
        {
            // A null list adds nothing.
            if (measurementEvents == null)
                return;
            foreach (var measurementEvent in measurementEvents)
            {
                // Contains uses the events' Equals, so an event already held is not added twice. A
                // duplicate inside measurementEvents collapses too, because its first copy is
                // added before the second is tested.
                if (MeasurementEvents == null || !MeasurementEvents.Contains(measurementEvent))
                    AddMeasurementEvent(measurementEvent);
            }
        }

        /// <summary>
        /// The sample indices of the first event of type start and of the first event of type end
        /// that follows it; false when there is no such pair.
        /// </summary>
        protected static bool Find(List<IMeasurementEvent> measurementEvents, MeasurementEventType start, MeasurementEventType end,
            out uint indexStart, out uint indexEnd)
        {
            // Both outputs are 0 whenever false is returned, also for a null list.
            indexStart = indexEnd = 0;
            var first = measurementEvents?.FirstOrDefault(e => e.MeasurementEventType == start);
            if (first == null)
                return false;
            // The end event is the first in list order whose sample index is not before the start.
            // Example: a start at 10 and end events at 5 and 20 give (10, 20), with the end at 5
            // passed over; an end at index 10 itself would give (10, 10).
            var last = measurementEvents.FirstOrDefault(e => e.MeasurementEventType == end && e.SampleIndex >= first.SampleIndex);
            if (last == null)
                return false;
            indexStart = first.SampleIndex;
            indexEnd = last.SampleIndex;
            return true;
        }

        #endregion

        /// <summary>
        /// Evaluates formula with the test results (by the name of their type, e.g. "PeakForce")
        /// and the start position ("x", "y", "z", "p") as variables, and stores the value, rounded
        /// to decimals, as the Custom result (replacing an earlier one). A formula that does not
        /// evaluate to a number adds nothing.
        /// </summary>
        protected void AddCustomValue(List<ITestResult> testResults, string description, string unit, int decimals, string formula, IEvaluator evaluator)
        {
            // Nothing is evaluated without results, an evaluator or a formula, and any earlier
            // Custom result is left as it is.
            if (testResults == null || evaluator == null || string.IsNullOrWhiteSpace(formula))
                return;

            var environment = new EnvironmentForExpressionEvaluators();
            // Each result is keyed by the name of its type; with two results of one type the later
            // value wins.
            foreach (var testResult in testResults)
                environment.Data[testResult.TestResultType.ToString()] = testResult.Value;
            // x, y, z and p are defined only when a start position exists. A formula that uses
            // them without one fails to evaluate and adds nothing.
            if (StartPosition != null)
            {
                environment.Data["x"] = StartPosition.x;
                environment.Data["y"] = StartPosition.y;
                environment.Data["z"] = StartPosition.z;
                environment.Data["p"] = StartPosition.p;
            }

            var (success, result) = evaluator.TryEval(environment, formula);
            double value;
            // The result is turned into invariant text and parsed back as a double, so any numeric
            // type is accepted: an int 3 becomes 3.0. A text or boolean result fails, and only a
            // trace line is written.
            if (!success || result == null || !double.TryParse(Convert.ToString(result, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0} ({1}): cannot evaluate '{2}'", description, unit, formula));
                return;
            }

            // Old Custom entries are removed only after a successful evaluation. A failing formula
            // therefore keeps the previous Custom value, and a successful one leaves exactly one
            // Custom result.
            testResults.RemoveAll(t => t.TestResultType == TestResultType.Custom);
            // decimals is clamped to 0..15, the range Math.Round accepts, so 20 becomes 15 and -1
            // becomes 0. Example: 1.23456 with 2 decimals gives 1.23.
            testResults.Add(new TestResultSingleDouble { TestResultType = TestResultType.Custom, Value = Math.Round(value, Math.Max(0, Math.Min(15, decimals))) });
        }

        /// <summary>
        /// The evaluator needs only this variable dictionary, which is filled fresh for each call.
        /// </summary>
        private class EnvironmentForExpressionEvaluators : IEnvironmentForExpressionEvaluators
        {
            public IDictionary<string, object> Data { get; } = new Dictionary<string, object>();
        }

        #region CSV

        /// <summary>
        /// The header lines of the CSV file, "name,value".
        /// </summary>
        protected List<string> GetMetadata()
        {
            // Each value follows a single comma without quoting; a missing method leaves an empty
            // value after "Method,".
            var dump = new List<string>
            {
                "File," + SuggestFileNameMeasurement(SampleNr, SequenceNr),
                "Time," + StartTime.ToString("o", CultureInfo.InvariantCulture),
                string.Format(CultureInfo.InvariantCulture, "Sample,{0}", SampleNr),
                string.Format(CultureInfo.InvariantCulture, "Measurement,{0}", SequenceNr),
                "Method," + Method?.Name,
            };
            var sensor = SensorAssembly?.Sensor;
            // The sensor line appears only when both a sensor assembly and its sensor are set.
            if (sensor != null)
                dump.Add(string.Format("Sensor,{0},{1}", sensor.SerialNumber, sensor.Name));
            dump.Add(string.Format(CultureInfo.InvariantCulture, "Sensor temperature,{0}", SensorTemperature));
            if (TemperatureCompensationInEffect.HasValue)
                dump.Add(string.Format(CultureInfo.InvariantCulture, "TemperatureCompensationInEffect,{0}", TemperatureCompensationInEffect.Value));
            return dump;
        }

        /// <summary>
        /// A derived measurement writes the header and its own data to the writer.
        /// </summary>
        public abstract void SaveAsCSV(TextWriter tw);

        public void SaveAsCSV(string pathName)
        {
            // Overwrites any existing file, because append is false, and writes UTF-8 with a byte
            // order mark. The writer is closed even when SaveAsCSV throws.
            using (var tw = new StreamWriter(pathName, false, Encoding.UTF8))
            {
                SaveAsCSV(tw);
            }
        }

        #endregion

        /// <summary>
        /// Reads a measurement saved as a "Measurement" element with its type (also the ".gz"
        /// file written when measurement files are compressed); deserializationSupport creates
        /// the measurement of that type and reads it.
        /// </summary>
        public static IMeasurement ReadMeasurement(string fileName, IXmlDeserializationSupport deserializationSupport)
        {
            // The plain file is preferred; the ".gz" file is opened only when the plain one is
            // missing and the ".gz" one exists. When neither exists, the plain name is opened and
            // OpenRead throws FileNotFoundException.
            bool compressed = !File.Exists(fileName) && File.Exists(fileName + ".gz");
            // For a compressed file the GZipStream decompresses while reading, and disposing it
            // also closes the file stream.
            using (Stream file = File.OpenRead(compressed ? fileName + ".gz" : fileName))
            using (Stream stream = compressed ? new System.IO.Compression.GZipStream(file, System.IO.Compression.CompressionMode.Decompress) : file)
            using (XmlReader reader = XmlReader.Create(stream))
            {
                // MoveToContent skips the XML declaration and whitespace, so the support starts on
                // the root element.
                reader.MoveToContent();
                return deserializationSupport.ReadMeasurement(reader);
            }
        }

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the elements up to the end of the "Measurement" element; see ReadXMLElement.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            // Relies on ReadXMLElement ending on each element's end tag, so the next Read reaches
            // the following node. Reading stops at the first end tag named "Measurement", and a
            // derived ReadXml that handles its own elements has to keep the same contract.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                    ReadXMLElement(reader.Name, reader);
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Measurement")
                    return;
            }
        }

        /// <summary>
        /// Reads one of the elements WriteXml writes; the reader ends on the element's end tag.
        /// Tester, method, measurement unit and sensor assembly are read through the
        /// deserialization support (SetDeserializationSupportServer); without it they are skipped.
        /// Unknown elements are skipped.
        /// </summary>
        protected void ReadXMLElement(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                // Each value comes from ReadString on the element; empty or non-numeric text makes
                // Parse throw FormatException.
                case "SampleNr": SampleNr = int.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                case "SequenceNr": SequenceNr = int.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                case "ResultcodeIndex": ResultcodeIndex = long.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                case "Remark": Remark = reader.ReadString(); break;
                case "AutomationDesignation": AutomationDesignation = reader.ReadString(); break;
                case "StartTime": StartTime = ParseTime(reader.ReadString()); break;
                case "EndTime": EndTime = ParseTime(reader.ReadString()); break;
                case "TestTimeInSeconds": TestTimeInSeconds = ParseDouble(reader.ReadString()); break;
                case "SensorTemperature": SensorTemperature = ParseDouble(reader.ReadString()); break;
                case "SensorTemperatureADC": SensorTemperatureADC = ParseDouble(reader.ReadString()); break;
                case "TemperatureCompensationInEffect": TemperatureCompensationInEffect = bool.Parse(reader.ReadString()); break;
                // Nested objects are read through ReadSubtree, which confines them to their
                // element and leaves the reader on its end tag however much they consume.
                case "StartPosition":
                    ReadSubtree(reader, r => { var p = new Position(); p.ReadXml(r); StartPosition = p; });
                    break;
                case "User":
                    ReadSubtree(reader, r => { var u = new User(); u.ReadXml(r); User = u; });
                    break;
                case "MeasurementEvents":
                    // Only starts a new list, dropping any events already held. The reader stays
                    // on the start tag, so ReadXml's next Read enters the children, and each
                    // MeasurementEvent element is handled by the case below.
                    MeasurementEvents = new List<IMeasurementEvent>();
                    break;
                case "MeasurementEvent":
                    // The type name is read from the element, and MoveToElement brings the reader
                    // back from any attribute, because ReadSubtree must start on the element
                    // itself.
                    var type = XmlUtils.ReadTypeName(reader);
                    reader.MoveToElement();
                    // The type is looked up in this assembly first, then through Type.GetType. If
                    // neither finds it, eventType is null and CreateInstance throws; the type also
                    // needs a parameterless constructor.
                    var eventType = typeof(BaseMeasurement).Assembly.GetType(type) ?? Type.GetType(type);
                    ReadSubtree(reader, r =>
                    {
                        var measurementEvent = (IMeasurementEvent)Activator.CreateInstance(eventType);
                        ((IXmlSerializable)measurementEvent).ReadXml(r);
                        AddMeasurementEvent(measurementEvent);
                    });
                    break;
                case "Tester":
                    // Without deserialization support, or when it returns null, the property keeps
                    // its current value; the subtree is consumed either way.
                    ReadSubtree(reader, r => Tester = deserializationSupport?.ReadTester(r) ?? Tester);
                    break;
                case "Method":
                    ReadSubtree(reader, r => Method = deserializationSupport?.ReadMethod(r) ?? Method);
                    break;
                case "MeasurementUnit":
                    ReadSubtree(reader, r => MeasurementUnit = deserializationSupport?.ReadMeasurementUnit(r) ?? MeasurementUnit);
                    break;
                case "SensorAssembly":
                    ReadSubtree(reader, r => SensorAssembly = deserializationSupport?.ReadSensorAssembly(r) ?? SensorAssembly);
                    break;
                default:
                    // Unknown elements with content are skipped whole. An empty one has no end
                    // tag, so the reader is already done with it.
                    if (!reader.IsEmptyElement)
                        ReadSubtree(reader, r => { });
                    break;
            }
        }

        /// <summary>
        /// Hands the element the reader is on, and nothing after it, to read (positioned on its
        /// start tag); the reader then ends on the element's end tag whatever read consumed.
        /// </summary>
        private static void ReadSubtree(XmlReader reader, Action<XmlReader> read)
        {
            // Disposing the subtree reader moves the original reader to the element's end tag, or
            // leaves it on an empty element, which is the position ReadXml expects.
            using (var subtree = reader.ReadSubtree())
            {
                // A new subtree reader starts before any node; this Read puts it on the element's
                // start tag for read.
                subtree.Read();
                read(subtree);
            }
        }

        /// <summary>
        /// Optional values (remark, designation, compensation flag, start position, user and
        /// events) are left out when null. A derived WriteXml appends its own elements after this
        /// call.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("SampleNr", SampleNr.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("SequenceNr", SequenceNr.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("ResultcodeIndex", ResultcodeIndex.ToString(CultureInfo.InvariantCulture));
            if (Remark != null)
                writer.WriteElementString("Remark", Remark);
            if (AutomationDesignation != null)
                writer.WriteElementString("AutomationDesignation", AutomationDesignation);
            writer.WriteElementString("StartTime", StartTime.ToString("o", CultureInfo.InvariantCulture));
            writer.WriteElementString("EndTime", EndTime.ToString("o", CultureInfo.InvariantCulture));
            // "R" writes doubles so that ParseDouble restores the same value, keeping Equals true
            // after a round trip.
            writer.WriteElementString("TestTimeInSeconds", TestTimeInSeconds.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("SensorTemperature", SensorTemperature.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("SensorTemperatureADC", SensorTemperatureADC.ToString("R", CultureInfo.InvariantCulture));
            if (TemperatureCompensationInEffect.HasValue)
                writer.WriteElementString("TemperatureCompensationInEffect", TemperatureCompensationInEffect.Value.ToString(CultureInfo.InvariantCulture));
            if (StartPosition != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "StartPosition", StartPosition);
            if (User != null)
            {
                // The user element takes its name from User.GenericRootElementName and wraps what
                // User.WriteXml writes.
                writer.WriteStartElement(User.GenericRootElementName);
                User.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (MeasurementEvents != null)
            {
                writer.WriteStartElement("MeasurementEvents");
                // Only events implementing IXmlSerializable are written; any others are left out
                // of the file.
                foreach (var measurementEvent in MeasurementEvents.OfType<IXmlSerializable>())
                    XmlUtils.XmlWriteWithTypeInfo(writer, "MeasurementEvent", measurementEvent);
                writer.WriteEndElement();
            }
            // Each object is written only when it is IXmlSerializable. A null one writes nothing,
            // because the is test fails for null.
            WriteWithTypeInfo(writer, "Tester", Tester);
            WriteWithTypeInfo(writer, "Method", Method);
            WriteWithTypeInfo(writer, "MeasurementUnit", MeasurementUnit);
            WriteWithTypeInfo(writer, "SensorAssembly", SensorAssembly);
        }

        private static void WriteWithTypeInfo(XmlWriter writer, string elementName, object item)
        {
            if (item is IXmlSerializable serializable)
                XmlUtils.XmlWriteWithTypeInfo(writer, elementName, serializable);
        }

        private static DateTimeOffset ParseTime(string text)
        {
            // RoundtripKind keeps the offset written by "o"; text that cannot be parsed throws
            // FormatException.
            return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        private static double ParseDouble(string text)
        {
            // The invariant culture makes "." the decimal separator whatever the machine's
            // culture.
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Equality

        /// <summary>
        /// Equal when numbers, times, texts, temperatures, start position, user, method and events
        /// are equal.
        /// </summary>
        public bool Equals(BaseMeasurement other)
        {
            // Tester, measurement unit and sensor assembly are not compared.
            if ((object)other == null)
                return false;
            // The static object.Equals calls handle null on either side before using the objects'
            // own Equals. Events must match one by one in the same order, and a null list equals
            // only a null list.
            return SampleNr == other.SampleNr && SequenceNr == other.SequenceNr && ResultcodeIndex == other.ResultcodeIndex
                && Remark == other.Remark && AutomationDesignation == other.AutomationDesignation
                && StartTime == other.StartTime && EndTime == other.EndTime && TestTimeInSeconds == other.TestTimeInSeconds
                && SensorTemperature == other.SensorTemperature && SensorTemperatureADC == other.SensorTemperatureADC
                && TemperatureCompensationInEffect == other.TemperatureCompensationInEffect
                && Equals(StartPosition, other.StartPosition) && Equals(User, other.User) && Equals(Method, other.Method)
                && (MeasurementEvents == null ? other.MeasurementEvents == null
                    : other.MeasurementEvents != null && MeasurementEvents.SequenceEqual(other.MeasurementEvents));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BaseMeasurement);
        }

        public override int GetHashCode()
        {
            // Combines only SampleNr, SequenceNr and StartTime, all compared by Equals, so equal
            // measurements always hash alike. The shift keeps equal small numbers from cancelling:
            // SampleNr 3 and SequenceNr 3 give 3 ^ 768 = 771 rather than 0.
            return SampleNr.GetHashCode() ^ (SequenceNr.GetHashCode() << 8) ^ StartTime.GetHashCode();
        }

        #endregion
    }
}
