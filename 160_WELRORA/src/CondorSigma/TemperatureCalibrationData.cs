/*
 * Models temperature compensation of force counts as corrected = (Factor1 · T + Factor0) · F,
 * where T and F are raw temperature and force counts; the defaults Factor1 = 0 and Factor0 = 1
 * leave force unchanged. The factors are stored as bytes of an XML fragment wrapped in the shared
 * root element, which GetByteArrayFromCalibrationData writes and
 * TemperatureCalibrationDataFromByteArray looks for before parsing with ReadXml.
 * CalculateCoefficientsTemperatureCalibrationForceSensor fits a line through two measurements of
 * normalized force against temperature counts, throwing CalibrationException on wrongly ordered or
 * unnormalized input, and traces the result through TemperatureCalibrationHelper.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    public class TemperatureCalibrationData : ITemperatureCalibrationData, IXmlSerializable, IEquatable<TemperatureCalibrationData>
    {
        #region Properties
        public double Factor1 { get; set; }

        public double Factor0 { get; set; }

        #endregion

        #region methods
        /// <summary>
        /// These defaults form a multiplier of exactly 1, so a new instance leaves force counts
        /// unchanged.
        /// </summary>
        public TemperatureCalibrationData()
        {
            this.Factor0 = 1.0;
            this.Factor1 = 0.0;
        }

        /// <summary>
        /// create instance of Temperature from the DBStructureSensors.Temperature fieldname of [ToolSensor] table
        /// </summary>
        /// <param name="bytearray">array of bytes</param>
        /// <returns>calibration data as Temperature</returns>
        public static ITemperatureCalibrationData TemperatureCalibrationDataFromByteArray(Byte[] bytearray)
        {
            // Returns null for null input or for text without the root element name; the name test
            // is a plain substring check on the whole text, not an XML parse.
            if (bytearray != null)
            {
                string objectAsXmlString = Utils.ByteArrayToString(bytearray);
                using (StringReader reader = new StringReader(objectAsXmlString))
                {
                    if (objectAsXmlString.Contains(BaseTemperatureCalibrationData.GenericRootElementName))
                    {
                        TemperatureCalibrationData temperatureCalibration = new TemperatureCalibrationData();
                        using (XmlReader xmlReader = XmlReader.Create(reader))
                        {
                            // The reader starts before the root element, so ReadXml meets the root
                            // start tag first and ReadXMLElement accepts it without action.
                            temperatureCalibration.ReadXml(xmlReader);
                        }
                        return temperatureCalibration;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Scales the force counts by a multiplier that is linear in the temperature counts.
        /// Example: Factor1 = -0.001, Factor0 = 1.5, temperature 500 and force 1000 give (-0.5 +
        /// 1.5) · 1000 = 1000.
        /// </summary>
        public double ApplyCalibration(double adcountsForce, double adcountsTemperature)
        {
            return (this.Factor1 * adcountsTemperature + this.Factor0) * adcountsForce;
        }

        /// <summary>
        /// Undoes ApplyCalibration for the same temperature counts by dividing by the same
        /// multiplier; with the example above, 1000 / 1.0 = 1000. A zero multiplier yields infinity
        /// or NaN under double division rather than an exception.
        /// </summary>
        public double InverseCalibration(double temperatureCorrectedCounts, double adcountsTemperature)
        {
            return temperatureCorrectedCounts / (this.Factor1 * adcountsTemperature + this.Factor0);
        }

        public UIElement GetUIElementCalibrationDataEditProperties()
        {
            return new UserControlTemperatureCalibrationData() { DataContext = this };
        }

        /// <summary>
        /// Reports a SanityException through Utils.ReportError only when Factor0 is exactly 0, with
        /// a message that depends on whether Factor1 is also 0; a nonzero Factor0 passes whatever
        /// Factor1 is.
        /// </summary>
        public void SanityCheck(string sensorName)
        {
            if (this.Factor0 == 0.0)
            {
                if (this.Factor1 == 0.0)
                {
                    Utils.ReportError(new SanityException($"Sensor '{sensorName}': Factors of temperature calibration are both 0. The force will always be set to 0. To bypass temperature calibration, use Factor1 = 0 and Factor0 = 1"));
                }
                else
                {
                    Utils.ReportError(new SanityException($"Sensor '{sensorName}': Factor 0 of temperature calibration is 0. This is probably not your intention. To bypass temperature calibration, use Factor1 = 0 and Factor0 = 1"));
                }
            }
        }

        /// <summary>
        /// get byte array of TemperatureCalibrationData using WriteXml method 
        /// </summary>
        /// <returns>byte array of TemperatureCalibrationData as xml fragment</returns>
        public byte[] GetByteArrayFromCalibrationData()
        {
            StringBuilder stringBuilder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(stringBuilder, Utils.MyXmlWriterSettings))
            {
                // The factors are wrapped in the shared root element so that
                // TemperatureCalibrationDataFromByteArray finds the root name and ReadXMLElement
                // accepts the outer tag.
                writer.WriteStartElement(BaseTemperatureCalibrationData.GenericRootElementName);
                this.WriteXml(writer);
                writer.WriteEndElement();
            }
            string TemperatureCalibrationDataString = stringBuilder.ToString();
            if (!string.IsNullOrEmpty(TemperatureCalibrationDataString))
            {
                return Utils.StringToByteArray(TemperatureCalibrationDataString);
            }
            return null;
        }

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// this method is protected because we always want to be sure that we read a real TemperatureCalibrationData, never an extended
        /// one (i.e. if this class is derived, we never read the derived class from xml)
        /// </summary>
        /// <param name="reader"></param>
        protected bool ReadXMLElement(string elementName, XmlReader reader)
        {
            // Returns true for handled elements. The root name is accepted with no work so the
            // wrapper from GetByteArrayFromCalibrationData passes, and factors are parsed with the
            // invariant culture to match WriteXml.
            switch (elementName)
            {
                case BaseTemperatureCalibrationData.GenericRootElementName:
                    return true;
                case "Factor1":
                    this.Factor1 = Double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                case "Factor0":
                    this.Factor0 = Double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                // Unknown elements go to XmlUtils.HandleUnhandledElement and the method returns
                // false; ReadXml does not look at that result.
                default:
                    XmlUtils.HandleUnhandledElement(reader, elementName, this.GetType(), false, true);
                    return false;
            }
        }

        /// <summary>
        /// Reads until the first end element the loop reaches. Empty elements are skipped, so an
        /// empty Factor1 or Factor0 keeps its current value, such as the constructor default.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            this.ReadXMLElement(reader.Name, reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Writes only the two factor elements with no wrapper; the round-trip R format lets
        /// parsing restore the exact doubles, so Equals still holds after a write and read.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Factor1", this.Factor1.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("Factor0", this.Factor0.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }
        #endregion

        #region IEquatable<TemperatureCalibrationData> Members

        /// <summary>
        /// Compares both factors with exact double equality, with no tolerance.
        /// </summary>
        public bool Equals(TemperatureCalibrationData other)
        {
            if (this.Factor1 != other.Factor1)
            {
                return false;
            }
            if (this.Factor0 != other.Factor0)
            {
                return false;
            }
            return true;
        }

        #endregion

        public override bool Equals(Object other)
        {
            return other is TemperatureCalibrationData && this.Equals((TemperatureCalibrationData)other);
        }

        /// <summary>
        /// XOR of both factor hashes, so instances equal by Equals get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Factor1.GetHashCode() ^ this.Factor0.GetHashCode();
        }

        /// <summary>
        /// Shows the formula ApplyCalibration computes, with the factors in invariant culture.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "y = ({0}•adcountsTemperature + {1})• adcountsForce", this.Factor1, this.Factor0);
        }
        #endregion
    }

    static class TemperatureCalibrationHelper
    {
        /// <summary>
        /// Only writes both coefficients to trace output in invariant culture; it checks nothing
        /// and throws nothing.
        /// </summary>
        public static void AssertTemperatureCalibrationCoefficients(double coeff1, double coeff0)
        {
            System.Diagnostics.Trace.WriteLine("coeff1: " + coeff1.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", coeff0: " + coeff0.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    [Serializable]
    public class CalibrationException : CondorSigmaException
    {
        /// <summary>
        /// Carries an ApplicationErrors code with the message; the coefficient calculation below
        /// throws it for bad input.
        /// </summary>
        public CalibrationException(string message, ApplicationErrors error) : base(message, error) { }
    }

    /// <summary>
    /// calculate coefficients for a linear curve which fits through the two points defined by the input measurements:
    /// One with normalized force ADC at room temperature, the other one with force ADC at different temperature
    /// </summary>
    public class CalculateCoefficientsTemperatureCalibrationForceSensor : ICalculateCoefficientsTemperatureCalibrationForceSensor
    {
        /// <summary>
        /// calculate coefficients for a linear curve which fits trough the two points defined by the input measurements:
        /// One with normalized force ADC at room temperature, the other one with force ADC at different temperature
        /// </summary>
        /// <param name="temperatureADCs">array or size two of doubles of temperature ADCs of measurement 0 and measurement 1</param>
        /// <param name="normalizedForceADCs">array or size two of doubles of normalized force ADCs of measurement 0 and measurement 1</param>
        /// <param name="coeff1">coefficient of the factor, unit of force/temperature</param>
        /// <param name="coeff0">coefficient of the constant</param>
        public void GetCoefficients(double[] temperatureADCs, double[] normalizedForceADCs, out double coeff0, out double coeff1)
        {
            // Orders the two measurements so the one with the larger temperature counts is passed
            // as the lower temperature, since those counts are expected to fall as temperature
            // rises. Equal counts take the else branch and are rejected by the private overload.
            // Only the first two elements of each array are read.
            if (temperatureADCs[0] > temperatureADCs[1])
            {
                GetCoefficients(temperatureADCs[0], normalizedForceADCs[0], temperatureADCs[1], normalizedForceADCs[1], out coeff0, out coeff1);
            }
            else
            {
                GetCoefficients(temperatureADCs[1], normalizedForceADCs[1], temperatureADCs[0], normalizedForceADCs[0], out coeff0, out coeff1);
            }
        }

        private void GetCoefficients(double adcTemperatureLowerTemperature, double normalisedAdcForceLowerTemperature, double adcTemperatureHigherTemperature, double normalisedAdcForceHigherTemperature, out double coeff0, out double coeff1)
        {
            // The check is strict, so equal temperature counts are rejected here, which also keeps
            // the slope's denominator below from being zero.
            if (adcTemperatureLowerTemperature <= adcTemperatureHigherTemperature)
            {
                throw new CalibrationException("We expect the ADC values of the temperature to be lower for higher temperatures", ApplicationErrors.ADCountsForTemperatureOnForceSensorNotTrusted);
            }
            // The reference point must be exactly 1.0, so coeff0 + coeff1 · T equals 1 at that
            // temperature.
            if (normalisedAdcForceLowerTemperature != 1.0)
            {
                throw new CalibrationException(String.Format(CultureInfo.InvariantCulture, "We expect the ADC values of the force at the lower temperature to be normalised, i.e. 1, not {0}", normalisedAdcForceLowerTemperature), ApplicationErrors.NormalisedADCountForceForLowerTemperatureShouldBeOne);
            }
            // Slope and intercept of the line through both points. Example: counts 600 at force
            // 1.0 and 400 at force 1.02 give coeff1 = 0.02 / -200 = -0.0001 and coeff0 = 1 -
            // (-0.0001 · 600) = 1.06, which at 400 gives back 1.02.
            coeff1 = (normalisedAdcForceHigherTemperature - normalisedAdcForceLowerTemperature) / (adcTemperatureHigherTemperature - adcTemperatureLowerTemperature);
            coeff0 = normalisedAdcForceLowerTemperature - coeff1 * adcTemperatureLowerTemperature;
            TemperatureCalibrationHelper.AssertTemperatureCalibrationCoefficients(coeff1, coeff0);
        }
    }
}
