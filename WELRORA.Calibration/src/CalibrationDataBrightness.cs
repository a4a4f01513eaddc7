/*
 * Holds one brightness calibration of a camera light and fills in this type's part of the XML form
 * of calibration data. WriteXmlElements writes its header values, lux meter and entries as
 * elements named after the properties. ReadXmlElement reads the same names back and passes any
 * other name to the base class. EntryValues hands the entry values to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Calibration
{
    /// <summary>
    /// Brightness calibration of a camera light, measured with a lux meter: the average of the
    /// entries is the brightness factor the dimmer applies to reach TargetLightIntensity.
    /// </summary>
    public class CalibrationDataBrightness : CalibrationDataBase, ICalibrationDataForBrightnessReports
    {
        public CalibrationToolSet LuxMeter { get; set; }

        /// <summary>
        /// Exposes the same tool set under the interface type; null when LuxMeter is null.
        /// </summary>
        ICalibrationToolSet ICalibrationDataForBrightnessReports.LuxMeter => LuxMeter;

        public double TargetLightIntensity { get; set; }

        /// <summary>
        /// Limit of bias plus three sigma, as a fraction of the target, for Pass.
        /// </summary>
        public double TargetBiasPlus3SigmaFraction { get; set; }

        public bool Pass { get; set; }

        /// <summary>
        /// Factor handed to the dimmer; 1 (no correction) until a calibration is calculated.
        /// </summary>
        public double AvgBrightnessFactor { get; set; } = 1.0;

        public List<CalibrationEntryBrightness> CalibrationEntries { get; set; } = new List<CalibrationEntryBrightness>();

        /// <summary>
        /// Builds a new list on each get, so adding to it leaves CalibrationEntries unchanged; null
        /// when CalibrationEntries is null.
        /// </summary>
        List<ICalibrationValueEntryBrightness> ICalibrationDataForBrightnessReports.CalibrationEntries =>
            CalibrationEntries?.Cast<ICalibrationValueEntryBrightness>().ToList();

        /// <summary>
        /// A null entries list counts as no values instead of throwing.
        /// </summary>
        protected override IEnumerable<double> EntryValues =>
            (CalibrationEntries ?? Enumerable.Empty<CalibrationEntryBrightness>()).Select(entry => entry.Value);

        protected override void WriteXmlElements(XmlWriter writer)
        {
            writer.WriteElementString(nameof(TargetLightIntensity), CalibrationXml.ToText(TargetLightIntensity));
            writer.WriteElementString(nameof(TargetBiasPlus3SigmaFraction), CalibrationXml.ToText(TargetBiasPlus3SigmaFraction));
            writer.WriteElementString(nameof(Pass), XmlConvert.ToString(Pass));
            writer.WriteElementString(nameof(AvgBrightnessFactor), CalibrationXml.ToText(AvgBrightnessFactor));
            WriteToolSet(writer, nameof(LuxMeter), LuxMeter);
            WriteEntries(writer, nameof(CalibrationEntries), CalibrationEntries);
        }

        /// <summary>
        /// Returns true when it has read the element the reader is on. ReadElementContentAsString
        /// moves the reader past that element, so the caller's loop goes on at the next sibling.
        /// </summary>
        protected override bool ReadXmlElement(XmlReader reader)
        {
            switch (reader.Name)
            {
                case nameof(TargetLightIntensity): TargetLightIntensity = CalibrationXml.ToDouble(reader.ReadElementContentAsString()); return true;
                case nameof(TargetBiasPlus3SigmaFraction): TargetBiasPlus3SigmaFraction = CalibrationXml.ToDouble(reader.ReadElementContentAsString()); return true;
                case nameof(Pass): Pass = XmlConvert.ToBoolean(reader.ReadElementContentAsString()); return true;
                case nameof(AvgBrightnessFactor): AvgBrightnessFactor = CalibrationXml.ToDouble(reader.ReadElementContentAsString()); return true;
                case nameof(LuxMeter): LuxMeter = ReadToolSet<CalibrationToolSet>(reader); return true;
                // Replaces the whole list, so a file without this element keeps the empty default
                // list.
                case nameof(CalibrationEntries): CalibrationEntries = ReadEntries<CalibrationEntryBrightness>(reader); return true;
                default: return base.ReadXmlElement(reader);
            }
        }
    }
}
