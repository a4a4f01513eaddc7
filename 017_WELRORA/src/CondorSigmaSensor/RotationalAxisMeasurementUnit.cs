/*
 * A rotational motion axis that adds stepper calibration, work-area limits, homing settings and
 * XML persistence to AxisRotational. Setters raise PropertyChanged only when the value changes,
 * and they also raise it for every derived property that depends on them: DegreesPerPulse and the
 * offset-corrected work-area bounds. A handler subscribed in the constructor re-raises the
 * corrected bounds when the base rotational offset changes, and Dispose removes it. Static helpers
 * build default axes from a sensor's max force and its tweezer or rotating-shear setup.
 * SanityCheck compares the current work area against those defaults.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.MeasurementUnitInterface;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaSensor
{
	public class RotationalAxisMeasurementUnit : AxisRotational, IEquatable<RotationalAxisMeasurementUnit>, IXmlSerializable, IDisposable
	{
		#region IXmlSerializable
		/// <summary>
		/// The same name serves as the element holding AxisId and as the end tag that stops
		/// ReadXml.
		/// </summary>
		internal const string GenericRootElementName = "Axis";
		public System.Xml.Schema.XmlSchema GetSchema() => null;
		/// <summary>
		/// Child elements are matched by name and parsed with the invariant culture; unknown or
		/// empty elements leave their properties unchanged. Values missing from the XML keep
		/// whatever the instance already held, including values set by its constructor.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (!reader.IsEmptyElement)
						{
							switch (reader.Name)
							{
								case GenericRootElementName: AxisId = (MuMotionAxes)Enum.Parse(typeof(MuMotionAxes), reader.ReadString()); break;
								case "MaxVelocity": //Handle old versions where it was named MaxVelocity but in [deg/s]
								case "MaxSpeed": MaxSpeed = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture); break;
								case "HomingSensorType": HomingSensorType = (HomingSensorType)Enum.Parse(typeof(HomingSensorType), reader.ReadString()); break;
								case "GearboxRatio": GearboxRatio = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture); break;
								case "DegreesPerStep": DegreesPerStep = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture); break;
								case "PulsesPerStep": PulsesPerStep = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture); break;
								case "LimitWorkArea": LimitWorkArea = bool.Parse(reader.ReadString()); break;
								case "WorkAreaMin": WorkAreaMin = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture); break;
								case "WorkAreaMax": WorkAreaMax = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture); break;
								case "RotationalOffset": RotationalOffset = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture); break;
								case "HomeBeforeChangingSensor": HomeBeforeChangingSensor = bool.Parse(reader.ReadString()); break;
								// The vector parses its own nested content from the reader instead
								// of a plain string.
								case "ConcentricityCorrectionVector": ConcentricityCorrectionVector = BaseXYVector.FromXml(reader); break;
								case "ConcentricityCorrectionRotVelocityFactor": ConcentricityCorrectionRotVelocityFactor = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture); break;
								case "HasExternalAxisController": HasExternalAxisController = bool.Parse(reader.ReadString()); break;
								case "RotationTimeMargin": RotationTimeMargin = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture); break;
								case "CorrectWorkAreaForRotationalOffset": CorrectWorkAreaForRotationalOffset = bool.Parse(reader.ReadString()); break;
							}
						}
						break;
					case XmlNodeType.EndElement:
						if (reader.Name == GenericRootElementName)
						{
							return; //return only when EndElement is reached
						}
						break;
				}
			}
		}
		/// <summary>
		/// Doubles use the "R" format with the invariant culture so they parse back to the same
		/// value in ReadXml regardless of the machine's locale.
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteElementString(GenericRootElementName, AxisId.ToString());
			writer.WriteElementString("MaxSpeed", MaxSpeed.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("HomingSensorType", HomingSensorType.ToString());
			writer.WriteElementString("GearboxRatio", GearboxRatio.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("DegreesPerStep", DegreesPerStep.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("PulsesPerStep", PulsesPerStep.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("LimitWorkArea", LimitWorkArea.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("WorkAreaMin", WorkAreaMin.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("WorkAreaMax", WorkAreaMax.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("RotationalOffset", RotationalOffset.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("HomeBeforeChangingSensor", HomeBeforeChangingSensor.ToString(System.Globalization.CultureInfo.InvariantCulture));
			// The velocity factor is written only together with a vector, so an axis without a
			// vector does not store its factor at all.
			if (ConcentricityCorrectionVector != null)
			{
				writer.WriteStartElement("ConcentricityCorrectionVector");
				ConcentricityCorrectionVector.WriteXml(writer);
				writer.WriteEndElement();
				writer.WriteElementString("ConcentricityCorrectionRotVelocityFactor", ConcentricityCorrectionRotVelocityFactor.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			}
			writer.WriteElementString("HasExternalAxisController", HasExternalAxisController.ToString());
			writer.WriteElementString("RotationTimeMargin", RotationTimeMargin.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("CorrectWorkAreaForRotationalOffset", CorrectWorkAreaForRotationalOffset.ToString());
		}
		#endregion IXmlSerializable

		#region Engineering Parameters
		private double _gearboxRatio;
		public double GearboxRatio
		{
			get { return _gearboxRatio; }
			// Each of the three calibration setters also notifies DegreesPerPulse, because that
			// value is computed from them and is never stored.
			set { if (_gearboxRatio != value) { _gearboxRatio = value; OnPropertyChanged(nameof(GearboxRatio)); OnPropertyChanged(nameof(DegreesPerPulse)); } }
		}

		private double _degreesPerStep;
		public double DegreesPerStep
		{
			get { return _degreesPerStep; }
			set { if (_degreesPerStep != value) { _degreesPerStep = value; OnPropertyChanged(nameof(DegreesPerStep)); OnPropertyChanged(nameof(DegreesPerPulse)); } }
		}

		private double _pulsesPerStep;
		public double PulsesPerStep
		{
			get { return _pulsesPerStep; }
			set { if (_pulsesPerStep != value) { _pulsesPerStep = value; OnPropertyChanged(nameof(PulsesPerStep)); OnPropertyChanged(nameof(DegreesPerPulse)); } }
		}

		/// <summary>
		/// Example: ratio 0.2 with 18 degrees per step and 8 pulses per step gives 0.2 × 18 / 8 =
		/// 0.45 degrees per pulse. A PulsesPerStep of 0 does not throw; double division yields
		/// infinity or NaN.
		/// </summary>
		public double DegreesPerPulse
		{
			//The gearbox ratio has been replaced with a value (extra gear), such that the calculations work (i.e a gearbox forces a large radius which means
			//that it can exert a larger torque and speed)
			//Also see http://teknokultura.org/electrologica/Tokheim_stepping_motor_75B_E.html
			get { return GearboxRatio * DegreesPerStep / PulsesPerStep; }
		}
		#endregion Engineering Parameters

		#region Setting parameters
		private bool _limitWorkArea;
		public bool LimitWorkArea
		{
			get { return _limitWorkArea; }
			set { if (_limitWorkArea != value) { _limitWorkArea = value; OnPropertyChanged(nameof(LimitWorkArea)); } }
		}

		private double _workAreaMin;
		public double WorkAreaMin
		{
			get { return _workAreaMin; }
			set
			{
				// Both work-area bounds and the correction flag notify the two corrected
				// properties, since either one can change their result.
				if (_workAreaMin != value)
				{
					_workAreaMin = value;
					OnPropertyChanged(nameof(WorkAreaMin));
					OnPropertyChanged(nameof(WorkAreaMinCorrectedForRotationalOffset));
					OnPropertyChanged(nameof(WorkAreaMaxCorrectedForRotationalOffset));
				}
			}
		}

		private double _workAreaMax;
		public double WorkAreaMax
		{
			get { return _workAreaMax; }
			set
			{
				if (_workAreaMax != value)
				{
					_workAreaMax = value;
					OnPropertyChanged(nameof(WorkAreaMax));
					OnPropertyChanged(nameof(WorkAreaMinCorrectedForRotationalOffset));
					OnPropertyChanged(nameof(WorkAreaMaxCorrectedForRotationalOffset));
				}
			}
		}

		private bool _correctWorkAreaForRotationalOffset;
		public bool CorrectWorkAreaForRotationalOffset
		{
			get { return _correctWorkAreaForRotationalOffset; }
			set
			{
				if (_correctWorkAreaForRotationalOffset != value)
				{
					_correctWorkAreaForRotationalOffset = value;
					OnPropertyChanged(nameof(CorrectWorkAreaForRotationalOffset));
					OnPropertyChanged(nameof(WorkAreaMinCorrectedForRotationalOffset));
					OnPropertyChanged(nameof(WorkAreaMaxCorrectedForRotationalOffset));
				}
			}
		}

		/// <summary>
		/// Example: WorkAreaMin −90 with RotationalOffset 15 returns −90 with correction off and
		/// −75 with it on. The max bound follows the same rule.
		/// </summary>
		public double WorkAreaMinCorrectedForRotationalOffset
		{
			get
			{
				if (!CorrectWorkAreaForRotationalOffset)
				{
					return WorkAreaMin;
				}
				return WorkAreaMin + RotationalOffset;
			}
		}

		public double WorkAreaMaxCorrectedForRotationalOffset
		{
			get
			{
				if (!CorrectWorkAreaForRotationalOffset)
				{
					return WorkAreaMax;
				}
				return WorkAreaMax + RotationalOffset;
			}
		}

		/// <summary>
		/// The base class raises RotationalOffsetPropertyChanged on its own, so this subscription
		/// is what keeps the corrected bounds notifying when the offset changes. It holds a
		/// reference to this instance until Dispose removes it.
		/// </summary>
		public RotationalAxisMeasurementUnit() => RotationalOffsetPropertyChanged += OnRotationalAxis_RotationalOffsetPropertyChanged;
		public void Dispose() => RotationalOffsetPropertyChanged -= OnRotationalAxis_RotationalOffsetPropertyChanged;
		void OnRotationalAxis_RotationalOffsetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			OnPropertyChanged(nameof(WorkAreaMinCorrectedForRotationalOffset));
			OnPropertyChanged(nameof(WorkAreaMaxCorrectedForRotationalOffset));
		}

		internal void SetRotationalOffsetToCurrentEncoderPosition()
		{
			// The encoder position is normalized before it is stored, so the offset is kept within
			// one turn centred on zero rather than as an accumulated angle.
			var offset = Utils.NormateBetweenMinus180InclusiveAnd180(EncoderPosition);
			RotationalOffset = offset;
		}

		private HomingSensorType _homingSensorType;
		public HomingSensorType HomingSensorType
		{
			get { return _homingSensorType; }
			set { if (_homingSensorType != value) { _homingSensorType = value; OnPropertyChanged(nameof(HomingSensorType)); } }
		}

		private bool _homeBeforeChangingSensor;
		public bool HomeBeforeChangingSensor
		{
			get { return _homeBeforeChangingSensor; }
			set { if (_homeBeforeChangingSensor != value) { _homeBeforeChangingSensor = value; OnPropertyChanged(nameof(HomeBeforeChangingSensor)); } }
		}
		#endregion Setting parameters

		#region Default settings
		/// <summary>
		/// The default stepper calibration is used both by the suggested max speed and by every
		/// default axis built below.
		/// </summary>
		private const double degreesPerStep = 18;
		private const double pulsesPerStep = 8;

		/// <summary>
		/// At exactly 10 kgf the larger type's 0.2 applies; below it the result is 0.24. Any
		/// tweezer or rotating shear gives 1/9 whatever the force.
		/// </summary>
		static double SuggestGearboxRatio(double maxForce, bool hasTweezer, bool rotatingShear)
		{
			//Tweezers and rotating shears uses the small type, whereas Push and Pull uses the large type
			if (hasTweezer || rotatingShear)
			{
				return 1 / 9d;
			}
			if (maxForce >= SiUnitsBase.FromKiloGramForce(10))
			{
				return 0.2;
			}
			return 0.24;
		}

		public static double SuggestMaxSpeedInDegreesPerSec(double gearboxRatio)
		{
			// Example: ratio 0.2 gives 0.45 degrees per pulse, so 0.45 × 3696 = 1663.2 deg/s.
			// Ratio 0.24 gives 1995.84 deg/s and ratio 1/9 gives 924 deg/s.
			double degreesPerPulse = gearboxRatio * degreesPerStep / pulsesPerStep;

			//So multiply with the current number of pulses/s and we have deg/s
			double maxVelocity = degreesPerPulse * 3696;
			return maxVelocity;
		}

		/// <summary>
		/// The tweezer flag is checked before the rotating-shear flag, so an assembly with both
		/// gets the tweezer defaults. Each object initializer runs the property setters, which
		/// raise PropertyChanged on a new instance that has no listeners yet.
		/// </summary>
		internal static RotationalAxisMeasurementUnit GetRotationalAxisMeasurementUnit(double maxForce, bool hasTweezer, bool rotatingShear)
		{
			double gearboxRatio = SuggestGearboxRatio(maxForce, hasTweezer, rotatingShear);
			double maxSpeed = SuggestMaxSpeedInDegreesPerSec(gearboxRatio);

			//Assume that we keep using a 'rotating shear' for the shear in the carousel, which we recognizes if the shears has some tweezers mounted
			if (hasTweezer)
			{
				// With a tweezer the suggested 924 deg/s is capped to 360. The work area is
				// limited to −90…90 with pin homing.
				return new RotationalAxisMeasurementUnit
				{
					AxisId = MuMotionAxes.P,
					MaxSpeed = Math.Min(360, maxSpeed),
					GearboxRatio = gearboxRatio,
					DegreesPerStep = degreesPerStep,
					PulsesPerStep = pulsesPerStep,
					LimitWorkArea = true,
					WorkAreaMin = -90,
					WorkAreaMax = 90,
					HomingSensorType = HomingSensorType.Pin,
					HomeBeforeChangingSensor = false
				};
			}
			//Assume that sensors fitted into a rotating shear assembly should reset PAxisRotationValueInDegrees to 0 (full search). The rotating shear might be extended with tweezers
			else if (rotatingShear)
			{
				// A rotating shear keeps its full suggested speed but limits the work area to one
				// turn centred on zero.
				return new RotationalAxisMeasurementUnit
				{
					AxisId = MuMotionAxes.P,
					MaxSpeed = maxSpeed,
					GearboxRatio = gearboxRatio,
					DegreesPerStep = degreesPerStep,
					PulsesPerStep = pulsesPerStep,
					LimitWorkArea = true,
					WorkAreaMin = -180,
					WorkAreaMax = 180,
					HomingSensorType = HomingSensorType.Disc,
					HomeBeforeChangingSensor = false
				};
			}
			else
			{
				// A plain push or pull axis gets an unrestricted 0–360 range and disc homing.
				return new RotationalAxisMeasurementUnit
				{
					AxisId = MuMotionAxes.P,
					MaxSpeed = maxSpeed,

					GearboxRatio = gearboxRatio,
					DegreesPerStep = degreesPerStep,
					PulsesPerStep = pulsesPerStep,

					LimitWorkArea = false,
					WorkAreaMin = 0,
					WorkAreaMax = 360,

					HomingSensorType = HomingSensorType.Disc,
					HomeBeforeChangingSensor = false
				};
			}
		}
		#endregion Default settings

		/// <summary>
		/// Every persisted setting is compared with exact floating-point equality, so values that
		/// differ only by rounding count as different. The velocity factor is compared even when
		/// neither side has a vector.
		/// </summary>
		public bool Equals(RotationalAxisMeasurementUnit other)
		{
			if (AxisId != other.AxisId)
			{
				return false;
			}
			if (MaxSpeed != other.MaxSpeed)
			{
				return false;
			}
			if (HomingSensorType != other.HomingSensorType)
			{
				return false;
			}
			if (GearboxRatio != other.GearboxRatio)
			{
				return false;
			}
			if (DegreesPerStep != other.DegreesPerStep)
			{
				return false;
			}
			if (PulsesPerStep != other.PulsesPerStep)
			{
				return false;
			}
			if (LimitWorkArea != other.LimitWorkArea)
			{
				return false;
			}
			if (WorkAreaMin != other.WorkAreaMin)
			{
				return false;
			}
			if (WorkAreaMax != other.WorkAreaMax)
			{
				return false;
			}
			if (RotationalOffset != other.RotationalOffset)
			{
				return false;
			}
			if (HomeBeforeChangingSensor != other.HomeBeforeChangingSensor)
			{
				return false;
			}
			if (!Utils.Equals(ConcentricityCorrectionVector, other.ConcentricityCorrectionVector))
			{
				return false;
			}
			if (ConcentricityCorrectionRotVelocityFactor != other.ConcentricityCorrectionRotVelocityFactor)
			{
				return false;
			}
			if (HasExternalAxisController != other.HasExternalAxisController)
			{
				return false;
			}
			if (RotationTimeMargin != other.RotationTimeMargin)
			{
				return false;
			}
			if (CorrectWorkAreaForRotationalOffset != other.CorrectWorkAreaForRotationalOffset)
			{
				return false;
			}

			return true;
		}

		public override bool Equals(object other)
		{
			if (!(other is RotationalAxisMeasurementUnit))
			{
				return false;
			}
			return Equals((RotationalAxisMeasurementUnit)other);
		}

		/// <summary>
		/// The hash XORs the same fields that Equals compares. The vector and its factor join only
		/// when a vector exists, which still gives equal hashes for equal objects because Equals
		/// requires identical vectors.
		/// </summary>
		public override int GetHashCode()
		{
			int result =
				 AxisId.GetHashCode() ^
				 MaxSpeed.GetHashCode() ^
				 HomingSensorType.GetHashCode() ^

				 GearboxRatio.GetHashCode() ^
				 DegreesPerStep.GetHashCode() ^
				 PulsesPerStep.GetHashCode() ^

				 LimitWorkArea.GetHashCode() ^
				 WorkAreaMin.GetHashCode() ^
				 WorkAreaMax.GetHashCode() ^

				 RotationalOffset.GetHashCode() ^
				 HomeBeforeChangingSensor.GetHashCode() ^

				 HasExternalAxisController.GetHashCode() ^

				 RotationTimeMargin.GetHashCode() ^

				 CorrectWorkAreaForRotationalOffset.GetHashCode()
				 ;
			if (ConcentricityCorrectionVector != null)
			{
				result ^= ConcentricityCorrectionVector.GetHashCode();
				result ^= ConcentricityCorrectionRotVelocityFactor.GetHashCode();
			}
			return result;
		}

		/// <summary>
		/// The result is a semicolon-separated dump of the same settings, meant for display or
		/// logging rather than for parsing back.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(AxisId);
			sb.Append(';');
			sb.Append(MaxSpeed.ToString(System.Globalization.CultureInfo.InvariantCulture));
			sb.Append(';');
			sb.Append(HomingSensorType.ToString());
			sb.Append(';');

			sb.Append(GearboxRatio.ToString(System.Globalization.CultureInfo.InvariantCulture));
			sb.Append(';');
			sb.Append(DegreesPerStep.ToString(System.Globalization.CultureInfo.InvariantCulture));
			sb.Append(';');
			sb.Append(PulsesPerStep.ToString(System.Globalization.CultureInfo.InvariantCulture));
			sb.Append(';');

			sb.Append(LimitWorkArea.ToString(System.Globalization.CultureInfo.InvariantCulture));
			sb.Append(';');
			sb.Append(WorkAreaMin.ToString(System.Globalization.CultureInfo.InvariantCulture));
			sb.Append(';');
			sb.Append(WorkAreaMax.ToString(System.Globalization.CultureInfo.InvariantCulture));
			sb.Append(';');

			sb.Append(RotationalOffset.ToString(System.Globalization.CultureInfo.InvariantCulture));
			sb.Append(';');
			sb.Append(HomeBeforeChangingSensor.ToString(System.Globalization.CultureInfo.InvariantCulture));

			if (ConcentricityCorrectionVector != null)
			{
				sb.Append(';');
				sb.Append(ConcentricityCorrectionVector.ToString());
				sb.Append(ConcentricityCorrectionRotVelocityFactor.ToString(System.Globalization.CultureInfo.InvariantCulture));
				sb.Append(';');
			}

			return sb.ToString();
		}

		/// <summary>
		/// The expected axis comes from the same defaults used to build new axes, so changing those
		/// defaults also changes what this check reports.
		/// </summary>
		public void SanityCheck(string name, double maxForce, bool hasTweezer, bool rotatingShear)
		{
			//NOTE - we don't check Rotating Shears, since we have no standard values for them, and they may be a bit out of alignment
			if (rotatingShear)
			{
				return;
			}

			var expected = GetRotationalAxisMeasurementUnit(maxForce, hasTweezer, rotatingShear);
			//Construct human readable output
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendFormat("Sensor '{0}': ", name);
			sb.Append("For a sensor assembly");
			if (hasTweezer)
			{
				sb.Append(" with a tweezer");
			}
			if (rotatingShear)
			{
				sb.Append(" with a rotating shear");
			}
			string prolog = sb.ToString();

			// Only the tweezer defaults limit the work area, so in practice only tweezer
			// assemblies are checked here. Example: a tweezer axis with WorkAreaMax 120 reports
			// that 90 is expected, and WorkAreaMin −100 reports that −90 is expected. Values
			// inside the range are accepted.
			if (expected.LimitWorkArea)
			{
				if (WorkAreaMax > expected.WorkAreaMax)
				{
					Utils.ReportError(new SanityException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, the max work-area for the p-axis should be {1} [°] (current value = {2} [°])", prolog, expected.WorkAreaMax, WorkAreaMax)));
				}
				if (WorkAreaMin < expected.WorkAreaMin)
				{
					Utils.ReportError(new SanityException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, the min work-area for the p-axis should be {1} [°] (current value = {2} [°])", prolog, expected.WorkAreaMin, WorkAreaMin)));
				}
			}
		}
	}
}
