/*
 * Adds a rotational axis to a shear sensor and exposes that axis's settings through the IHasPAxis
 * members. Convert picks a copy constructor by the runtime type of the source. Copying a plain
 * ShearSensor creates a fresh axis with a -90 offset, and copying a RotatingShearSensor shares the
 * source's axis. Copying a plain BaseSensor leaves Axis null, and every axis-backed getter then
 * throws PAxisConfigurationException until an Axis is assigned, for example by ReadXml. XML
 * reading handles the "Axis" element itself and hands every other non-empty element to the shear
 * sensor's element reader. XML writing appends the axis after the base content.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SensorAssemblies;
using WELRORA.SensorAssemblies.ViewModels;
using WELRORA.SensorAssemblies.Views;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaSensor
{
    public class RotatingShearSensor : ShearSensor, IHasPAxis, IEquatable<RotatingShearSensor>
    {
        /// <summary>
        /// May be null, which happens after copying from a plain BaseSensor. UI methods and
        /// WriteXml skip a null axis, but the P-axis getters throw on it.
        /// </summary>
        public RotationalAxisMeasurementUnit Axis { get; set; }

        public RotatingShearSensor()
        {
            // Reads MaxValue as left by the base default constructor at this point. The factory's
            // own rotational offset is kept, unlike the ShearSensor copy constructor.
            Axis = RotationalAxisMeasurementUnit.GetRotationalAxisMeasurementUnit(MaxValue, false, true);
        }

        /// <summary>
        /// Axis stays null here, so the P-axis properties and
        /// GetDefaultParametersCleanToolProcedure throw until Axis is set.
        /// </summary>
        public RotatingShearSensor(BaseSensor p)
            : base(p)
        {
        }

        public RotatingShearSensor(ShearSensor p)
            : base(p)
        {
            Axis = RotationalAxisMeasurementUnit.GetRotationalAxisMeasurementUnit(MaxValue, false, true);
            // The -90 offset is applied only when upgrading a plain ShearSensor. The default
            // constructor does not apply it.
            Axis.RotationalOffset = -90.0;
        }

        public RotatingShearSensor(RotatingShearSensor p)
            : base(p)
        {
            // Copies the reference, so both sensors share one axis object and an edit made through
            // either one shows in both.
            Axis = p.Axis;
        }

        /// <summary>
        /// Checks the most derived type first. A RotatingShearSensor also passes the ShearSensor
        /// test, so testing ShearSensor first would replace its axis with a fresh one.
        /// </summary>
        public static RotatingShearSensor Convert(ISensor sensor)
        {
            if (sensor is RotatingShearSensor)
            {
                return new RotatingShearSensor(sensor as RotatingShearSensor);
            }

            if (sensor is ShearSensor)
            {
                return new RotatingShearSensor(sensor as ShearSensor);
            }
            return new RotatingShearSensor(sensor as BaseSensor);
        }

        public override UIElement GetUIElementSensorEditProperties(IUserRightsEvaluator userRightsEvaluator, IMachineParametersSensorsWithFilters machineParameters)
        {
            StackPanel result = new StackPanel();
            result.Children.Add(new UserControlEditShearSensorProperties(this, userRightsEvaluator, machineParameters));

            if (Axis != null)
            {
                // The axis editor gets a fixed display level of 100 with editing allowed. It is
                // left out when Axis is null.
                result.Children.Add(new UserControlEditAxisRotationalProperties(Axis, userRightsEvaluator, 100, true));
            }
            return result;
        }

        public override UIElement GetUIElementSensorInfo(IUserRightsEvaluator userRightsEvaluator, int displayLevel, bool allowEditing = true)
        {
            StackPanel result = new StackPanel();
            result.Children.Add(new UserControlSensorInfo(this, userRightsEvaluator, displayLevel));

            if (Axis != null && displayLevel >= 1)
            {
                // The axis panel appears only when displayLevel is 1 or more and an axis exists.
                result.Children.Add(new UserControlEditAxisRotationalProperties(Axis, userRightsEvaluator, displayLevel, allowEditing));
            }
            return result;
        }

        public override Window GetWindowChangeTool(ITester tester, IMeasurementUnit measurementUnit, ISensorAssembly sensorAssembly, List<UserControl> toolToCameraControls, UIElement changeTweezerControl, IUserRightsEvaluator userRightsEvaluator, UIElement concentricitywizard)
        {
            // Axis is passed as is and may be null.
            WindowChangeTool windowChangeTool = new WindowChangeTool(new ViewModelChangeTool(tester, measurementUnit, sensorAssembly, userRightsEvaluator, Axis, concentricitywizard), toolToCameraControls, changeTweezerControl);
            return windowChangeTool;
        }

        /// <summary>
        /// This getter and the axis-backed getters after it all throw PAxisConfigurationException
        /// when Axis is null rather than returning a default.
        /// </summary>
        public double PAxisCalibrationValueInDegreesPerPulse
        {
            get
            {
                if (Axis == null)
                {
                    throw new PAxisConfigurationException();
                }

                return Axis.DegreesPerPulse;
            }
        }

        public double MaxSpeed
        {
            get
            {
                if (Axis == null)
                {
                    throw new PAxisConfigurationException();
                }

                return Axis.MaxSpeed;
            }
        }

        public bool LimitWorkArea
        {
            get
            {
                if (Axis == null)
                {
                    throw new PAxisConfigurationException();
                }

                return Axis.LimitWorkArea;
            }
        }

        public double WorkAreaMin
        {
            get
            {
                if (Axis == null)
                {
                    throw new PAxisConfigurationException();
                }

                return Axis.WorkAreaMin;
            }
        }

        public double WorkAreaMax
        {
            get
            {
                if (Axis == null)
                {
                    throw new PAxisConfigurationException();
                }

                return Axis.WorkAreaMax;
            }
        }

        public double WorkAreaMinCorrectedForRotationalOffset
        {
            get
            {
                if (Axis == null)
                {
                    throw new PAxisConfigurationException();
                }

                return Axis.WorkAreaMinCorrectedForRotationalOffset;
            }
        }

        public double WorkAreaMaxCorrectedForRotationalOffset
        {
            get
            {
                if (Axis == null)
                {
                    throw new PAxisConfigurationException();
                }

                return Axis.WorkAreaMaxCorrectedForRotationalOffset;
            }
        }

        public HomingSensorType HomingSensorType
        {
            get
            {
                if (Axis == null)
                {
                    throw new PAxisConfigurationException();
                }

                return Axis.HomingSensorType;
            }
        }

        public bool HomeBeforeChangingSensor
        {
            get
            {
                if (Axis == null)
                {
                    throw new PAxisConfigurationException();
                }

                return Axis.HomeBeforeChangingSensor;
            }
        }


        /// <summary>
        /// Always false for this sensor type.
        /// </summary>
        public bool IsSuitedForIntegratedSensorAssembly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Starts from a full 0 to 360 range and swaps in the axis work area only when
        /// LimitWorkArea is set. For example, with limits on, WorkAreaMin 30 and WorkAreaMax 120
        /// give 30, 120, speed 10 and the axis MaxSpeed. The uncorrected work-area values are used
        /// here, not the offset-corrected ones. Reading LimitWorkArea throws if Axis is null.
        /// </summary>
        public void GetDefaultParametersCleanToolProcedure(out double minPosition, out double maxPosition, out double speed, out double maxSpeed)
        {
            minPosition = 0.0;
            maxPosition = 360.0;
            if (LimitWorkArea)
            {
                minPosition = WorkAreaMin;
                maxPosition = WorkAreaMax;
            }
            speed = 10.0;
            maxSpeed = MaxSpeed;
        }

        /// <summary>
        /// Equal only when all ShearSensor state matches and the two axes compare equal through
        /// Utils.Equals.
        /// </summary>
        public bool Equals(RotatingShearSensor other)
        {
            if (!base.Equals(other))
            {
                return false;
            }

            if (!Utils.Equals(Axis, other.Axis))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Repeats the node loop of ShearSensor.ReadXml but intercepts "Axis" first. Empty elements
        /// are skipped. A FormatException is reported, the loop moves to the next node, and the
        /// affected field keeps its earlier value.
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
                                if (!reader.IsEmptyElement)
                                {
                                    string name = reader.Name;

                                    switch (name)
                                    {
                                        case "Axis":
                                            {
                                                // Replaces any axis set by the constructor,
                                                // including its offset.
                                                Axis = (RotationalAxisMeasurementUnit)LocalXmlUtilsSensorAssemblies.Read<RotationalAxisMeasurementUnit>(reader);
                                                break;
                                            }

                                        default:
                                            {
                                                // Goes to ShearSensor.ReadXMLElement, which reads
                                                // the shear fields and passes unknown names further
                                                // down to the base sensor.
                                                base.ReadXMLElement(name, reader);
                                                break;
                                            }
                                    }
                                }
                                break;
                            }

                        case XmlNodeType.EndElement:
                            {
                                // Stops at the end tag of the sensor's root element. Without it,
                                // reading continues to the end of the reader.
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
                    Utils.HandleException(ex, false);
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);

            if (Axis != null)
            {
                // Written with type information so the reader can rebuild the concrete axis type.
                // Nothing is written when Axis is null.
                XmlUtils.XmlWriteWithTypeInfo(writer, "Axis", Axis);
            }
        }

        public override bool Equals(object other)
        {
            if (!(other is RotatingShearSensor))
            {
                return false;
            }

            return Equals((RotatingShearSensor)other);
        }

        /// <summary>
        /// XORs the axis hash into the shear sensor hash. A null axis adds nothing, which matches
        /// Equals treating two null axes alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();

            if (Axis != null)
            {
                hashCode ^= Axis.GetHashCode();
            }

            return hashCode;
        }

        /// <summary>
        /// Adds nothing beyond the base text; the axis is not included.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(base.ToString());

            return builder.ToString();
        }

        public override void SanityCheck(bool hasTweezer)
        {
            base.SanityCheck(hasTweezer);

            if (Axis != null)
            {
                // The axis is checked against the sensor's name and MaxValue. It is skipped when
                // absent.
                Axis.SanityCheck(Name, MaxValue, hasTweezer, true);
            }
        }

        #region IHasPAxis

        /// <summary>
        /// Exposes the same, possibly null, axis through the interface without the null check that
        /// the other P-axis getters make.
        /// </summary>
        IAxisRotational IHasPAxis.Axis
        {
            get
            {
                return Axis;
            }
        }

        #endregion

    }
}
