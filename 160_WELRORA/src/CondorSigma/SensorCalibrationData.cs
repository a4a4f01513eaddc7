/*
 * Keeps force sensor calibrations and converts between AD counts and newton with them.
 * BaseCalibrationData holds one polynomial. SensorCalibrationData adds the required polynomial
 * order, reading it through the per-element hook ReadXmlElement and writing it by extending
 * WriteXml. SensorCalibrationDataWithMultipleSegments holds a list of
 * SingleSensorCalibrationDataSegment and picks one segment per count or force; every class
 * evaluates its polynomials through CalibrationCalculations. Both calibration kinds serialize as
 * UTF-8 bytes under a CalibrationData root element, and both count the due date as
 * LastCalibrationTime plus CalibrationIntervalInDays.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Calibration of a force sensor as a polynomial of at most third order from AD counts to
    /// newton: force = Factor3·c³ + Factor2·c² + Factor1·c + Factor0 (with CalibrationDataUnit
    /// N/AdcCount). A calibration is due CalibrationIntervalInDays after LastCalibrationTime.
    /// </summary>
    public partial class BaseCalibrationData : SimpleINotifyPropertyChangedImplementation, ICalibrationDataPolynominal, IXmlSerializable, IEquatable<BaseCalibrationData>
    {
        /// <summary>
        /// Root element name shared by the byte form of both calibration kinds. ReadXml does not
        /// check it and only reads the children.
        /// </summary>
        public const string GenericRootElementName = "CalibrationData";

        private double _factor3;
        private double _factor2;
        private double _factor1;
        private double _factor0;

        /// <summary>
        /// A fresh object is due 365 days from now and has all factors zero, so SanityCheck rejects
        /// it until factors are set.
        /// </summary>
        public BaseCalibrationData()
        {
            CalibrationDataUnit = CalibrationDataUnitType.NperAdcCount;
            CalibrationIntervalInDays = 365;
            LastCalibrationTime = DateTime.Now;
        }

        public double Factor3 { get { return _factor3; } set { if (_factor3 != value) { _factor3 = value; OnPropertyChanged(); } } }
        public double Factor2 { get { return _factor2; } set { if (_factor2 != value) { _factor2 = value; OnPropertyChanged(); } } }
        public double Factor1 { get { return _factor1; } set { if (_factor1 != value) { _factor1 = value; OnPropertyChanged(); } } }
        public double Factor0 { get { return _factor0; } set { if (_factor0 != value) { _factor0 = value; OnPropertyChanged(); } } }

        /// <summary>
        /// Unlike the factors, these three properties raise no change notification.
        /// </summary>
        public CalibrationDataUnitType CalibrationDataUnit { get; set; }
        public DateTime LastCalibrationTime { get; set; }
        public int CalibrationIntervalInDays { get; set; }

        public DateTime DueCalibrationTime
        {
            // With the default 365 days, a calibration made 400 days ago was due 35 days ago.
            get { return LastCalibrationTime.AddDays(CalibrationIntervalInDays); }
        }

        /// <summary>
        /// Whole days until the calibration is due; negative when it is overdue.
        /// </summary>
        public int DaysBeforeCalibrationRequired
        {
            // Floor rounds toward minus infinity. 1.5 days left gives 1, and 0.2 days overdue
            // gives -1, so the value is negative from the first moment past the due time.
            get { return (int)Math.Floor((DueCalibrationTime - DateTime.Now).TotalDays); }
        }

        public int GetCalibrationOrder()
        {
            // The order is that of the highest non-zero factor. Factor3 0 with Factor2 1e-9 gives
            // 2, and a calibration with only Factor0 gives 0.
            if (Factor3 != 0) return 3;
            if (Factor2 != 0) return 2;
            if (Factor1 != 0) return 1;
            return 0;
        }

        public double ApplyCalibration(double adcounts)
        {
            // The factors are passed lowest order first, matching the polynomial force = F0 + F1·c
            // + F2·c² + F3·c³.
            return CalibrationCalculations.PolynomalFromADCountsToForceInNewton(adcounts, Factor0, Factor1, Factor2, Factor3);
        }

        public double InverseCalibration(double forceInNewton)
        {
            return CalibrationCalculations.PolynomalFromForceInNewtonToADCounts(forceInNewton, Factor0, Factor1, Factor2, Factor3);
        }

        /// <summary>
        /// Each setter notifies on its own when its factor changes, so one call can raise up to
        /// four notifications.
        /// </summary>
        public void Update(double factor3, double factor2, double factor1, double factor0)
        {
            Factor3 = factor3;
            Factor2 = factor2;
            Factor1 = factor1;
            Factor0 = factor0;
        }

        public void Update(double[] calibrationValuesLowerOrderFirst)
        {
            // Missing entries count as zero. {0.5, 0.01} sets Factor0 to 0.5 and Factor1 to 0.01,
            // and clears Factor2 and Factor3. Entries past index 3 are ignored.
            double Get(int i) => calibrationValuesLowerOrderFirst.Length > i ? calibrationValuesLowerOrderFirst[i] : 0.0;
            Update(Get(3), Get(2), Get(1), Get(0));
        }

        public void UpdateCalibrationTime()
        {
            LastCalibrationTime = DateTime.Now;
        }

        /// <summary>
        /// A calibration without a linear factor cannot turn counts into force.
        /// </summary>
        public virtual void SanityCheck()
        {
            // Factor0 alone does not pass, since an offset alone maps every count to the same
            // force. The exception carries a configuration error code.
            if (Factor1 == 0 && Factor2 == 0 && Factor3 == 0)
                throw new CalibrationException("Calibration data has no factors: forces cannot be calculated", ApplicationErrors.ConfigurationError);
        }

        public virtual UIElement GetUIElementCalibrationDataEditProperties()
        {
            return new UserControlBaseCalibrationData(this);
        }

        public byte[] GetByteArrayFromCalibrationData()
        {
            var sb = new StringBuilder();
            // Disposing the writer at the end of the using block flushes it, so the StringBuilder
            // is read only afterwards and holds the complete text.
            using (var writer = XmlWriter.Create(sb, Utils.MyXmlWriterSettings))
            {
                // WriteXml writes only child elements, so this method supplies the root element
                // around them.
                writer.WriteStartElement(GenericRootElementName);
                WriteXml(writer);
                writer.WriteEndElement();
            }
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        public virtual void ReadXml(XmlReader reader)
        {
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // The loop is bounded by the start element's depth, and each child element goes to the
            // virtual ReadXmlElement. Subclasses can therefore add element names without repeating
            // the loop. An empty element leaves everything unchanged.
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    return;
                if (reader.NodeType == XmlNodeType.Element)
                    ReadXmlElement(reader);
            }
        }

        protected virtual void ReadXmlElement(XmlReader reader)
        {
            // Unknown names are ignored. A parse error throws and leaves the elements read before
            // it already applied.
            switch (reader.Name)
            {
                case "Factor3": Factor3 = ParseDouble(reader.ReadString()); break;
                case "Factor2": Factor2 = ParseDouble(reader.ReadString()); break;
                case "Factor1": Factor1 = ParseDouble(reader.ReadString()); break;
                case "Factor0": Factor0 = ParseDouble(reader.ReadString()); break;
                case "CalibrationDataUnit": CalibrationDataUnit = (CalibrationDataUnitType)Enum.Parse(typeof(CalibrationDataUnitType), reader.ReadString()); break;
                // RoundtripKind keeps the DateTimeKind that the "o" format records, so the kind of
                // a written time survives reading.
                case "LastCalibrationTime": LastCalibrationTime = DateTime.Parse(reader.ReadString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); break;
                case "CalibrationIntervalInDays": CalibrationIntervalInDays = int.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
            }
        }

        protected static double ParseDouble(string text)
        {
            // Invariant culture matches the writer: "0.5" parses as one half whatever the thread
            // culture is.
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            // The round-trip format "R" keeps each factor exact, so re-read factors compare equal
            // to the written ones.
            writer.WriteElementString("Factor3", Factor3.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Factor2", Factor2.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Factor1", Factor1.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Factor0", Factor0.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("CalibrationDataUnit", CalibrationDataUnit.ToString());
            writer.WriteElementString("LastCalibrationTime", LastCalibrationTime.ToString("o", CultureInfo.InvariantCulture));
            writer.WriteElementString("CalibrationIntervalInDays", CalibrationIntervalInDays.ToString(CultureInfo.InvariantCulture));
        }
        #endregion

        public bool Equals(BaseCalibrationData other)
        {
            // The runtime types must match. A SensorCalibrationData therefore never equals a
            // BaseCalibrationData with the same values, whichever side the comparison starts from.
            if ((object)other == null || other.GetType() != GetType())
                return false;
            return Factor3 == other.Factor3 && Factor2 == other.Factor2 && Factor1 == other.Factor1 && Factor0 == other.Factor0
                && CalibrationDataUnit == other.CalibrationDataUnit && LastCalibrationTime == other.LastCalibrationTime && CalibrationIntervalInDays == other.CalibrationIntervalInDays;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BaseCalibrationData);
        }

        public override int GetHashCode()
        {
            // Only the factors are hashed, a subset of what Equals compares, so equal objects hash
            // alike.
            return Factor3.GetHashCode() ^ Factor2.GetHashCode() ^ Factor1.GetHashCode() ^ Factor0.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "F3={0}, F2={1}, F1={2}, F0={3} ({4})", Factor3, Factor2, Factor1, Factor0, CalibrationDataUnit);
        }
    }

    /// <summary>
    /// The calibration of a force sensor, with the polynomial order the calibration procedure has
    /// to determine (RequiredCalibrationPolynomType).
    /// </summary>
    public class SensorCalibrationData : BaseCalibrationData
    {
        /// <summary>
        /// First order unless ReadXmlElement finds the element and replaces it.
        /// </summary>
        public CalibrationPolynomType RequiredCalibrationPolynomType { get; set; } = CalibrationPolynomType.firstOrder;

        /// <summary>
        /// A linear calibration of 1 gf per 10 AD counts, used for example sensors.
        /// </summary>
        public static SensorCalibrationData GetSampleSensorCalibrationData()
        {
            // The object initializer runs after the base constructor, so unit, interval and
            // calibration time keep their defaults.
            return new SensorCalibrationData
            {
                Factor1 = SiUnitsBase.FromGramForce(1.0) / 10.0,
                RequiredCalibrationPolynomType = CalibrationPolynomType.firstOrder,
            };
        }

        public override UIElement GetUIElementCalibrationDataEditProperties()
        {
            return new UserControlSensorCalibrationData(this);
        }

        protected override void ReadXmlElement(XmlReader reader)
        {
            // The subclass handles its own element and hands every other name to the base, so base
            // and subclass elements may come in any order.
            if (reader.Name == "RequiredCalibrationPolynomType")
                RequiredCalibrationPolynomType = (CalibrationPolynomType)Enum.Parse(typeof(CalibrationPolynomType), reader.ReadString());
            else
                base.ReadXmlElement(reader);
        }

        public override void WriteXml(XmlWriter writer)
        {
            // The base elements are written first, then the order element, all inside the root
            // element the caller has open.
            base.WriteXml(writer);
            writer.WriteElementString("RequiredCalibrationPolynomType", RequiredCalibrationPolynomType.ToString());
        }
    }

    /// <summary>
    /// One segment of a segmented calibration: the polynomial valid from StartADCount to
    /// StopADCount.
    /// </summary>
    public class SingleSensorCalibrationDataSegment : IEquatable<SingleSensorCalibrationDataSegment>
    {
        public int StartADCount { get; set; }
        /// <summary>
        /// When the segmented calibration picks a segment, a count equal to StopADCount belongs to
        /// this segment. StartADCount serves only to sort the segments.
        /// </summary>
        public int StopADCount { get; set; }
        public double Factor3 { get; set; }
        public double Factor2 { get; set; }
        public double Factor1 { get; set; }
        public double Factor0 { get; set; }

        public double ApplyCalibration(double adcounts)
        {
            return CalibrationCalculations.PolynomalFromADCountsToForceInNewton(adcounts, Factor0, Factor1, Factor2, Factor3);
        }

        public double InverseCalibration(double forceInNewton)
        {
            return CalibrationCalculations.PolynomalFromForceInNewtonToADCounts(forceInNewton, Factor0, Factor1, Factor2, Factor3);
        }

        public bool Equals(SingleSensorCalibrationDataSegment other)
        {
            return (object)other != null && StartADCount == other.StartADCount && StopADCount == other.StopADCount
                && Factor3 == other.Factor3 && Factor2 == other.Factor2 && Factor1 == other.Factor1 && Factor0 == other.Factor0;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SingleSensorCalibrationDataSegment);
        }

        public override int GetHashCode()
        {
            // StopADCount is shifted eight bits so that swapped start and stop counts do not give
            // the same hash. The fields left out keep equal segments hashing alike.
            return StartADCount ^ (StopADCount << 8) ^ Factor1.GetHashCode() ^ Factor0.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0}..{1}] F3={2}, F2={3}, F1={4}, F0={5}", StartADCount, StopADCount, Factor3, Factor2, Factor1, Factor0);
        }
    }

    /// <summary>
    /// A calibration made of consecutive segments, each with its own polynomial over its AD count
    /// range. Counts below the first or above the last segment use that first or last segment.
    /// </summary>
    public class SensorCalibrationDataWithMultipleSegments : SimpleINotifyPropertyChangedImplementation, ICalibrationData, IXmlSerializable, IEquatable<SensorCalibrationDataWithMultipleSegments>
    {
        /// <summary>
        /// Same defaults as BaseCalibrationData, with an empty segment list that SanityCheck
        /// rejects until segments are added.
        /// </summary>
        public SensorCalibrationDataWithMultipleSegments()
        {
            CalibrationDataUnit = CalibrationDataUnitType.NperAdcCount;
            CalibrationIntervalInDays = 365;
            LastCalibrationTime = DateTime.Now;
        }

        /// <summary>
        /// The property is get-only, so the list object stays the same, while callers and ReadXml
        /// change its contents.
        /// </summary>
        public List<SingleSensorCalibrationDataSegment> Segments { get; } = new List<SingleSensorCalibrationDataSegment>();
        public CalibrationDataUnitType CalibrationDataUnit { get; set; }
        public DateTime LastCalibrationTime { get; set; }
        public int CalibrationIntervalInDays { get; set; }
        public DateTime DueCalibrationTime { get { return LastCalibrationTime.AddDays(CalibrationIntervalInDays); } }
        public int DaysBeforeCalibrationRequired { get { return (int)Math.Floor((DueCalibrationTime - DateTime.Now).TotalDays); } }

        private SingleSensorCalibrationDataSegment SegmentForCounts(double adcounts)
        {
            // The segments are sorted by StartADCount on every call, so the list may hold them in
            // any order. OrderBy is stable, so segments with equal starts keep their list order.
            var ordered = Segments.OrderBy(s => s.StartADCount).ToList();
            if (ordered.Count == 0)
                throw new CalibrationException("Segmented calibration data has no segments", ApplicationErrors.ConfigurationError);
            foreach (var segment in ordered)
            {
                // The first segment whose StopADCount is not below the count wins, and start
                // counts are not checked. With 0..1000 and 1001..2000, 1500 picks the second
                // segment, -50 the first, and 1000.5 in the gap the second. 2500 falls through to
                // the last.
                if (adcounts <= segment.StopADCount)
                    return segment;
            }
            return ordered[ordered.Count - 1];
        }

        public double ApplyCalibration(double adcounts)
        {
            return SegmentForCounts(adcounts).ApplyCalibration(adcounts);
        }

        /// <summary>
        /// Uses the first segment whose force range (at its start and stop counts) holds the
        /// force; forces outside all ranges use the first or last segment.
        /// </summary>
        public double InverseCalibration(double forceInNewton)
        {
            var ordered = Segments.OrderBy(s => s.StartADCount).ToList();
            if (ordered.Count == 0)
                throw new CalibrationException("Segmented calibration data has no segments", ApplicationErrors.ConfigurationError);
            foreach (var segment in ordered)
            {
                // The force at each segment's stop count is the switch point, which matches the
                // right segment when force rises with counts. With stop forces 10 N and 25 N, 12 N
                // is inverted by the second segment, and 30 N passes neither test and uses the
                // last.
                double stopForce = segment.ApplyCalibration(segment.StopADCount);
                if (forceInNewton <= stopForce)
                    return segment.InverseCalibration(forceInNewton);
            }
            return ordered[ordered.Count - 1].InverseCalibration(forceInNewton);
        }

        public void UpdateCalibrationTime()
        {
            LastCalibrationTime = DateTime.Now;
        }

        public void SanityCheck()
        {
            // Only an empty list fails here; overlapping or unordered segments pass.
            if (Segments.Count == 0)
                throw new CalibrationException("Segmented calibration data has no segments", ApplicationErrors.ConfigurationError);
        }

        public UIElement GetUIElementCalibrationDataEditProperties()
        {
            return new UserControlSensorCalibrationDataWithMultipleSegments(this);
        }

        public byte[] GetByteArrayFromCalibrationData()
        {
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb, Utils.MyXmlWriterSettings))
            {
                writer.WriteStartElement(BaseCalibrationData.GenericRootElementName);
                WriteXml(writer);
                writer.WriteEndElement();
            }
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            int depth = reader.Depth;
            // The list is cleared only after the empty-element check. An empty element keeps the
            // current segments, and any other element replaces them with those read.
            Segments.Clear();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    return;
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                switch (reader.Name)
                {
                    case "CalibrationDataUnit": CalibrationDataUnit = (CalibrationDataUnitType)Enum.Parse(typeof(CalibrationDataUnitType), reader.ReadString()); break;
                    case "LastCalibrationTime": LastCalibrationTime = DateTime.Parse(reader.ReadString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); break;
                    case "CalibrationIntervalInDays": CalibrationIntervalInDays = int.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                    // Segment data sits in attributes, not in child elements. All six must be
                    // present, because parsing a missing attribute, which comes back as null,
                    // throws. Segments are added in document order.
                    case "Segment":
                        Segments.Add(new SingleSensorCalibrationDataSegment
                        {
                            StartADCount = int.Parse(reader.GetAttribute("StartADCount"), CultureInfo.InvariantCulture),
                            StopADCount = int.Parse(reader.GetAttribute("StopADCount"), CultureInfo.InvariantCulture),
                            Factor3 = double.Parse(reader.GetAttribute("Factor3"), CultureInfo.InvariantCulture),
                            Factor2 = double.Parse(reader.GetAttribute("Factor2"), CultureInfo.InvariantCulture),
                            Factor1 = double.Parse(reader.GetAttribute("Factor1"), CultureInfo.InvariantCulture),
                            Factor0 = double.Parse(reader.GetAttribute("Factor0"), CultureInfo.InvariantCulture),
                        });
                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("CalibrationDataUnit", CalibrationDataUnit.ToString());
            writer.WriteElementString("LastCalibrationTime", LastCalibrationTime.ToString("o", CultureInfo.InvariantCulture));
            writer.WriteElementString("CalibrationIntervalInDays", CalibrationIntervalInDays.ToString(CultureInfo.InvariantCulture));
            // Segments are written in list order. A round trip therefore keeps the order that
            // Equals compares with SequenceEqual.
            foreach (var segment in Segments)
            {
                writer.WriteStartElement("Segment");
                writer.WriteAttributeString("StartADCount", segment.StartADCount.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("StopADCount", segment.StopADCount.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Factor3", segment.Factor3.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Factor2", segment.Factor2.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Factor1", segment.Factor1.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Factor0", segment.Factor0.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
        }
        #endregion

        public bool Equals(SensorCalibrationDataWithMultipleSegments other)
        {
            // Segments must match one by one in list order. The same segments in a different order
            // are not equal, even though they calibrate alike.
            return (object)other != null && CalibrationDataUnit == other.CalibrationDataUnit && LastCalibrationTime == other.LastCalibrationTime
                && Segments.SequenceEqual(other.Segments);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SensorCalibrationDataWithMultipleSegments);
        }

        public override int GetHashCode()
        {
            // The hash uses the segment count and the calibration time, both of which Equals
            // compares.
            return Segments.Count ^ LastCalibrationTime.GetHashCode();
        }
    }
}
