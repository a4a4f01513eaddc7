using System;
using System.Xml;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Calibration
{
    /// <summary>
    /// One measured point of a calibration run; Index orders the points and is renumbered by the
    /// screens when a point is deleted, so it notifies.
    /// </summary>
    public abstract class CalibrationEntryBase : BindableBase, ICalibrationValueEntry
    {
        private int _index;
        private DateTime _time;
        private double _value;

        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }

        public DateTime Time
        {
            get => _time;
            set => SetProperty(ref _time, value);
        }

        public double Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        internal virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(nameof(Index), XmlConvert.ToString(Index));
            writer.WriteElementString(nameof(Time), CalibrationXml.ToText(Time));
            writer.WriteElementString(nameof(Value), CalibrationXml.ToText(Value));
        }

        internal virtual bool ReadXmlElement(XmlReader reader)
        {
            switch (reader.Name)
            {
                case nameof(Index): Index = XmlConvert.ToInt32(reader.ReadElementContentAsString()); return true;
                case nameof(Time): Time = CalibrationXml.ToDateTime(reader.ReadElementContentAsString()); return true;
                case nameof(Value): Value = CalibrationXml.ToDouble(reader.ReadElementContentAsString()); return true;
                default: return false;
            }
        }
    }

    /// <summary>
    /// Point measured against its own target value (dimensional calibration).
    /// </summary>
    public class CalibrationEntryWithTargetValue : CalibrationEntryBase, ICalibrationValueEntryWithTarget
    {
        private double _targetValue;

        public double TargetValue
        {
            get => _targetValue;
            set => SetProperty(ref _targetValue, value);
        }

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

    /// <summary>
    /// Brightness point, paired with the light intensity it was aimed at.
    /// </summary>
    public class CalibrationEntryBrightness : CalibrationEntryBase, ICalibrationValueEntryBrightness
    {
        private double _targetLightIntensity;

        public double TargetLightIntensity
        {
            get => _targetLightIntensity;
            set => SetProperty(ref _targetLightIntensity, value);
        }

        internal override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            writer.WriteElementString(nameof(TargetLightIntensity), CalibrationXml.ToText(TargetLightIntensity));
        }

        internal override bool ReadXmlElement(XmlReader reader)
        {
            if (reader.Name != nameof(TargetLightIntensity))
                return base.ReadXmlElement(reader);
            TargetLightIntensity = CalibrationXml.ToDouble(reader.ReadElementContentAsString());
            return true;
        }
    }
}
