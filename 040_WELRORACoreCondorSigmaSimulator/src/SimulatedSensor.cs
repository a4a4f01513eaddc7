/*
 * Holds simulated sensor state and filter coefficient sets. SimulatedSensor keeps a notifying
 * availability flag, which is the only value it writes to and reads from XML. It also keeps a
 * table of front-end register values, seeded from assembly defaults when it is built. GetUIElement
 * binds a fresh control to the sensor. FilterParameters stores numerator and denominator
 * coefficient arrays with their counts and can format them as text.
 */
using System;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Collections.Generic;
using WELRORA.FrontEnd;
using WELRORA.MeasurementUnitInterface;
using WELRORA.TesterInterface;

namespace WELRORA.CoreCondorSigmaSimulator
{
	public class SimulatedSensor : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
	{
		private bool _sensorAvailable = true;
		public bool SensorAvailable
		{
			get { return _sensorAvailable; }
			set
			{
				if (_sensorAvailable != value)
				{
					_sensorAvailable = value;
					OnPropertyChanged(nameof(SensorAvailable));
				}
			}
		}

		/// <summary>
		/// There is one slot per FrontEndRegister value, indexed by casting the register to int,
		/// which relies on the enum values running from 0 to count minus 1.
		/// </summary>
		public ushort[] FrontEndRegisterValues;

		public SimulatedSensor()
		{
			FrontEndRegisterValues = new ushort[Enum.GetValues(typeof(FrontEndRegister)).Length];
			var defaultADCFrontEndEeprom = WELRORA.CondorSigma.SensorAssemblyDefaults.GetDefaultADCFrontEndEeprom(vRef: 4.096, xtraGain: 1);
			// Only the Reg03 to Reg06 slots take values from the defaults object; every other slot
			// is 0.
			for (int i = 0; i < FrontEndRegisterValues.Length; i++)
			{
				switch (i)
				{
					case (int)FrontEndRegister.Reg03_RefLin:FrontEndRegisterValues[i] = defaultADCFrontEndEeprom.Reg03_RefLin; break;
					case (int)FrontEndRegister.Reg04_GainVosCfg1: FrontEndRegisterValues[i] = defaultADCFrontEndEeprom.Reg04_GainVosCfg1; break;
					case (int)FrontEndRegister.Reg05_Cfg2OverUnder: FrontEndRegisterValues[i] = defaultADCFrontEndEeprom.Reg05_Cfg2OverUnder; break;
					case (int)FrontEndRegister.Reg06_Cfg3: FrontEndRegisterValues[i] = defaultADCFrontEndEeprom.Reg06_Cfg3; break;
					default:FrontEndRegisterValues[i] = 0;break;
				}
			}
		}

		internal UIElement GetUIElement()
		{
			// A new control is made on every call, each with this sensor as its DataContext.
			return new UserControlSimulatedSensor() { DataContext = this };
		}

		#region IXmlSerializable Members

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Empty elements are skipped, so <SensorAvailable/> keeps the current
						// flag.
						if (reader.IsEmptyElement == false)
						{
							string elementName = reader.Name;
							switch (elementName)
							{
								case nameof(SensorAvailable):
									// bool.Parse accepts the True or False text that WriteXml
									// produces, ignoring case, and throws on anything else.
									SensorAvailable = bool.Parse(reader.ReadString());
									break;
								default:
									XmlUtils.HandleUnhandledElement(reader, elementName, this.GetType());
									break;
							}
						}
						break;
					case XmlNodeType.EndElement:
						reader.ReadEndElement();
						return;
				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			// Register values are not written, so a loaded sensor keeps its constructor defaults.
			writer.WriteElementString(nameof(SensorAvailable), this.SensorAvailable.ToString());
		}

		#endregion
	}

	class CalibrationParameters
	{
		public double f3;
		public double f2;
		public double f1;
		public double f0;
	}

	class FilterParameters
	{
		internal FilteredSignal filteredSignal;
		internal DspFilterDefinedByCoefficientsType dspFilterDefinedByCoefficientsType;
		internal int nrNumeratorCoefs;
		internal int nrDenominatorCoefs;
		internal double[] numeratorCoefs;
		internal double[] denominatorCoefs;

		/// <summary>
		/// Arrays start zero-filled at the given sizes; a negative count makes the allocation throw
		/// OverflowException.
		/// </summary>
		public FilterParameters(FilteredSignal filteredSignal, DspFilterDefinedByCoefficientsType dspFilterDefinedByCoefficientsType, int nrNumeratorCoefs, int nrDenominatorCoefs)
		{
			this.filteredSignal = filteredSignal;
			this.dspFilterDefinedByCoefficientsType = dspFilterDefinedByCoefficientsType;
			this.nrNumeratorCoefs = nrNumeratorCoefs;
			numeratorCoefs = new double[nrNumeratorCoefs];
			this.nrDenominatorCoefs = nrDenominatorCoefs;
			denominatorCoefs = new double[nrDenominatorCoefs];
		}

		public FilterParameters(FilteredSignal filteredSignal, DspFilterDefinedByCoefficientsType dspFilterDefinedByCoefficientsType, IList<double> numeratorCoefs, IList<double> denominatorCoefs)
			: this(filteredSignal, dspFilterDefinedByCoefficientsType, numeratorCoefs.Count, denominatorCoefs.Count)
		{
			// These hold by construction right after chaining. The loops then copy element by
			// element, so later changes to the source lists do not reach these arrays.
			System.Diagnostics.Trace.Assert(this.nrNumeratorCoefs == numeratorCoefs.Count);
			System.Diagnostics.Trace.Assert(this.nrDenominatorCoefs == denominatorCoefs.Count);

			for (int i = 0; i < numeratorCoefs.Count; i++)
			{
				this.numeratorCoefs[i] = numeratorCoefs[i];
			}

			for (int i = 0; i < denominatorCoefs.Count; i++)
			{
				this.denominatorCoefs[i] = denominatorCoefs[i];
			}
		}

		public override string ToString()
		{
			// The fields are internal and can be replaced after construction, so counts and array
			// lengths are checked again before printing.
			System.Diagnostics.Trace.Assert(this.nrNumeratorCoefs == this.numeratorCoefs.Length);
			System.Diagnostics.Trace.Assert(this.nrDenominatorCoefs == this.denominatorCoefs.Length);

			var stringBuilder = new System.Text.StringBuilder();

			stringBuilder.AppendLine(string.Format("filteredSignal     = {0}", this.filteredSignal));
			stringBuilder.AppendLine(string.Format("dspFilterDefinedByCoefficientsType = {0}", this.dspFilterDefinedByCoefficientsType));
			stringBuilder.AppendLine(string.Format("nrNumeratorCoefs   = {0}", this.nrNumeratorCoefs));
			stringBuilder.AppendLine(string.Format("nrDenominatorCoefs = {0}", this.nrDenominatorCoefs));
			
			stringBuilder.AppendLine("numeratorCoefs   = {");
			foreach (double coef in this.numeratorCoefs)
			{
				stringBuilder.AppendLine(string.Format("{0},", coef));
			}
			stringBuilder.AppendLine("};");

			stringBuilder.AppendLine("denominatorCoefs = {");
			foreach (double coef in this.denominatorCoefs)
			{
				stringBuilder.AppendLine(string.Format("{0},", coef));
			}
			stringBuilder.AppendLine("};");

			return stringBuilder.ToString();
		}
	}
}
