/*
 * Models simulated motion axes that can be saved to and loaded from XML. SimulatedAxis holds the
 * axis id and a read loop that consumes child elements until the enclosing end tag. Subclasses
 * read their own elements and fall back to ReadXMLElement for AxisId and anything unknown.
 * SimulatedAxisLinear moves at constant speed towards a target position each time
 * CalculateNewValues is called with the current time, and Stop and Abort zero its speeds. Position
 * and work-area changes raise property-change notifications.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigmaSimulator
{
	abstract class SimulatedAxis : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
	{
		public MotionAxes AxisId;
		public int PositionSteps;

		public SimulatedAxis() { }
		public SimulatedAxis(MotionAxes axisId)
		{
			this.AxisId = axisId;
		}

		/// <summary>
		/// Only the id is copied here; overrides copy their own fields after calling this.
		/// </summary>
		public virtual void Copy(SimulatedAxis source)
		{
			AxisId = source.AxisId;
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		protected void ReadXMLElement(string elementName, XmlReader reader)
		{
			// Only AxisId is recognized at this level; Enum.Parse needs an exact enum name, as
			// WriteXml writes it, and throws on any other text.
			if (elementName == (nameof(this.AxisId)))
			{
				AxisId = (MotionAxes)Enum.Parse(typeof(MotionAxes), reader.ReadString());
			}
			else
			{
				XmlUtils.HandleUnhandledElement(reader, elementName, this.GetType());
			}
		}

		public virtual void ReadXml(XmlReader reader)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						ReadXMLElement(reader.Name, reader);
						break;
					// The first end tag reached is the one enclosing this object's elements, so it
					// is consumed and reading stops there.
					case XmlNodeType.EndElement:
						reader.ReadEndElement();
						return;
				}
			}
		}

		public virtual void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString(nameof(this.AxisId), this.AxisId.ToString());
		}
		#endregion
	}

	class SimulatedAxisLinear : SimulatedAxis
	{
		private double _position;
		public double Position
		{
			get { return _position; }
			set
			{
				if (_position != value)
				{
					_position = value;
					OnPropertyChanged(nameof(Position));
				}
			}
		}

		public double Speed;
		public double TargetPosition;
		public double TargetSpeed;
		public MotionState MotionState;
		public MotionState MotionStateLastSent;
		private double _workAreaMin;
		public double WorkAreaMin
		{
			get { return _workAreaMin; }
			set
			{
				if (_workAreaMin != value)
				{
					_workAreaMin = value;
					OnPropertyChanged(nameof(WorkAreaMin));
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
				}
			}
		}
		public double MaxSpeed;

		/// <summary>
		/// Speed starts at 0, so the first CalculateNewValues call takes the adopting branch and
		/// stamps this time before any travel is measured from it.
		/// </summary>
		private DateTime lastCalculation = DateTime.MinValue;


		// these variables enable SendRMUDispatcherEvent to send messges that we use in the logic:
		public int PositionStepsLastSent = Int32.MinValue;
		public int SpeedStepsPerSecLastSent = Int32.MinValue;
		public double PositionLastSent = Double.MinValue;
		public double SpeedLastSent = Double.MinValue;

		public SimulatedAxisLinear() : base() { }
		public SimulatedAxisLinear(MotionAxes axisId) : base(axisId) { }

		public override void Copy(SimulatedAxis source)
		{
			base.Copy(source);

			// Speeds, targets and motion state are not copied, and a source that is not linear
			// gives only its id; values go through the properties so change notifications fire.
			SimulatedAxisLinear sale = source as SimulatedAxisLinear;
			if (sale != null)
			{
				MaxSpeed = sale.MaxSpeed;
				WorkAreaMax = sale.WorkAreaMax;
				WorkAreaMin = sale.WorkAreaMin;
				Position = sale.Position;
			}
		}

		private bool isMoving()
		{
			switch (this.MotionState)
			{
				case MotionState.None:
				case MotionState.Idle:
				case MotionState.Aborted:
				case MotionState.AbortedBecauseOfTouchdown:
				case MotionState.AbortedBecauseForceLimitExceeded:
				case MotionState.BlockedNeg:
				case MotionState.BlockedPos:
				case MotionState.BlockedBoth:
					return false;
				case MotionState.MovingPositionDecrements:
				case MotionState.MovingPositionIncrements:
				// Any state not listed above counts as moving.
				default:
					return true;
			}
		}

		public void Stop()
		{
			// Stop leaves MotionState as it was, and the next CalculateNewValues call adopts
			// TargetSpeed 0 and keeps that state too.
			Utils45.LogFunctionCall($"{this.AxisId}", nameof(this.Stop));

			TargetSpeed = 0;
			Speed = 0;
		}

		public void Abort(AbortReason abortReason)
		{
			Utils45.LogFunctionCall($"{this.AxisId}, {nameof(abortReason)}: {abortReason}", nameof(this.Abort));

			//Check if abort axis is really necessary
			if (TargetSpeed == 0 && Speed == 0 && isMoving() == false)
			{
				Trace.WriteLine($"ignoring Abort({abortReason}) since this axis is not moving");
				return;
			}

			TargetSpeed = 0;
			Speed = 0;

			// Emergency and any reason not listed end in the plain Aborted state.
			switch (abortReason)
			{
				case AbortReason.Touchdown:
					MotionState = MotionState.AbortedBecauseOfTouchdown;
					break;
				case AbortReason.ForceLimitExceeded:
					MotionState = MotionState.AbortedBecauseForceLimitExceeded;
					break;
				case AbortReason.Emergency:
				default:
					MotionState = MotionState.Aborted;
					break;
			}
		}

		/// <summary>
		/// Movement starts one call after TargetSpeed is set, because the adopting call only stamps
		/// the time. Travel is Speed times the elapsed seconds. Example: Speed 2 over 0.5 s moves
		/// 1; from 9.5 towards target 10 that reaches 10.5, so the axis is snapped to 10, stopped
		/// and reported as Idle. Work area limits are not applied here.
		/// </summary>
		public void CalculateNewValues(DateTime now)
		{
			if (this.Speed != 0)
			{
				// On the first moving call this spans back to the timestamp of the adopting call.
				TimeSpan timespan = now - lastCalculation;

				double travel = this.Speed * timespan.TotalSeconds;
				bool positionInTarget = false;
				
				this.Position += travel;

				// The target test follows the sign of Speed, not the side the target is on. At
				// Position 5 with target 3 and Speed 1, the first step already satisfies >= and
				// the axis jumps to 3.
				if (this.Speed > 0 )
				{
					if (this.Position >= this.TargetPosition)
					{
						positionInTarget = true;
					}
				}
				else if(this.Position <= this.TargetPosition)
				{
					positionInTarget = true;
				}

				// Snapping cancels any overshoot, so the axis stops exactly on the target.
				if (positionInTarget)
				{
					this.Position = this.TargetPosition;
					this.Speed = 0;
					this.TargetSpeed = 0;
					this.MotionState = MotionState.Idle;
				}
			}
			else
			{
				// Speed jumps straight to TargetSpeed with no ramp. Positive speed is reported as
				// MovingPositionIncrements and negative as MovingPositionDecrements.
				Speed = TargetSpeed;
				// A zero TargetSpeed leaves both Speed and MotionState unchanged, so an Idle or
				// aborted axis stays that way.
				if (Speed > 0)
				{
					MotionState = MotionState.MovingPositionIncrements;
				}
				else if (Speed < 0)
				{
					MotionState = MotionState.MovingPositionDecrements;
				}
				else
				{
					//Stay in current state
				}
			}
			// This is stamped on every call, moving or not, so each step measures only the time
			// since the previous call.
			lastCalculation = now;
		}

		public override void ReadXml(XmlReader reader)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Empty elements are skipped, so <Position/> keeps the current value.
						if (reader.IsEmptyElement == false)
						{
							string elementName = reader.Name;
							if (elementName == (nameof(this.Position)))
							{
								this.Position = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
							}
							else if (elementName == "MaxVelocity" || elementName == (nameof(this.MaxSpeed)))
							{
								// MaxVelocity is accepted as another name for MaxSpeed; WriteXml
								// only ever writes MaxSpeed.
								MaxSpeed = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
							}
							else if (elementName == (nameof(this.WorkAreaMax)))
							{
								WorkAreaMax = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
							}
							else if (elementName == (nameof(this.WorkAreaMin)))
							{
								WorkAreaMin = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
							}
							else
							{
								// Anything else, including AxisId, goes to the base handler.
								ReadXMLElement(elementName, reader);
							}
						}
						break;
					case XmlNodeType.EndElement:
						reader.ReadEndElement();
						return;
				}
			}
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);

			// The R format with invariant culture writes doubles that ReadXml parses back to the
			// same value.
			writer.WriteElementString(nameof(this.Position), this.Position.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString(nameof(this.MaxSpeed), MaxSpeed.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString(nameof(this.WorkAreaMax), WorkAreaMax.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString(nameof(this.WorkAreaMin), WorkAreaMin.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
		}
	}

	class SimulatedAxisRotational : SimulatedAxis
	{
		/// <summary>
		/// Adds no state of its own and round-trips only AxisId through the base XML members.
		/// </summary>
		public SimulatedAxisRotational() : base() { }

		public SimulatedAxisRotational(MotionAxes axisId)
		{
			// Sets AxisId directly instead of chaining to the base constructor, with the same
			// result.
			AxisId = axisId;
		}

		public override void Copy(SimulatedAxis source)
		{
			base.Copy(source);
		}
	}
}
