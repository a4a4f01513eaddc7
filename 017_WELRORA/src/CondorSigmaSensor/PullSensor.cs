/*
 * A pull-type sensor that extends BaseSensor with an optional rotational axis. The axis is held in
 * Axis as a RotationalAxisMeasurementUnit. The class builds the WPF panels and the change-tool
 * window for the sensor, passing the same Axis instance into each. It also forwards the axis
 * settings through its interfaces, and each forwarding getter throws PAxisConfigurationException
 * when no axis is attached. XML reading, writing, equality, hashing and the sanity check handle
 * the base sensor fields first and then the axis, which is skipped when it is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.SensorAssemblies;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaSensor
{
	public class PullSensor : BaseSensor, IEquatable<PullSensor>, IPullSensor, IHasPAxis
	{
		public RotationalAxisMeasurementUnit Axis { get; set; }

		public override Type GetSensorType() => typeof(IPullSensor);
		/// <summary>
		/// The default axis is built from MaxValue with neither tweezer nor rotating shear, so it
		/// gets the unlimited 0–360 work area and disc homing. Its gearbox ratio is 0.2 or 0.24,
		/// depending on whether MaxValue reaches 10 kgf.
		/// </summary>
		public PullSensor() : base() => Axis = RotationalAxisMeasurementUnit.GetRotationalAxisMeasurementUnit(MaxValue, hasTweezer: false, rotatingShear: false);
		/// <summary>
		/// Converting from a plain BaseSensor leaves Axis null, so every axis getter below throws
		/// until an axis is assigned or read from XML.
		/// </summary>
		public PullSensor(BaseSensor p) : base(p) { }
		/// <summary>
		/// The axis is a class instance, so the copy shares the same object with the source and
		/// changes made through one show in the other.
		/// </summary>
		public PullSensor(PullSensor p) : base(p) => Axis = p.Axis;
		/// <summary>
		/// A PullSensor keeps its axis through the copy constructor; any other sensor goes through
		/// the BaseSensor constructor and ends up with no axis.
		/// </summary>
		public static PullSensor Convert(ISensor sensor) => sensor is PullSensor ? new PullSensor(sensor as PullSensor) : new PullSensor(sensor as BaseSensor);

		public override UIElement GetUIElementSensorEditProperties(SigmaInterfaces.IUserRightsEvaluator userRightsEvaluator, IMachineParametersSensorsWithFilters machineParameters)
		{
			var panel = new StackPanel();
			panel.Children.Add(new UserControlEditSensorProperties(this, userRightsEvaluator, machineParameters));
			if (Axis != null)
			{
				// The edit view always shows the axis panel at display level 100 with editing
				// enabled, unlike the info view below.
				panel.Children.Add(new UserControlEditAxisRotationalProperties(Axis, userRightsEvaluator, 100, true));
			}

			return panel;
		}

		public override UIElement GetUIElementSensorInfo(SigmaInterfaces.IUserRightsEvaluator userRightsEvaluator, int displayLevel, bool allowEditing = true)
		{
			var panel = new StackPanel();
			panel.Children.Add(new UserControlSensorInfo(this, userRightsEvaluator, displayLevel));
			// Level 0 shows only the sensor info; the axis panel appears from level 1 upward.
			if (Axis != null && displayLevel >= 1)
			{
				panel.Children.Add(new UserControlEditAxisRotationalProperties(Axis, userRightsEvaluator, displayLevel, allowEditing));
			}

			return panel;
		}

		public override Window GetWindowChangeTool(ITester tester, CondorSigma.IMeasurementUnit measurementUnit, CondorSigma.ISensorAssembly sensorAssembly, System.Collections.Generic.List<UserControl> toolToCameraControls, UIElement changeTweezerControl, SigmaInterfaces.IUserRightsEvaluator userRightsEvaluator, UIElement concentricitywizard)
		{
			// Axis is passed even when null, so the change-tool view model receives no axis for a
			// PullSensor that has none.
			return new SensorAssemblies.Views.WindowChangeTool(
				new SensorAssemblies.ViewModels.ViewModelChangeTool(tester, measurementUnit, sensorAssembly, userRightsEvaluator, Axis, concentricitywizard),
				toolToCameraControls,
				changeTweezerControl
			);
		}
		public override double DefaultCollisionDetectForce => GetDefaultCollisionDetectForce(MaxValue);


		/// <summary>
		/// The result switches scale at 50000 gram-force. A max force just under it gives about
		/// 5000 gf (one tenth), while one at or above it gives 500 gf or more (one hundredth).
		/// </summary>
		public static double GetDefaultCollisionDetectForce(double maxForce)
		{
			//For some of the sensors we could specify this manually, but since this is based on what makes sense, 
			//this takes the max force and gives a sensible value back: typically the sensor scaled by 10 or 100
			if (maxForce < SiUnitsBase.FromGramForce(50000))
			{
				return maxForce / 10;
			}
			else
			{
				return maxForce / 100;
			}
		}


		/// <summary>
		/// This getter and the ones after it share one rule: with no Axis they throw
		/// PAxisConfigurationException rather than returning a default.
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

		public MeasurementUnitInterface.HomingSensorType HomingSensorType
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

		public bool IsSuitedForIntegratedSensorAssembly
		{
			get
			{
				if (Axis == null)
				{
					throw new PAxisConfigurationException();
				}
				// Only an axis that homes on the pin sensor counts as suited, which matches
				// the tweezer default.
				return Axis.HomingSensorType == MeasurementUnitInterface.HomingSensorType.Pin;
			}
		}


		/// <summary>
		/// Without a limited work area the range is a full 0–360 turn, and with one it is the raw
		/// WorkAreaMin/Max, not the offset-corrected values. The speed is fixed at 10 and the max
		/// speed comes from the axis. LimitWorkArea and MaxSpeed both throw when Axis is null, so
		/// this method does too.
		/// </summary>
		public void GetDefaultParametersCleanToolProcedure(out double minPosition, out double maxPosition, out double speed, out double maxSpeed)
		{
			minPosition = 0;
			maxPosition = 360;

			if (LimitWorkArea)
			{
				minPosition = WorkAreaMin;
				maxPosition = WorkAreaMax;
			}

			speed = 10;
			maxSpeed = MaxSpeed;
		}

		public bool Equals(PullSensor other)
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
		/// Nodes are read one at a time until the first end tag the loop sees. An "Axis" element
		/// replaces Axis, and every other non-empty element goes to the base reader. If no Axis
		/// element is present, Axis keeps the value it had before the call.
		/// </summary>
		public override void ReadXml(System.Xml.XmlReader reader)
		{
			while (reader.Read())
			{
				try
				{
					switch (reader.NodeType)
					{
						case System.Xml.XmlNodeType.Element:
							// Empty elements carry no value here and leave nothing changed.
							if (reader.IsEmptyElement)
							{
								switch (reader.Name)
								{
									case "Nominator":
									case "Numerator":
									case "Denominator":
										break;
								}
							}
							else
							{
								string elementName = reader.Name;
								if (elementName == "Axis")
								{
									Axis = LocalXmlUtilsSensorAssemblies.Read<RotationalAxisMeasurementUnit>(reader);
								}
								else
								{
									//Else - try to read local stuff
									base.ReadXMLElement(elementName, reader);
								}
							}
							break;
						case System.Xml.XmlNodeType.EndElement:
							//This is called when it is done - we could actually skip the last check in the "while_loop" as we have these advanced checks here
							return;
					}
				}
				catch (FormatException e)
				{
					// A FormatException is caught per node, so one badly formatted value is
					// reported and reading goes on with the next node.
					Utils.HandleException(e, false);
				}
			}
		}

		public override void WriteXml(System.Xml.XmlWriter writer)
		{
			base.WriteXml(writer);

			// A null axis writes no Axis element at all, which matches ReadXml leaving Axis
			// untouched when the element is absent.
			if (Axis != null)
			{
				XmlUtils.XmlWriteWithTypeInfo(writer, "Axis", Axis);
			}
		}

		public override bool Equals(object other)
		{
			if (!(other is PullSensor))
			{
				return false;
			}
			return Equals((PullSensor)other);
		}

		/// <summary>
		/// A null Axis adds nothing to the hash, so the result is the base hash alone.
		/// </summary>
		public override int GetHashCode()
		{
			int result = base.GetHashCode();

			if (Axis != null)
			{
				result ^= Axis.GetHashCode();
			}

			return result;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(base.ToString());

			return sb.ToString();
		}

		public override void SanityCheck(bool hasTweezer)
		{
			base.SanityCheck(hasTweezer);

			if (Axis != null)
			{
				// The axis is always checked as non-rotating-shear here, so only the tweezer flag
				// changes which defaults it is compared against.
				Axis.SanityCheck(Name, MaxValue, hasTweezer, rotatingShear: false);
			}
		}


		#region IHasPAxis

		/// <summary>
		/// Exposes the same Axis instance through the interface type, so it is null whenever Axis
		/// is null.
		/// </summary>
		IAxisRotational IHasPAxis.Axis => Axis;

		#endregion IHasPAxis
	}
}
