/*
 * Extends the base sensor with a cubic touchdown-sensor calibration, a DSP filter for tool
 * protection and touchdown detection, and a shear height clamp current. All three are copied by
 * reference in the ShearSensor copy constructor and are included in Equals and GetHashCode.
 * ReadXml walks the nodes and sends each non-empty element to ReadXMLElement, which reads these
 * fields, consumes several older elements without storing them, and passes anything else to the
 * base sensor. WriteXml writes the base content, then the calibration and filter only when set,
 * and the clamp current always. The default collision-detect force is derived from the sensor's
 * maximum value in steps.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.SensorAssemblies;
using WELRORA.SensorAssemblies.ViewModels;
using WELRORA.SensorAssemblies.Views;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CondorSigmaSensor
{
    public class ShearSensor : BaseSensor, IShearSensor, ISupportsReportConfiguration, IXmlSerializable, IEquatable<ShearSensor>, IHasTDSensor
    {
        /// <summary>
        /// The default clamp current used by the parameterless constructor. Copying from a
        /// BaseSensor also sets ShearHeightClampCurrent to this value.
        /// </summary>
        private const double defaultShearHeightClampCurrent = 0.8;

        /// <summary>
        /// Backing field for the filter property so its setter can raise a change notification.
        /// </summary>
        private IDspFilter _filterTouchdownSensor_ToolprotectionAndTouchdownDetection;
        #region properties

        public double ShearHeightClampCurrent { get; set; }  // No OnPropertyChanged() required because this is not a report item

        public ICalibrationDataPolynominal CalibrationDataTouchdownSensor { get; set; }  // No OnPropertyChanged() required because this is not a report item

        /// <summary>
        /// Interface-typed operands compare by reference, so the notification fires only when a
        /// different filter object is assigned.
        /// </summary>
        public IDspFilter FilterTouchdownSensor_ToolprotectionAndTouchdownDetection
        {
            get
            {
                return _filterTouchdownSensor_ToolprotectionAndTouchdownDetection;
            }

            set
            {
                if (_filterTouchdownSensor_ToolprotectionAndTouchdownDetection != value)
                {
                    _filterTouchdownSensor_ToolprotectionAndTouchdownDetection = value;
                    OnPropertyChanged("FilterTouchdownSensor_ToolprotectionAndTouchdownDetection");
                }
            }
        }

        #endregion properties


        #region Constructors

        public ShearSensor()
        {
            ShearHeightClampCurrent = defaultShearHeightClampCurrent;
        }

        /// <summary>
        /// A plain BaseSensor has no shear data, so the clamp current falls back to the default
        /// while calibration and filter stay null.
        /// </summary>
        public ShearSensor(BaseSensor p)
            : base(p)
        {
            ShearHeightClampCurrent = defaultShearHeightClampCurrent;
        }

        public ShearSensor(ShearSensor p)
            : base(p)
        {
            ShearHeightClampCurrent = p.ShearHeightClampCurrent;
            // Shares the calibration object. SetCalibrationDataTouchdownSensor on either copy
            // updates it in place for both.
            CalibrationDataTouchdownSensor = p.CalibrationDataTouchdownSensor;
            FilterTouchdownSensor_ToolprotectionAndTouchdownDetection = p.FilterTouchdownSensor_ToolprotectionAndTouchdownDetection;
        }

        #endregion Constructors


        /// <summary>
        /// Reports the interface type rather than the concrete class.
        /// </summary>
        public override Type GetSensorType()
        {
            return typeof(IShearSensor);
        }

        /// <summary>
        /// ShearSensor is tested first so its shear fields are copied. Anything else is treated as
        /// a BaseSensor.
        /// </summary>
        public static ShearSensor Convert(ISensor sensor)
        {
            if (sensor is ShearSensor)
            {
                return new ShearSensor(sensor as ShearSensor);
            }

            return new ShearSensor(sensor as BaseSensor);
        }

        /// <summary>
        /// Retrieves the default value to be used for SensorMeasurmentSettings.SoftCollisionDetectThreshold when the sensor is activated.
        /// </summary>
        public override double DefaultCollisionDetectForce
        {
            get
            {
                return GetDefaultCollisionDetectForce(MaxValue);
            }
        }

        /// <summary>
        /// Steps through four ranges by maxForce. Below the BaseTool threshold the result is a
        /// fixed 50 gf. Otherwise it is half of maxForce below 500 gf, a tenth below 50000 gf, and
        /// a hundredth above that. For example, assuming the BaseTool threshold lies lower, 400 gf
        /// gives 200 gf, 1000 gf gives 100 gf and 100000 gf gives 1000 gf. The result drops at each
        /// boundary: 499 gf gives 249.5 gf but 500 gf gives 50 gf.
        /// </summary>
        public static double GetDefaultCollisionDetectForce(double maxForce)
        {
            if (maxForce < BaseTool.ThresholdForceBelowWhichSanityChecksOnCollisionDetectAreSkipped)
            {
                // for light sensor, because of the noise it makes sense to set a larger percentage for the collision detect force
                return SiUnitsBase.FromGramForce(50.0);
            }
            else if (maxForce < SiUnitsBase.FromGramForce(500.0))
            {
                return maxForce / 2.0;
            }
            else if (maxForce < SiUnitsBase.FromGramForce(50000.0))
            {
                return maxForce / 10.0;
            }
            else
            {
                return maxForce / 100.0;
            }
        }

        /// <summary>
        /// Gets Ui Element for Sensor Edit Properties
        /// </summary>
        public override System.Windows.UIElement GetUIElementSensorEditProperties(IUserRightsEvaluator userRightsEvaluator, IMachineParametersSensorsWithFilters machineParameters)
        {
            return new UserControlEditShearSensorProperties(this, userRightsEvaluator, machineParameters);
        }

        /// <summary>
        /// Returns the polynomial coefficients from highest to lowest order. It throws
        /// ForceSensorException with TouchdownSensorNotYetCalibrated when no calibration exists.
        /// </summary>
        public void GetCalibrationDataTouchdownSensor(out double Factor3, out double Factor2, out double Factor1, out double Factor0)
        {
            ICalibrationDataPolynominal cal = CalibrationDataTouchdownSensor;
            if (cal == null)
            {
                throw new ForceSensorException("The touchdown sensor of this shear sensor ('" +
                    Name + "', '" + SerialNumber + "') has not yet been calibrated",
                    ApplicationErrorsForceSensor.TouchdownSensorNotYetCalibrated);
            }

            Factor3 = cal.Factor3;
            Factor2 = cal.Factor2;
            Factor1 = cal.Factor1;
            Factor0 = cal.Factor0;
        }

        /// <summary>
        /// Creates a new BaseCalibrationData stamped with the current local time on first use.
        /// Later calls update the existing object in place through Update.
        /// </summary>
        public void SetCalibrationDataTouchdownSensor(double Factor3, double Factor2, double Factor1, double Factor0)
        {
            ICalibrationDataPolynominal cal = CalibrationDataTouchdownSensor;
            if (cal == null)
            {
                CalibrationDataTouchdownSensor = new BaseCalibrationData
                {
                    Factor3 = Factor3,
                    Factor2 = Factor2,
                    Factor1 = Factor1,
                    Factor0 = Factor0,
                    LastCalibrationTime = DateTime.Now
                };
            }
            else
            {
                cal.Update(Factor3, Factor2, Factor1, Factor0);
            }
        }

        #region IEquatable<ShearSensor>

        /// <summary>
        /// Calibration and filter are compared through Utils.Equals. The clamp current must match
        /// exactly as a double.
        /// </summary>
        public bool Equals(ShearSensor other)
        {
            if (!base.Equals(other))
            {
                return false;
            }

            if (!Utils.Equals(CalibrationDataTouchdownSensor, other.CalibrationDataTouchdownSensor))
            {
                return false;
            }

            if (ShearHeightClampCurrent != other.ShearHeightClampCurrent)
            {
                return false;
            }

            if (!Utils.Equals(FilterTouchdownSensor_ToolprotectionAndTouchdownDetection, other.FilterTouchdownSensor_ToolprotectionAndTouchdownDetection))
            {
                return false;
            }

            return true;
        }

        #endregion

        #region IXmlSerializable

        /// <summary>
        /// Returns true for every name handled here. Names not listed are left to the base sensor's
        /// element reader.
        /// </summary>
        protected override bool ReadXMLElement(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case "CalibrationDataTouchdownSensor":
                    {
                        CalibrationDataTouchdownSensor = (ICalibrationDataPolynominal)LocalXmlUtils.Read<ICalibrationDataPolynominal>(reader);
                        return true;
                    }

                case "ShearHeightClampCurrent":
                    {
                        // The invariant culture matches WriteXml's round-trip formatting, so the
                        // decimal point is read the same on any system locale.
                        ShearHeightClampCurrent = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                        return true;
                    }

                case "CalibrationDataClamping":
                    {
                        // Reads the element so the reader moves past it, then discards the result.
                        LocalXmlUtils.Read<ICalibrationData>(reader);
                        return true;
                    }

                case "ToolClampForce":
                    {
                        // This value and the three below are parsed and thrown away, so nothing is
                        // stored. Malformed text still raises a FormatException, which ReadXml
                        // catches.
                        double tmp = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                        return true;
                    }

                case "ToolClampTime":
                    {
                        double tmp = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                        return true;
                    }

                case "ToolUnClampTime":
                    {
                        double tmp = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                        return true;
                    }

                case "ToolProtectOvertravelDistanceLimit":
                    {
                        double tmp = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                        return true;
                    }


                case "FilterTouchdownSensor_ToolprotectionAndTouchdownDetection":
                    {
                        FilterTouchdownSensor_ToolprotectionAndTouchdownDetection = (IDspFilter)LocalXmlUtils.Read<IDspFilter>(reader);
                        return true;
                    }

                default:
                    {
                        return base.ReadXMLElement(elementName, reader);
                    }
            }
        }

        /// <summary>
        /// Empty elements, Nominator, Numerator and Denominator among them, change no state.
        /// Non-empty elements go to the virtual ReadXMLElement, so an override in a subclass also
        /// applies here.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                if (reader.IsEmptyElement)
                                {
                                    switch (reader.Name)
                                    {
                                        case "Nominator":
                                            {
                                                break;
                                            }

                                        case "Numerator":
                                            {
                                                break;
                                            }

                                        case "Denominator":
                                            {
                                                break;
                                            }
                                    }
                                }
                                else
                                {
                                    string name = reader.Name;
                                    // The handled flag is ignored, so an element no reader knows
                                    // is silently passed over.
                                    ReadXMLElement(name, reader);
                                }

                                break;
                            }

                        case XmlNodeType.EndElement:
                            {
                                if (reader.Name == GenericRootElementName)
                                {
                                    return;
                                }

                                break;
                            }
                    }
                }
                catch (FormatException ex)
                {
                    // A bad number in one element is reported without rethrowing, and reading
                    // continues with the next node.
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Writes the base content first, then calibration, clamp current and filter, each with the
        /// element name that ReadXMLElement expects.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);

            if (CalibrationDataTouchdownSensor != null)
            {
                XmlUtils.XmlWriteWithTypeInfo(writer, "CalibrationDataTouchdownSensor", CalibrationDataTouchdownSensor as IXmlSerializable);
            }

            // The "R" format with the invariant culture writes a value that parses back to the
            // same double.
            writer.WriteElementString("ShearHeightClampCurrent", ShearHeightClampCurrent.ToString("R", CultureInfo.InvariantCulture));

            if (FilterTouchdownSensor_ToolprotectionAndTouchdownDetection != null)
            {
                XmlUtils.XmlWriteWithTypeInfo(writer, "FilterTouchdownSensor_ToolprotectionAndTouchdownDetection", FilterTouchdownSensor_ToolprotectionAndTouchdownDetection as IXmlSerializable);
            }
        }

        #endregion IXmlSerializable

        #region Object

        public override bool Equals(object other)
        {
            if (!(other is ShearSensor))
            {
                return false;
            }

            return Equals((ShearSensor)other);
        }


        /// <summary>
        /// XORs the field hashes into the base hash. Null calibration or filter adds nothing, which
        /// matches Equals treating two nulls alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();

            if (CalibrationDataTouchdownSensor != null)
            {
                hashCode ^= CalibrationDataTouchdownSensor.GetHashCode();
            }

            hashCode ^= ShearHeightClampCurrent.GetHashCode();

            if (FilterTouchdownSensor_ToolprotectionAndTouchdownDetection != null)
            {
                hashCode ^= FilterTouchdownSensor_ToolprotectionAndTouchdownDetection.GetHashCode();
            }

            return hashCode;
        }

        /// <summary>
        /// Adds nothing beyond the base text; the shear fields are not included.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(base.ToString());

            return builder.ToString();
        }

        #endregion Object

        public override void SanityCheck(bool hasTweezer)
        {
            base.SanityCheck(hasTweezer);

            // The extra-gain check runs only for serial numbers that PropertiesBasedOnSerialNumber
            // flags. An XTraGain of exactly 1.0 is passed to Utils.ReportError as a
            // configuration-file error, not thrown here.
            if (PropertiesBasedOnSerialNumber.IsFoiledSensorAccordingToSerialNumber(SerialNumber))
            {
                if (XTraGain == 1.0)
                {
                    // For front end tuning
                    Utils.ReportError(new SanityException(string.Format("Sensor '{0}': '{1}' is 3x and should have an extra gain > 1 (most likely 3.9) (for front end tuning)",
                        Name, SerialNumber),
                        SanityExceptionErrors.WrongConfigurationFile));
                }
            }
        }
    }
}
