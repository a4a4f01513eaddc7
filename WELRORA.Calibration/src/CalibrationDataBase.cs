using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using WELRORA.SigmaInterfaces;
using WELRORA.Statistics;

namespace WELRORA.Calibration
{
    /// <summary>
    /// Header and statistics of a calibration run. The run is saved as JSON by the screens, and
    /// as XML through WriteXml/ReadXml (the caller writes and reads the enclosing element).
    /// </summary>
    public abstract class CalibrationDataBase : ICalibrationDataForReportsBase
    {
        private const string EntryElement = "Entry";
        private const string StatisticsTargetElement = "StatisticsTarget";

        public DateTime Time { get; set; }
        public DateTime DueTime { get; set; }
        public string SoftwareVersion { get; set; }
        public string UserName { get; set; }
        public string CertificateId { get; set; }
        public string TesterName { get; set; }
        public string TesterSerialNumber { get; set; }
        public string CustomerName { get; set; }
        public string CameraSerialNumber { get; set; }

        /// <summary>
        /// Statistics of the entry values against the target the screen chose.
        /// </summary>
        public GeneralStatistics Statistics { get; set; }

        IStatistics ICalibrationDataForReportsBase.Statistics => Statistics == null ? null : new StatisticsView(Statistics);

        /// <summary>
        /// Values of the entries, from which the statistics are rebuilt when a file is read.
        /// </summary>
        protected abstract IEnumerable<double> EntryValues { get; }

        protected void CopyHeader(CalibrationDataBase other)
        {
            Time = other.Time;
            DueTime = other.DueTime;
            SoftwareVersion = other.SoftwareVersion;
            UserName = other.UserName;
            CertificateId = other.CertificateId;
            TesterName = other.TesterName;
            TesterSerialNumber = other.TesterSerialNumber;
            CustomerName = other.CustomerName;
            CameraSerialNumber = other.CameraSerialNumber;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(nameof(Time), CalibrationXml.ToText(Time));
            writer.WriteElementString(nameof(DueTime), CalibrationXml.ToText(DueTime));
            writer.WriteElementString(nameof(SoftwareVersion), SoftwareVersion ?? string.Empty);
            writer.WriteElementString(nameof(UserName), UserName ?? string.Empty);
            writer.WriteElementString(nameof(CertificateId), CertificateId ?? string.Empty);
            writer.WriteElementString(nameof(TesterName), TesterName ?? string.Empty);
            writer.WriteElementString(nameof(TesterSerialNumber), TesterSerialNumber ?? string.Empty);
            writer.WriteElementString(nameof(CustomerName), CustomerName ?? string.Empty);
            writer.WriteElementString(nameof(CameraSerialNumber), CameraSerialNumber ?? string.Empty);
            WriteXmlElements(writer);
            // The statistics are a function of the entries and their target, so only the target
            // is stored.
            if (Statistics != null)
                writer.WriteElementString(StatisticsTargetElement, CalibrationXml.ToText(Statistics.compvalue));
        }

        /// <summary>
        /// Reads the elements written by WriteXml, from the reader's position (after the start tag
        /// of the enclosing element) up to the enclosing end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            double? statisticsTarget = null;
            CalibrationXml.ReadContent(reader, r =>
            {
                if (r.Name != StatisticsTargetElement)
                    return ReadXmlElement(r);
                statisticsTarget = CalibrationXml.ToDouble(r.ReadElementContentAsString());
                return true;
            });

            Statistics = statisticsTarget.HasValue ? new GeneralStatistics(statisticsTarget.Value, EntryValues) : null;
        }

        protected abstract void WriteXmlElements(XmlWriter writer);

        protected virtual bool ReadXmlElement(XmlReader reader)
        {
            switch (reader.Name)
            {
                case nameof(Time): Time = CalibrationXml.ToDateTime(reader.ReadElementContentAsString()); return true;
                case nameof(DueTime): DueTime = CalibrationXml.ToDateTime(reader.ReadElementContentAsString()); return true;
                case nameof(SoftwareVersion): SoftwareVersion = reader.ReadElementContentAsString(); return true;
                case nameof(UserName): UserName = reader.ReadElementContentAsString(); return true;
                case nameof(CertificateId): CertificateId = reader.ReadElementContentAsString(); return true;
                case nameof(TesterName): TesterName = reader.ReadElementContentAsString(); return true;
                case nameof(TesterSerialNumber): TesterSerialNumber = reader.ReadElementContentAsString(); return true;
                case nameof(CustomerName): CustomerName = reader.ReadElementContentAsString(); return true;
                case nameof(CameraSerialNumber): CameraSerialNumber = reader.ReadElementContentAsString(); return true;
                default: return false;
            }
        }

        protected static void WriteEntries<T>(XmlWriter writer, string elementName, IEnumerable<T> entries) where T : CalibrationEntryBase
        {
            writer.WriteStartElement(elementName);
            foreach (var entry in entries ?? Enumerable.Empty<T>())
            {
                writer.WriteStartElement(EntryElement);
                entry.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        protected static List<T> ReadEntries<T>(XmlReader reader) where T : CalibrationEntryBase, new()
        {
            var entries = new List<T>();
            CalibrationXml.ReadChildren(reader, r =>
            {
                if (r.Name != EntryElement)
                    return false;
                var entry = new T();
                CalibrationXml.ReadChildren(r, entry.ReadXmlElement);
                entries.Add(entry);
                return true;
            });
            return entries;
        }

        protected static T ReadToolSet<T>(XmlReader reader) where T : CalibrationToolSet, new()
        {
            var toolSet = new T();
            CalibrationXml.ReadChildren(reader, toolSet.ReadXmlElement);
            return toolSet;
        }

        protected static void WriteToolSet(XmlWriter writer, string elementName, CalibrationToolSet toolSet)
        {
            if (toolSet == null)
                return;
            writer.WriteStartElement(elementName);
            toolSet.WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The figures of GeneralStatistics that a report reads through IStatistics.
        /// </summary>
        private sealed class StatisticsView : IStatistics
        {
            private readonly GeneralStatistics _statistics;

            public StatisticsView(GeneralStatistics statistics)
            {
                _statistics = statistics;
            }

            public double Min => _statistics.Min;
            public double Avg => _statistics.Avg;
            public double Max => _statistics.Max;
            public double Range => _statistics.Range;
            public double? StandardDev => _statistics.StandardDev;
            public int N => _statistics.N;
        }
    }
}
