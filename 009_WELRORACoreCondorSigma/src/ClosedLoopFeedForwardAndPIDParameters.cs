/*
 * Holds the tuning values for a closed-loop axis: a PID gain set, acceleration and velocity
 * feed-forward gains, and a settling time and margin. Each setter raises a change notification,
 * but only when the value actually changes. The object writes itself to XML as flat child elements
 * in round-trip format and reads them back by element name, so both methods must use the same
 * names. Equality and the hash use only some of the values.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Globalization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
	public class ClosedLoopFeedForwardAndPIDParameters : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<ClosedLoopFeedForwardAndPIDParameters>
	{
		/// <summary>
		/// Defaults are proportional 20, derivative -0.4 and integral 0, and they stay in place
		/// until ReadXml or the setter replaces them.
		/// </summary>
		private PIDParameters _axisPidParameters = new PIDParameters { pGain = 20.0, dGain = -0.4, iGain = 0 };

		public PIDParameters AxisPidParameters
		{
			get { return _axisPidParameters; }
			set
			{
				if (_axisPidParameters != value)
				{
					_axisPidParameters = value;
					// Reassigning an equal value raises no event, so listeners only see real
					// changes.
					OnPropertyChanged("AxisPidParameters");
				}
			}
		}

		private double _accelerationGain = 0.02;

		public double AccelerationGain
		{
			get { return _accelerationGain; }
			set
			{
				if (_accelerationGain != value)
				{
					_accelerationGain = value;
					OnPropertyChanged("AccelerationGain");
				}
			}
		}

		private double _velocityGain = 0.8;

		public double VelocityGain
		{
			get { return _velocityGain; }
			set
			{
				if (_velocityGain != value)
				{
					_velocityGain = value;
					OnPropertyChanged("VelocityGain");
				}
			}
		}

		private double _settlingTime = 0.1;

		public double SettlingTime
		{
			get { return _settlingTime; }
			set
			{
				if (_settlingTime != value)
				{
					_settlingTime = value;
					OnPropertyChanged("SettlingTime");
				}
			}
		}

		/// <summary>
		/// Stored in metres, so 360e-9 is 360 nm; SettlingMargin exposes this value with no unit in
		/// its name.
		/// </summary>
		private double _settlingMarginInM = 360.0e-9;

		public double SettlingMargin
		{
			get { return _settlingMarginInM; }
			set
			{
				if (_settlingMarginInM != value)
				{
					_settlingMarginInM = value;
					OnPropertyChanged("SettlingMargin");
				}
			}
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{

			// Reads nodes until the first end element, which is taken as the closing tag of this
			// object's wrapper. That tag is consumed, so the caller continues after it.
			while (reader.Read())
			{
				try
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							// Empty elements such as <VelocityGain/> are skipped and keep their
							// current value, and unknown element names are ignored.
							if (!reader.IsEmptyElement)
							{
								switch (reader.Name)
								{
									case "AccelerationGain":
										// Parsing with the invariant culture matches WriteXml, so
										// "0.02" parses the same under any locale.
										AccelerationGain = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
										break;
									case "VelocityGain":
										VelocityGain = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
										break;
									case "SettlingTime":
										SettlingTime = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
										break;
									case "SettlingMargin":
										SettlingMargin = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
										break;
									case "AxisPidParameters":
										// FromXml receives the reader positioned on the
										// AxisPidParameters start element and is left to consume
										// its content.
										AxisPidParameters = PIDParameters.FromXml(reader);
										break;
								}
							}
							break;
						case XmlNodeType.EndElement:
							reader.ReadEndElement();
							return;
					}
				}
				catch (Exception ex)
				{
					// The failure is handled inside the loop, so a bad value leaves that property
					// as it was and reading moves on to the next node.
					Utils.HandleException(ex, false);
				}
			}
		}

		public virtual void WriteXml(XmlWriter writer)
		{
			// The "R" format writes enough digits for Double.Parse in ReadXml to restore exactly
			// the same double.
			writer.WriteElementString("AccelerationGain", AccelerationGain.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("VelocityGain", VelocityGain.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("SettlingTime", SettlingTime.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("SettlingMargin", SettlingMargin.ToString("R", CultureInfo.InvariantCulture));
			// No element is written for a null PID set; when reading, its absence leaves the
			// instance's current PID set unchanged.
			if (AxisPidParameters != null)
			{
				writer.WriteStartElement("AxisPidParameters");
				AxisPidParameters.WriteXml(writer);
				writer.WriteEndElement();
			}
		}



		#endregion

		#region IEquatable<ClosedLoopFeedForwardAndPIDParameters> Members

		public override bool Equals(object obj)
		{
			var value2 = obj as ClosedLoopFeedForwardAndPIDParameters;
			if (value2 == null)
			{
				return false;
			}
			return Equals(value2);
		}

		public override int GetHashCode()
		{
			// Uses only the two gains, both of which Equals compares, so equal instances give
			// equal hashes.
			return AccelerationGain.GetHashCode() ^ VelocityGain.GetHashCode();
		}

		/// <summary>
		/// Compares the two gains and the PID set only. Instances that differ in SettlingTime or
		/// SettlingMargin count as equal.
		/// </summary>
		public bool Equals(ClosedLoopFeedForwardAndPIDParameters other)
		{
			if (other == null)
			{
				return false;
			}

			if (AccelerationGain != other.AccelerationGain)
			{
				return false;
			}
			if (VelocityGain != other.VelocityGain)
			{
				return false;
			}

			if (!Utils.Equals(AxisPidParameters, other.AxisPidParameters))
			{
				return false;
			}
			return true;
		}

		#endregion
	}
}
