using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// One sample of a force measurement as sent by the tester: sample index, time (s), stage
    /// position X/Y/Z (m), force (N, with and without the correlation factor), its rate of change
    /// (N/s), the filtered raw AD counts and the sensor temperature in AD counts.
    /// </summary>
    public partial class ForceGraphData : IXmlSerializable, IEquatable<ForceGraphData>
    {
        public uint Index { get; set; }
        public double Time { get; set; }
        public double xPos { get; set; }
        public double yPos { get; set; }
        public double zPos { get; set; }
        public double Force { get; set; }
        public double ForceWithoutCorrelationFactor { get; set; }
        public double dFdt { get; set; }
        public double RawForceCounts { get; set; }
        public double TemperatureOfForceSensorInAdCounts { get; set; }

        #region CSV
        /// <summary>
        /// Column header written before the samples; ReadSamples reads the lines after it.
        /// </summary>
        public const string CsvHeaderWithTime = "Index,x,y,z,,Time,Force";

        /// <summary>
        /// Writes the metadata lines, the column header and one line per sample
        /// (index,x,y,z,,time,force) with invariant numbers.
        /// </summary>
        public static void SaveAsCSV(TextWriter tw, IEnumerable<ForceGraphData> samples, IEnumerable<string> metadata)
        {
            if (metadata != null)
            {
                foreach (var line in metadata)
                    tw.WriteLine(line);
            }
            tw.WriteLine(CsvHeaderWithTime);
            if (samples == null)
                return;
            foreach (var sample in samples)
            {
                tw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1:R},{2:R},{3:R},,{4:R},{5:R}",
                    sample.Index, sample.xPos, sample.yPos, sample.zPos, sample.Time, sample.Force));
            }
        }

        /// <summary>
        /// Reads sample lines (index,x,y,z,force, or index,x,y,z,,time,force when hasTimeLine)
        /// until the end of the text or the first line that is not a sample. Empty lines are
        /// skipped. The force read is taken as the force without correlation factor too.
        /// </summary>
        public static List<ForceGraphData> ReadSamples(TextReader reader, bool hasTimeLine, char separationCharacter = ',')
        {
            var samples = new List<ForceGraphData>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                var fields = line.Split(separationCharacter);
                int expected = hasTimeLine ? 7 : 5;
                if (fields.Length < expected)
                    break;
                if (!uint.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out uint index))
                    break;
                var sample = new ForceGraphData
                {
                    Index = index,
                    xPos = ParseField(fields[1]),
                    yPos = ParseField(fields[2]),
                    zPos = ParseField(fields[3]),
                };
                if (hasTimeLine)
                {
                    sample.Time = ParseField(fields[5]);
                    sample.Force = ParseField(fields[6]);
                }
                else
                {
                    sample.Force = ParseField(fields[4]);
                }
                sample.ForceWithoutCorrelationFactor = sample.Force;
                samples.Add(sample);
            }
            return samples;
        }

        private static double ParseField(string field)
        {
            return double.Parse(field, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
        #endregion

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// The values are attributes of the element the caller opened (named after the runtime
        /// type), so a sample takes one line.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            reader.MoveToElement();
            Index = uint.Parse(reader.GetAttribute("Index") ?? "0", CultureInfo.InvariantCulture);
            Time = ReadAttribute(reader, "Time");
            xPos = ReadAttribute(reader, "x");
            yPos = ReadAttribute(reader, "y");
            zPos = ReadAttribute(reader, "z");
            Force = ReadAttribute(reader, "Force");
            ForceWithoutCorrelationFactor = reader.GetAttribute("ForceWithoutCorrelationFactor") != null ? ReadAttribute(reader, "ForceWithoutCorrelationFactor") : Force;
            dFdt = ReadAttribute(reader, "dFdt");
            RawForceCounts = ReadAttribute(reader, "RawForceCounts");
            TemperatureOfForceSensorInAdCounts = ReadAttribute(reader, "Temperature");
        }

        private static double ReadAttribute(XmlReader reader, string name)
        {
            var value = reader.GetAttribute(name);
            return value == null ? 0.0 : double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Index", Index.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Time", Time.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("x", xPos.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("y", yPos.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("z", zPos.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Force", Force.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ForceWithoutCorrelationFactor", ForceWithoutCorrelationFactor.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("dFdt", dFdt.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("RawForceCounts", RawForceCounts.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Temperature", TemperatureOfForceSensorInAdCounts.ToString("R", CultureInfo.InvariantCulture));
        }
        #endregion

        public bool Equals(ForceGraphData other)
        {
            if ((object)other == null || other.GetType() != GetType())
                return false;
            return Index == other.Index && Time == other.Time && xPos == other.xPos && yPos == other.yPos && zPos == other.zPos
                && Force == other.Force && ForceWithoutCorrelationFactor == other.ForceWithoutCorrelationFactor && dFdt == other.dFdt
                && RawForceCounts == other.RawForceCounts && TemperatureOfForceSensorInAdCounts == other.TemperatureOfForceSensorInAdCounts;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ForceGraphData);
        }

        public override int GetHashCode()
        {
            return Index.GetHashCode() ^ Force.GetHashCode() ^ Time.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}: t={1} s, F={2} N, ({3}, {4}, {5}) m", Index, Time, Force, xPos, yPos, zPos);
        }
    }
}
