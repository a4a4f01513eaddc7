using System;
using System.Xml;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Calibration
{
    /// <summary>
    /// Reference instrument of a calibration (for example the lux meter), with its own certificate
    /// and due date.
    /// </summary>
    public class CalibrationToolSet : ICalibrationToolSet
    {
        public string Type { get; set; }
        public string SerialNumber { get; set; }
        public string CertificateId { get; set; }
        public DateTime DueTime { get; set; }

        internal virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(nameof(Type), Type ?? string.Empty);
            writer.WriteElementString(nameof(SerialNumber), SerialNumber ?? string.Empty);
            writer.WriteElementString(nameof(CertificateId), CertificateId ?? string.Empty);
            writer.WriteElementString(nameof(DueTime), CalibrationXml.ToText(DueTime));
        }

        internal virtual bool ReadXmlElement(XmlReader reader)
        {
            switch (reader.Name)
            {
                case nameof(Type): Type = reader.ReadElementContentAsString(); return true;
                case nameof(SerialNumber): SerialNumber = reader.ReadElementContentAsString(); return true;
                case nameof(CertificateId): CertificateId = reader.ReadElementContentAsString(); return true;
                case nameof(DueTime): DueTime = CalibrationXml.ToDateTime(reader.ReadElementContentAsString()); return true;
                default: return false;
            }
        }
    }

    /// <summary>
    /// Reference tool that stands for one fixed value, such as a calibration sheet.
    /// </summary>
    public class CalibrationToolSetWithTargetValue : CalibrationToolSet, ICalibrationToolSetWithTargetValue
    {
        public double TargetValue { get; set; }

        internal override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            writer.WriteElementString(nameof(TargetValue), CalibrationXml.ToText(TargetValue));
        }

        internal override bool ReadXmlElement(XmlReader reader)
        {
            if (reader.Name != nameof(TargetValue))
                return base.ReadXmlElement(reader);
            TargetValue = CalibrationXml.ToDouble(reader.ReadElementContentAsString());
            return true;
        }
    }
}
