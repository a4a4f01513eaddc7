using System.Collections.Generic;
using System.Linq;
using System.Xml;
using WELRORA.SigmaInterfaces;
using WELRORA.Statistics;

namespace WELRORA.Calibration
{
    /// <summary>
    /// Repeatability run of object dimensions measured by a camera against a calibration sheet.
    /// </summary>
    public partial class CalibrationDataDimensional : CalibrationDataBase, ICalibrationDataForDimensionalReports
    {
        public CalibrationDataDimensional()
        {
        }

        /// <summary>
        /// Copy with every length multiplied by factor (1e6 turns metres into µm for a report);
        /// statistics, when the original has them, are worked out again on the scaled values.
        /// </summary>
        public CalibrationDataDimensional(CalibrationDataDimensional other, double factor)
        {
            CopyHeader(other);
            if (other.CalibrationSheet != null)
            {
                CalibrationSheet = new CalibrationToolSetWithTargetValue
                {
                    Type = other.CalibrationSheet.Type,
                    SerialNumber = other.CalibrationSheet.SerialNumber,
                    CertificateId = other.CalibrationSheet.CertificateId,
                    DueTime = other.CalibrationSheet.DueTime,
                    TargetValue = other.CalibrationSheet.TargetValue * factor
                };
            }

            CalibrationEntries = other.CalibrationEntries?.Select(entry => new CalibrationEntryWithTargetValue
            {
                Index = entry.Index,
                Time = entry.Time,
                Value = entry.Value * factor,
                TargetValue = entry.TargetValue * factor
            }).ToList();

            if (other.Statistics != null)
                Statistics = new GeneralStatistics(other.Statistics.compvalue * factor, EntryValues);
        }

        public CalibrationToolSetWithTargetValue CalibrationSheet { get; set; }

        ICalibrationToolSetWithTargetValue ICalibrationDataForDimensionalReports.CalibrationSheet => CalibrationSheet;

        public List<CalibrationEntryWithTargetValue> CalibrationEntries { get; set; } = new List<CalibrationEntryWithTargetValue>();

        List<ICalibrationValueEntryWithTarget> ICalibrationDataForDimensionalReports.CalibrationEntries =>
            CalibrationEntries?.Cast<ICalibrationValueEntryWithTarget>().ToList();

        protected override IEnumerable<double> EntryValues =>
            (CalibrationEntries ?? Enumerable.Empty<CalibrationEntryWithTargetValue>()).Select(entry => entry.Value);

        protected override void WriteXmlElements(XmlWriter writer)
        {
            WriteToolSet(writer, nameof(CalibrationSheet), CalibrationSheet);
            WriteEntries(writer, nameof(CalibrationEntries), CalibrationEntries);
        }

        protected override bool ReadXmlElement(XmlReader reader)
        {
            switch (reader.Name)
            {
                case nameof(CalibrationSheet): CalibrationSheet = ReadToolSet<CalibrationToolSetWithTargetValue>(reader); return true;
                case nameof(CalibrationEntries): CalibrationEntries = ReadEntries<CalibrationEntryWithTargetValue>(reader); return true;
                default: return base.ReadXmlElement(reader);
            }
        }
    }
}
