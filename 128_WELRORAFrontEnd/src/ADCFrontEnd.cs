/*
 * Models a signal-conditioning front end as shadow copies of its nine 16-bit registers (Reg00 to
 * Reg08), and derives engineering values such as voltages, gains, excitation and temperature from
 * those registers and from VRef. Every setter raises property-change notifications, so WPF
 * bindings, including the register panel built by GetRegisterControl, refresh as values move.
 * Register values come in from a parsed EEPROM object or from hardware through ReadAllRegisters.
 * They go out through WriteAllRegisters or the UpdateAndCommit methods, which route through
 * helpers that refuse to talk while InhibitCommunicationUntilFEHasReadAllEeproms is set.
 * VRef-scaled display lists for the offset and threshold choices are built once at construction.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using System;
using System.Text;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.SigmaInterfaces;
using WELRORA.MeasurementUnitInterface;

namespace WELRORA.FrontEnd
{
/// <summary>
/// Reg03 to Reg06, their bit-field properties, the lookup tables and the register/engineering
/// conversion helpers used here are inherited from ADCFrontEndShared. The VRef property below
/// satisfies IVRefProvider.
/// </summary>
public class ADCFrontEnd : ADCFrontEndShared, IVRefProvider
{
	/// <summary>
	/// Equals short.MaxValue, the largest positive count a signed 16-bit reading can hold.
	/// </summary>
	public const Int32 FETemperatureCountReader_MaxADCount = 32767;

	// [chapter 11]
	public const double VRefFE_theoretical = 4.096; // V

	// [chapter 10]
	private const double adcCountsPerDegree = 16.0; // FE regs 00 times this equals degrees celsius

	public const byte emptyByte = 0xFF;
	public const Int32 sizeFrontEndConfig = 128;

	/// <summary>
	/// While true, every call through the private SetRegisterValue and RetrieveRegisterValue
	/// helpers throws WELRORAApplicationException instead of touching the hardware.
	/// </summary>
	public bool InhibitCommunicationUntilFEHasReadAllEeproms;

	// [chapter 14]

	double _VRefExternal; // V, external voltage reference
	/// <summary>
	/// Chooses the reference by the REN bit (bit 8) of Reg03. When the bit is set it uses
	/// InternalVRef, otherwise the externally supplied value. Toggling that bit therefore changes
	/// every VRef-scaled property below without any of their backing values changing.
	/// </summary>
	public double VRef
	{
		get
		{
			if (Reg03_Bit08_REN)
				return InternalVRef;
			else
				return VRefExternal;
		}
	}
	/// <summary>
	/// Only a real change stores the value and notifies. Because VRef may resolve to this value,
	/// the broadcast also lets the VRef-derived properties refresh.
	/// </summary>
	public double VRefExternal
	{
		get
		{
			return _VRefExternal;
		}
		set
		{
			if (_VRefExternal != value)
			{
				_VRefExternal = value;
				OnPropertyChanged("VRefExternal");
				BroadcastPropertyChangedEventForVRef_and_AllDependents();
			}
		}
	}

    double _VExcExternal; // V, external voltage excitation reference
	public double VExcExternal
	{
		get
		{
			return _VExcExternal;
		}
		set
		{
			if (_VExcExternal != value)
			{
				_VExcExternal = value;
				OnPropertyChanged("VExcExternal");
			}
		}
	}

	/// <summary>
	/// Converts between the dimensionless CoarseOffsetAdjust and volts by scaling with the current
	/// VRef. For example, with VRef 2.5 and CoarseOffsetAdjust 0.01 the getter gives 0.025 V, and
	/// setting 0.025 V stores 0.01 again. A VRef of zero makes the setter divide by zero, which
	/// yields infinity or NaN for doubles.
	/// </summary>
	public double CoarseOffsetAdjustVRef
	{
		get
		{
			return VRef * CoarseOffsetAdjust;
		}
		set
		{
			CoarseOffsetAdjust = value / VRef;
		}

	}
	/// <summary>
	/// Same VRef scaling as CoarseOffsetAdjustVRef: a threshold fraction of 0.95 at VRef 2.5 reads
	/// as 2.375 V.
	/// </summary>
	public double OverScaleThresholdVRef
	{
		get
		{
			return VRef * OverScaleThreshold;
		}
		set
		{
			OverScaleThreshold = value / VRef;
		}

	}

	public double UnderScaleThresholdVRef
	{
		get
		{
			return VRef * UnderScaleThreshold;
		}
		set
		{
			UnderScaleThreshold = value / VRef;
		}

	}


    /// <summary>
    /// Excitation gain in volts is VRef times KRef, so VRef 2.5 and KRef 0.4 give 1.0 V. The setter
    /// divides back by VRef, so it depends on the reference selected at the time of the call.
    /// </summary>
    public double VexcGain
	{
		get
		{
			return VRef * KRef;
		}
		set
		{
			KRef = value / VRef;
		}
	}

	/// <summary>
	/// Overall gain is the product of the three amplifier stages, so 4, 1.5 and 2 give 12.
	/// </summary>
	public double TotalGain
	{
		get
		{
			return FrontEndPGAGain * GainDAC * OutputAmplifierGain;
		}
	}

	/// <summary>
	/// Sum of the reference-driven part and the feedback-driven linearization part. With VexcGain
	/// 1.0 V, VFB 2 V and LinearizationAdjust 0.05, the result is 1.0 + 0.1 = 1.1 V.
	/// </summary>
	public double VExc
	{
		get
		{
			return VexcGain + LinearizationAdjustVfb;
		}
	}

	double _vFB;
	/// <summary>
	/// LinearizationAdjustVfb and VExc are computed from VFB, so both are announced as changed here
	/// too.
	/// </summary>
	public double VFB
	{
		get
		{
			return _vFB;
		}
		set
		{
			if (_vFB != value)
			{
				_vFB = value;
				OnPropertyChanged("VFB");
				OnPropertyChanged("LinearizationAdjustVfb");
				OnPropertyChanged("VExc");
			}
		}
	}


	/// <summary>
	/// The setter divides by VFB, so it must run after VFB holds a nonzero value or
	/// LinearizationAdjust becomes infinite or NaN.
	/// </summary>
	public double LinearizationAdjustVfb
	{
		get
		{
			return VFB * LinearizationAdjust;
		}
		set
		{
			LinearizationAdjust = value / VFB;
		}

	}

	/// <summary>
	/// The steps follow a set order: assign the engineering value, which converts it into the Reg01
	/// shadow using the current VRef, then run the shared sanity check, then push the resulting
	/// register word to the device. Swapping these steps would send a stale word.
	/// </summary>
	internal void UpdateAndCommit_ZeroDACVref(IFrontEndCommunicator frontEndCommunicator, double zeroDACVref)
	{
	    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}({1})", System.Reflection.MethodInfo.GetCurrentMethod().Name, zeroDACVref));

		ZeroDACVref = zeroDACVref;
		sanityCheckValues();
		SetRegisterValue(frontEndCommunicator, FrontEndRegister.Reg01_ZeroDAC, Reg01_ZeroDAC);
		Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "PGA reg 01 has been updated (Zero DAC = {0})", zeroDACVref));
	}

	/// <summary>
	/// Same sequence as UpdateAndCommit_ZeroDACVref, but for the gain DAC word in Reg02.
	/// </summary>
	internal void UpdateAndCommit_GainDAC(IFrontEndCommunicator frontEndCommunicator, double gainDAC)
	{
	    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}({1:F8})", System.Reflection.MethodInfo.GetCurrentMethod().Name, gainDAC));

		GainDAC = gainDAC;
		sanityCheckValues();
		SetRegisterValue(frontEndCommunicator, FrontEndRegister.Reg02_GainDAC, Reg02_GainDAC);
		Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "PGA reg 02 has been updated (Gain DAC = {0})", gainDAC));
	}

	/// <summary>
	/// The output amplifier gain lives in Reg04 together with other fields, so the whole Reg04 word
	/// is rewritten.
	/// </summary>
	internal void UpdateAndCommit_OutputAmplifierGain(IFrontEndCommunicator frontEndCommunicator, double outputAmplifierGain)
	{
	    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}({1})", System.Reflection.MethodInfo.GetCurrentMethod().Name, outputAmplifierGain));

		OutputAmplifierGain = outputAmplifierGain;
		sanityCheckValues();
		SetRegisterValue(frontEndCommunicator, FrontEndRegister.Reg04_GainVosCfg1, Reg04_GainVosCfg1);
		Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "PGA reg 04 has been updated (Output amplifier gain = {0})", outputAmplifierGain));
	}
	/// <summary>
	/// Shares Reg04 with the output amplifier gain. Committing either one writes the current value
	/// of both.
	/// </summary>
	internal void UpdateAndCommit_FrontEndPGAGain(IFrontEndCommunicator frontEndCommunicator, double feGain)
	{
	    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}({1})", System.Reflection.MethodInfo.GetCurrentMethod().Name, feGain));

		FrontEndPGAGain = feGain;
		sanityCheckValues();
		SetRegisterValue(frontEndCommunicator, FrontEndRegister.Reg04_GainVosCfg1, Reg04_GainVosCfg1);
		Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "PGA reg 04 has been updated (Front end pga gain select = {0})", feGain));
	}

	/// <summary>
	/// Built with a factor of 1/16 and zero offset, matching the 16 counts per degree of
	/// adcCountsPerDegree. Because the field is static, every instance shares this converter.
	/// </summary>
	public static ITemperatureConverter temperatureConverterInternalDiode = new TemperatureConverterLinear(1.0 / 16, 0.0, null);

	/// <summary>
	/// Reads and writes the Reg00 shadow through the shared linear converter. Setting the value
	/// only changes the shadow and does not touch the device.
	/// </summary>
	public double InternalTemperatureInCelsiusAssumingInternalDiode
	{
		get { return temperatureConverterInternalDiode.ADCountsToDegreesCelsius(Reg00_ADC_Out); }
		set { Reg00_ADC_Out = temperatureConverterInternalDiode.DegreesCelsiusToADCounts(value); }
	}

	double _temperatureInDegreesCelsius;
	/// <summary>
	/// Holds the last value produced by RetrieveSensorTemperatureInCelsius. It is not derived from
	/// Reg00 on read.
	/// </summary>
	public double TemperatureInDegreesCelsius
	{
		get
		{
			return _temperatureInDegreesCelsius;
		}
		set
		{
			if (_temperatureInDegreesCelsius != value)
			{
				_temperatureInDegreesCelsius = value;
				OnPropertyChanged("TemperatureInDegreesCelsius");
			}
		}
	}

	public UInt16 TemperatureInADCounts
	{
		get
		{
			return Reg00_ADC_Out;
		}
	}

	/// <summary>
	/// Reg01 holds the raw DAC word. This property converts it to volts against the current VRef,
	/// so a change of reference changes the reported voltage for the same word.
	/// </summary>
	public double ZeroDACVref
	{
		get
		{
			return Reg01ToZeroDACVRef(Reg01_ZeroDAC, VRef);
		}
		set
		{
			Reg01_ZeroDAC = ZeroDACVRefToReg01(value, VRef);
		}
	}

	/// <summary>
	/// Raw Reg02 word converted to and from a gain factor by the shared conversion helpers.
	/// </summary>
	public double GainDAC
	{
		get
		{
			return Reg02ToGainDAC(Reg02_GainDAC);
		}
		set
		{
			Reg02_GainDAC = GainDACToReg02(value);
		}
	}

	bool _sensitivityOutOfRange;
	public bool SensitivityOutOfRange
	{
		get { return _sensitivityOutOfRange; }
		set
		{
			if (_sensitivityOutOfRange != value)
			{
				_sensitivityOutOfRange = value;
				OnPropertyChanged("SensitivityOutOfRange");
			}
		}
	}

	bool _offsetOutOfRange;
	public bool OffsetOutOfRange
	{
		get { return _offsetOutOfRange; }
		set
		{
			if (_offsetOutOfRange != value)
			{
				_offsetOutOfRange = value;
				OnPropertyChanged("OffsetOutOfRange");
			}
		}
	}

	bool _temperatureSensorOutOfRange;
	public bool TemperatureSensorOutOfRange
	{
		get { return _temperatureSensorOutOfRange; }
		set
		{
			if (_temperatureSensorOutOfRange != value)
			{
				_temperatureSensorOutOfRange = value;
				OnPropertyChanged("TemperatureSensorOutOfRange");
			}
		}
	}

	/// <summary>
	/// Output register: filled by the read methods, or by the setter of
	/// InternalTemperatureInCelsiusAssumingInternalDiode. It is never written to the device.
	/// </summary>
	public ushort Reg00_ADC_Out
	{
		get
		{ return _reg00_ADC_Out; }

		set
		{
			if (_reg00_ADC_Out != value)
			{
				_reg00_ADC_Out = value;

				OnPropertyChanged("Reg00_ADC_Out");
			}
		}
	}

	ushort _reg00_ADC_Out;

	/// <summary>
	/// Also announces ZeroDACVref, because that property is computed from this word.
	/// </summary>
	public ushort Reg01_ZeroDAC
	{
		get
		{ return _reg01_ZeroDAC; }

		set
		{
			if (_reg01_ZeroDAC != value)
			{
				_reg01_ZeroDAC = value;

				OnPropertyChanged("Reg01_ZeroDAC");
				OnPropertyChanged("ZeroDACVref");
			}
		}
	}
	ushort _reg01_ZeroDAC;

	public ushort Reg02_GainDAC
	{
		get
		{ return _reg02_GainDAC; }

		set
		{
			if (_reg02_GainDAC != value)
			{
				_reg02_GainDAC = value;

				OnPropertyChanged("Reg02_GainDAC");
				OnPropertyChanged("GainDAC");
			}
		}
	}
	ushort _reg02_GainDAC;

	/// <summary>
	/// Whole-word setter. It announces both bit-field views, because any change may touch either of
	/// them.
	/// </summary>
	public ushort Reg07_OutEnblCounter
	{
		get
		{ return _reg07_OutEnblCounter; }

		set
		{
			if (_reg07_OutEnblCounter != value)
			{
				_reg07_OutEnblCounter = value;
				OnPropertyChanged("Reg07_OutEnblCounter");
				OnPropertyChanged("Reg07_Bit11_08_InitialCounterValue");
				OnPropertyChanged("Reg07_Bit07_00_OutputEnableCounter");
			}
		}
	}
	ushort _reg07_OutEnblCounter;

	/// <summary>
	/// Bits 11 to 8 of Reg07. The setter copies only the low four bits of the value into those
	/// positions, leaving bits 15 to 12 and 7 to 0 alone. For example, 0x5 sets bits 10 and 8 and
	/// clears bits 11 and 9. It writes the backing field directly, so it raises the whole-word
	/// notification itself.
	/// </summary>
	public ushort Reg07_Bit11_08_InitialCounterValue
	{
		get
		{ return _reg07_OutEnblCounter.extractBitRange(8, 4); }

		set
		{
			ushort temp = value;
			if (_reg07_OutEnblCounter.extractBitRange(8, 4) != temp)
			{
				_reg07_OutEnblCounter.setBit((temp & 0x8) == 0x8, 11);
				_reg07_OutEnblCounter.setBit((temp & 0x4) == 0x4, 10);
				_reg07_OutEnblCounter.setBit((temp & 0x2) == 0x2, 9);
				_reg07_OutEnblCounter.setBit((temp & 0x1) == 0x1, 8);

				OnPropertyChanged("Reg07_OutEnblCounter");
				OnPropertyChanged("Reg07_Bit11_08_InitialCounterValue");
			}
		}
	}
	/// <summary>
	/// Low byte of Reg07. The setter clears bits 7 to 0 and ORs in the new byte. For example,
	/// 0x0A3C with value 0x7F becomes 0x0A7F, so the upper byte and the initial counter field
	/// survive.
	/// </summary>
	public byte Reg07_Bit07_00_OutputEnableCounter
	{
		get
		{ return (byte)(_reg07_OutEnblCounter & 0xFF); }

		set
		{
			if ((byte)(_reg07_OutEnblCounter & 0xFF) != value)
			{
				_reg07_OutEnblCounter &= 0xFF00;
				_reg07_OutEnblCounter |= value;

				OnPropertyChanged("Reg07_OutEnblCounter");
				OnPropertyChanged("Reg07_Bit07_00_OutputEnableCounter");
			}
		}
	}

	/// <summary>
	/// Alarm status is read-only from outside. Only ReadAllRegisters assigns it, and a change
	/// re-announces each of the nine decoded alarm bits.
	/// </summary>
	public UInt16 Reg08_AlarmStatus_Out
	{
		get
		{ return _reg08_AlarmStatus_Out; }

		private set
		{
			if (_reg08_AlarmStatus_Out != value)
			{
				_reg08_AlarmStatus_Out = value;

				OnPropertyChanged("Reg08_AlarmStatus_Out");
				OnPropertyChanged("Reg08_Bit08_A1SAT_HI");
				OnPropertyChanged("Reg08_Bit07_A1SAT_LO");
				OnPropertyChanged("Reg08_Bit06_A2SAT_HI");
				OnPropertyChanged("Reg08_Bit05_A2SAT_LO");
				OnPropertyChanged("Reg08_Bit04_A3VCM");
				OnPropertyChanged("Reg08_Bit03_INN_HI");
				OnPropertyChanged("Reg08_Bit02_INN_LO");
				OnPropertyChanged("Reg08_Bit01_INP_HI");
				OnPropertyChanged("Reg08_Bit00_INP_LO");
			}
		}
	}
	UInt16 _reg08_AlarmStatus_Out;


	public bool Reg08_Bit08_A1SAT_HI
	{
		get
		{ return _reg08_AlarmStatus_Out.extractBit(8); /* A1SAT_HI DAC Gain level positive/negative threshold detector for VExc */}
	}
	public bool Reg08_Bit07_A1SAT_LO
	{
		get
		{ return _reg08_AlarmStatus_Out.extractBit(7);  /* A1SAT_LO DAC Gain level negative/positive threshold detector for VExc */}
	}

	public bool Reg08_Bit06_A2SAT_HI
	{
		get
		{ return _reg08_AlarmStatus_Out.extractBit(6); /* A2SAT_HI DAC PGA-level positive/negative threshold detector for VFB */}
	}

	public bool Reg08_Bit05_A2SAT_LO
	{
		get
		{ return _reg08_AlarmStatus_Out.extractBit(5);  /* A2SAT_LO DAC PGA-level negative/positive threshold detector for VFB */}
	}

	public bool Reg08_Bit04_A3VCM
	{
		get
		{ return _reg08_AlarmStatus_Out.extractBit(4);  /* A3VCM VFB common mode out of range detector */}
	}

	public bool Reg08_Bit03_INN_HI
	{
		get
		{ return _reg08_AlarmStatus_Out.extractBit(3);   /* INN_HI positive/negative threshold detector for VFB */}
	}

	public bool Reg08_Bit02_INN_LO
	{
		get
		{ return _reg08_AlarmStatus_Out.extractBit(2);   /* INN_LO negative/positive threshold detector for VFB */}
	}
	public bool Reg08_Bit01_INP_HI
	{
		get
		{ return _reg08_AlarmStatus_Out.extractBit(1);   /* INP_HI positive/negative threshold detector for VExc */}
	}
	public bool Reg08_Bit00_INP_LO
	{
		get
		{ return _reg08_AlarmStatus_Out.extractBit(0);  /* INP_LO negative/positive threshold detector for VExc */}
	}




	/// <summary>
	/// Starts with a 2.5 V external reference so that VRef-scaled values are defined before any
	/// device data arrives. The display lists are then built from whichever reference VRef
	/// currently resolves to.
	/// </summary>
	public ADCFrontEnd()
		: base()
	{
		VRefExternal = 2.5; // actual value will be read from DAQ card
		UpdateCollectionsDependOnVRef(VRef);
	}


	// ******************************************************************************
	// *
	// * Method:     public void FromEEprom(
	// * 				ADCFrontEndEeprom eeprom)
	// *
	// * Description: This method initializes the registers from the eeprom
	// * 				object that holds the parsed eeprom data
	// *
	// * 	BASELINE - This code is now controlled in baseline and should not be
	// * 	changed without baseline control.
	// *
	// * Arguments:
	// *   eeprom     - an object of type ADCFrontEndEeprom that contains
	// *                eeprom data parsed into meaningful members
	// *
	// * Return Value: none
	// *
	// * History:      8/1/07
	// *
	// ******************************************************************************
	public void FromEEprom(ADCFrontEndEeprom eeprom)
	{
		// Copies the zero and gain DAC words from the first temperature-coefficient entry only
		// when the table exists, is non-empty and that entry is not null. Otherwise Reg01 and
		// Reg02 keep their current values.
		if (eeprom.TempCoefficientLookupTable != null && eeprom.TempCoefficientLookupTable.Count > 0)
		{
			TempCoefficient temp = eeprom.TempCoefficientLookupTable[0];
			if (temp != null)
			{
				Reg01_ZeroDAC = temp.SlopeFactorZeroDAC;
				Reg02_GainDAC = temp.SlopeFactorGainDAC;
			}
		}
		// Reg03 to Reg06 are copied unconditionally. Nothing in this method calls the
		// communicator, so the device sees these values only after a later write such as
		// WriteAllRegisters.
		Reg03_RefLin = eeprom.Reg03_RefLin;
		Reg04_GainVosCfg1 = eeprom.Reg04_GainVosCfg1;
		Reg05_Cfg2OverUnder = eeprom.Reg05_Cfg2OverUnder;
		Reg06_Cfg3 = eeprom.Reg06_Cfg3;
	}

	/// <summary>
	/// Does the same copying as FromEEprom, but indexes entry 0 directly. The eeprom's table must
	/// therefore be non-null, hold at least one entry, and have a non-null first entry.
	/// </summary>
	public void InitializeFromADCFrontEndEeprom(ADCFrontEndEeprom eeprom)
	{
		Trace.WriteLine(string.Format("{0}({1})", System.Reflection.MethodInfo.GetCurrentMethod().Name, eeprom
		));

		TempCoefficient temperatureCoefficient = eeprom.TempCoefficientLookupTable[0];
		Reg01_ZeroDAC = temperatureCoefficient.SlopeFactorZeroDAC;
		Reg02_GainDAC = temperatureCoefficient.SlopeFactorGainDAC;

		Reg03_RefLin = eeprom.Reg03_RefLin;
		Reg04_GainVosCfg1 = eeprom.Reg04_GainVosCfg1;
		Reg05_Cfg2OverUnder = eeprom.Reg05_Cfg2OverUnder;
		Reg06_Cfg3 = eeprom.Reg06_Cfg3;
	}



	// ******************************************************************************
	// *
	// * Method:     public override string ToString()
	// *
	// * Description: The ToString method for this class provides  a
	// * method for debugging and monitoring
	// *
	// *
	// * Arguments:   
	// *
	// * Return Value: the register values as hexadecimal text
	// *
	// * History:       01/22/07
	// *
	// ******************************************************************************
	public override string ToString()
	{
		// Produces the nine shadows as four-digit hex in register order, for example
		// "Reg00=0x0190; Reg01=0x8000; …", with no separator after Reg08.
		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("Reg00=0x{0:X4}; ", Reg00_ADC_Out);
		sb.AppendFormat("Reg01=0x{0:X4}; ", Reg01_ZeroDAC);
		sb.AppendFormat("Reg02=0x{0:X4}; ", Reg02_GainDAC);
		sb.AppendFormat("Reg03=0x{0:X4}; ", Reg03_RefLin);
		sb.AppendFormat("Reg04=0x{0:X4}; ", Reg04_GainVosCfg1);
		sb.AppendFormat("Reg05=0x{0:X4}; ", Reg05_Cfg2OverUnder);
		sb.AppendFormat("Reg06=0x{0:X4}; ", Reg06_Cfg3);
		sb.AppendFormat("Reg07=0x{0:X4}; ", Reg07_OutEnblCounter);
		sb.AppendFormat("Reg08=0x{0:X4}", Reg08_AlarmStatus_Out);
		return sb.ToString();
	}


	// ******************************************************************************
	// *
	// * Method:    internal int RetrieveVOutInADCounts(IFrontEndCommunicator frontEndCommunicator)
	// *
	// * Description: This method retrieves the load cell output in ADCounts
	// *
	// * Arguments:   frontEndCommunicator - the interface to communicate with the front end.
	// *
	// * Return Value: the loadcell output in ADCounts
	// *
	// * History:       01/22/07
	// *
	// ******************************************************************************
	internal int RetrieveVOutInADCounts(IFrontEndCommunicator frontEndCommunicator)
	{
		// save the current value
		Reg06_Cfg3 = RetrieveRegisterValue(frontEndCommunicator, FrontEndRegister.Reg06_Cfg3);

		// Refreshes the Reg06 shadow from the device before comparing, so the later comparison is
		// against the hardware's actual word and not a possibly stale shadow.
		ushort original_Reg06Value = Reg06_Cfg3;

		// initialize the 'read load cell mode' Reg06 values
		Reg06_Cfg3 = 0;
		Reg06_Bit13_ADC2X = false;
		Reg06_Bit12_ADCS = true;
		Reg06_Bit11_ISEN = false;
		Reg06_Bit10_CEN = false;

		Reg06_Bit09_InternalTemperatureMode = false;
		Reg06_Bit08_TempAdcInternalReferenceEnable = false;
		Reg06_Bit07_06_TempADCReference = EnTempADCReference.Vref;
		Reg06_Bit05_04_TempADCInputMuxSelect = EnTempADCInputMuxSelect.plusVout_minGNDa;
		Reg06_Bit03_02_TempADCPGAGainSelect = 0x01;
		Reg06_Bit01_00_TempADCResolutionSelect = EnTempADCResolutionSelect.IF_TEN_TRUE_THEN_RESOLUTION_12_bits_else_15_bits;

		// if it's different, write it
		if (original_Reg06Value != Reg06_Cfg3)
			SetRegisterValue(frontEndCommunicator, FrontEndRegister.Reg06_Cfg3, Reg06_Cfg3);

		// initialize the output enable counter register
		Reg07_OutEnblCounter = 00;
		SetRegisterValue(frontEndCommunicator, FrontEndRegister.Reg07_OutEnblCounter, Reg07_OutEnblCounter);

		// read the ADC count
		Reg00_ADC_Out = RetrieveRegisterValue(frontEndCommunicator, FrontEndRegister.Reg00_ADC_Out);

		// The 16-bit ADC word is widened to int for the caller.
		return Reg00_ADC_Out;
	}



	// ******************************************************************************
	// *
	// * Method:    internal double RetrieveSensorTemperatureInCelsius(IFrontEndCommunicator frontEndCommunicator)
	// *
	// * Description: This method retrieves the load cell temperature in degrees Celsius
	// *
	// * Arguments:   frontEndCommunicator - the interface to communicate with the front end.
	// *
	// * Return Value: the temperature in degrees Celsius
	// *
	// * History:       01/22/07
	// *
	// ******************************************************************************
	internal double RetrieveSensorTemperatureInCelsius(IFrontEndCommunicator frontEndCommunicator)
	{
		// read the ADC count
		Reg00_ADC_Out = frontEndCommunicator.RetrieveRegisterValue(0);

		// The conversion from counts to degrees is delegated to the communicator. The result is
		// stored so bindings see it.
		TemperatureInDegreesCelsius =
			frontEndCommunicator.RetrieveSensorTemperatureInCelsius(Reg00_ADC_Out);

		// Anything outside 0 to 40 °C sets the flag. For example, 41.2 °C sets
		// TemperatureSensorOutOfRange, but the reading is still stored and returned. A reading
		// inside the range leaves the flag unchanged.
		if (TemperatureInDegreesCelsius < 0.0 || TemperatureInDegreesCelsius > 40.0)
			TemperatureSensorOutOfRange = true;

		return TemperatureInDegreesCelsius;
	}


	// ******************************************************************************
	// *
	// * Method:    internal void WriteAllRegisters(IFrontEndCommunicator frontEndCommunicator)
	// *
	// * Description: This method sets the settings for all writable registers on the front end. 
	// *
	// * Arguments:   frontEndCommunicator - the interface to communicate with the front end.
	// *
	// * Return Value: none
	// *
	// * History:       01/22/07
	// *
	// ******************************************************************************
	internal void WriteAllRegisters(IFrontEndCommunicator frontEndCommunicator)
	{
		Utils45.LogFunctionCall(this);

		// The sanity check runs before any write, so every register goes out after the shared
		// validation.
		sanityCheckValues();

		// Holding the communicator's sync object keeps the seven writes from interleaving with
		// other code that locks the same object.
		lock (frontEndCommunicator.syncObjectFECommunication)
		{
			// Only the writable registers 01 to 07 are sent. Reg00 and Reg08 are outputs and are
			// only ever read.
			SetRegisterValue(frontEndCommunicator, FrontEndRegister.Reg01_ZeroDAC, Reg01_ZeroDAC);
			SetRegisterValue(frontEndCommunicator, FrontEndRegister.Reg02_GainDAC, Reg02_GainDAC);
			SetRegisterValue(frontEndCommunicator, FrontEndRegister.Reg03_RefLin, Reg03_RefLin);
			SetRegisterValue(frontEndCommunicator, FrontEndRegister.Reg04_GainVosCfg1, Reg04_GainVosCfg1);
			SetRegisterValue(frontEndCommunicator, FrontEndRegister.Reg05_Cfg2OverUnder, Reg05_Cfg2OverUnder);
			SetRegisterValue(frontEndCommunicator, FrontEndRegister.Reg06_Cfg3, Reg06_Cfg3);
			SetRegisterValue(frontEndCommunicator, FrontEndRegister.Reg07_OutEnblCounter, Reg07_OutEnblCounter);
		}
		Utils.ReportProgress(string.Format("PGA registers have been written"));
	}


	// ******************************************************************************
	// *
	// * Method:     internal void ReadAllRegisters(IFrontEndCommunicator frontEndCommunicator)
	// *
	// * Description: This method retrieves the settings for all read/write and readonly
	// *   registers on the front end.
	// *
	// * Arguments:   frontEndCommunicator
	// *
	// * Return Value: none
	// *
	// * History:       01/22/07
	// *
	// ******************************************************************************
	internal void ReadAllRegisters(IFrontEndCommunicator frontEndCommunicator)
	{
		Utils45.LogFunctionCall(this);

		// Each value is assigned through its property, so bindings and dependent properties are
		// notified as the shadows refresh.
		Reg00_ADC_Out = RetrieveRegisterValue(frontEndCommunicator, FrontEndRegister.Reg00_ADC_Out);
		Reg01_ZeroDAC = RetrieveRegisterValue(frontEndCommunicator, FrontEndRegister.Reg01_ZeroDAC);
		Reg02_GainDAC = RetrieveRegisterValue(frontEndCommunicator, FrontEndRegister.Reg02_GainDAC);
		Reg03_RefLin = RetrieveRegisterValue(frontEndCommunicator, FrontEndRegister.Reg03_RefLin);

		Reg04_GainVosCfg1 = RetrieveRegisterValue(frontEndCommunicator, FrontEndRegister.Reg04_GainVosCfg1);
		Reg05_Cfg2OverUnder = RetrieveRegisterValue(frontEndCommunicator, FrontEndRegister.Reg05_Cfg2OverUnder);
		Reg06_Cfg3 = RetrieveRegisterValue(frontEndCommunicator, FrontEndRegister.Reg06_Cfg3);
		Reg07_OutEnblCounter = RetrieveRegisterValue(frontEndCommunicator, FrontEndRegister.Reg07_OutEnblCounter);

		Reg08_AlarmStatus_Out = RetrieveRegisterValue(frontEndCommunicator, FrontEndRegister.Reg08_AlarmStatus_Out);

		try
		{
			// Sometimes the value read back here is completely bogus so we handle it
			if (Reg06_Bit10_CEN)
			{
				var adcCount = Reg00_ADC_Out;
				frontEndCommunicator.RetrieveSensorTemperatureInCelsius(adcCount);
			}
		}
		catch (BogusTemperatureMeasurementException ex)
		{
			// A bogus reading is reported as an expected exception and does not abort the read.
			// The shadows already read stay in place.
			Utils.HandleExpectedException(ex, false);
		}

		// Logs all register shadows in hex after every full read.
		Trace.WriteLine(this.ToString());
	}

	/// <summary>
	/// Calls to this method are removed by the compiler unless DEBUG is defined.
	/// </summary>
	[Conditional("DEBUG")]
	internal void DisplayValues()
	{

	}

	/// <summary>
	/// Central write path. It throws while InhibitCommunicationUntilFEHasReadAllEeproms is set,
	/// then passes the register enum as a byte address.
	/// </summary>
	void SetRegisterValue(IFrontEndCommunicator frontEndCommunicator, FrontEndRegister register, ushort value)
	{
		if (InhibitCommunicationUntilFEHasReadAllEeproms)
			throw new WELRORAApplicationException(string.Format( "Attempt to set register {0} while it is still recovering from updating eeproms", register));
		
		frontEndCommunicator.SetRegisterValue((byte)register, value);
	}

	/// <summary>
	/// Central read path. It has the same inhibit check as SetRegisterValue and passes the register
	/// enum as an int address.
	/// </summary>
	ushort RetrieveRegisterValue(IFrontEndCommunicator frontEndCommunicator, FrontEndRegister register)
	{
		if (InhibitCommunicationUntilFEHasReadAllEeproms)
			throw new WELRORAApplicationException(string.Format("Attempt to read register {0} while it is still recovering from updating eeproms", register));
		
		return frontEndCommunicator.RetrieveRegisterValue((int)register);
	}


	/// <summary>
	/// Each of these list properties notifies only when the collection reference itself changes.
	/// Value updates replace items inside the existing collection, and ObservableCollection raises
	/// its own change events for those.
	/// </summary>
	public ObservableCollection<string> CoarseOffsetValuesDependingOnVRef
	{
		get { return _coarseOffsetValuesDependingOnVRef; }
		set
		{
			if (_coarseOffsetValuesDependingOnVRef != value)
			{
				_coarseOffsetValuesDependingOnVRef = value;
				OnPropertyChanged("CoarseOffsetValuesDependingOnVRef");
			}

		}

	}
	ObservableCollection<string> _coarseOffsetValuesDependingOnVRef;

	public ObservableCollection<string> OverScaleThresholdValuesDependingOnVRef
	{
		get { return _overScaleThresholdValuesDependingOnVRef; }
		set
		{
			if (_overScaleThresholdValuesDependingOnVRef != value)
			{
				_overScaleThresholdValuesDependingOnVRef = value;
				OnPropertyChanged("OverScaleThresholdValuesDependingOnVRef");
			}

		}

	}
	ObservableCollection<string> _overScaleThresholdValuesDependingOnVRef;

	public ObservableCollection<string> UnderScaleThresholdValuesDependingOnVRef
	{
		get { return _underScaleThresholdValuesDependingOnVRef; }
		set
		{
			if (_underScaleThresholdValuesDependingOnVRef != value)
			{
				_underScaleThresholdValuesDependingOnVRef = value;
				OnPropertyChanged("UnderScaleThresholdValuesDependingOnVRef");
			}

		}

	}
	ObservableCollection<string> _underScaleThresholdValuesDependingOnVRef;


	/// <summary>
	/// The list is allocated once with twice the lookup table's length. The first half holds
	/// negative values in reverse table order, and the second half holds positive values in forward
	/// order. Each value is entry × CoarseOffsetMultiplier × VRef × 1000, formatted to two decimals
	/// in the current culture. For example, table {1, 2}, multiplier 0.002 and VRef 2.5 give
	/// "-10.00", "-5.00", "5.00", "10.00".
	/// </summary>
	void updateCoarseOffsetValuesDependingOnVRef (double VRef)
	{
		int[] _coarseOffsetAdjustLookupTable = Reg04_CoarseOffsetAdjustLookupTable;

		// The empty placeholders fix the list's size, so later updates can assign by index instead
		// of clearing the list and re-adding items.
		if (this.CoarseOffsetValuesDependingOnVRef == null) 
		{
			this.CoarseOffsetValuesDependingOnVRef = new ObservableCollection<string>();

			for (int i = _coarseOffsetAdjustLookupTable.Length - 1; i >= 0; --i)
			{
				this.CoarseOffsetValuesDependingOnVRef.Add(""); 
			}

			for (int i = 0; i < _coarseOffsetAdjustLookupTable.Length; ++i)
			{
				this.CoarseOffsetValuesDependingOnVRef.Add(""); 
			}
		}

		ObservableCollection<string> coarseOffsetValuesDependingOnVRef
			= this.CoarseOffsetValuesDependingOnVRef;

		int count = 0;

		for (int i = _coarseOffsetAdjustLookupTable.Length - 1; i >= 0; --i)
		{
			coarseOffsetValuesDependingOnVRef[count++] 
				= (_coarseOffsetAdjustLookupTable[i] * CoarseOffsetMultiplier * VRef * 1000 * -1).ToString("F2"); 
		}

		for (int i = 0; i < _coarseOffsetAdjustLookupTable.Length; ++i)
		{
			coarseOffsetValuesDependingOnVRef[count++] 
				= (_coarseOffsetAdjustLookupTable[i] * CoarseOffsetMultiplier * VRef * 1000).ToString("F2"); 
		}
	}


	/// <summary>
	/// Each threshold fraction is scaled by VRef and shown with six decimals. For example, 0.95 at
	/// VRef 2.5 becomes "2.375000". The list is sized once on first use and then overwritten in
	/// place.
	/// </summary>
	void UpdateOverScaleThresholdValuesDependingOnVRef(double VRef)
	{
		double[] overScaleThresholds = OverScaleThresholds;

		if (this.OverScaleThresholdValuesDependingOnVRef == null)
		{
			this.OverScaleThresholdValuesDependingOnVRef = new ObservableCollection<string>();

			for (int i = 0; i < overScaleThresholds.Length; ++i)
			{
				this.OverScaleThresholdValuesDependingOnVRef.Add("");
			}
		}

		ObservableCollection<string> overScaleThresholdValuesDependingOnVRef
			= this.OverScaleThresholdValuesDependingOnVRef;

		for (int i = 0; i < overScaleThresholds.Length; ++i)
		{
			overScaleThresholdValuesDependingOnVRef[i]
				= (overScaleThresholds[i] * VRef).ToString("F6");
		}
	}


	/// <summary>
	/// Same scheme as the overscale list, applied to UnderScaleThresholds.
	/// </summary>
	void UpdateUnderScaleThresholdValuesDependingOnVRef(double VRef)
	{
		double[] underScaleThresholds = UnderScaleThresholds;

		if (this.UnderScaleThresholdValuesDependingOnVRef == null)
		{
			this.UnderScaleThresholdValuesDependingOnVRef = new ObservableCollection<string>();

			for (int i = 0; i < underScaleThresholds.Length; ++i)
			{
				this.UnderScaleThresholdValuesDependingOnVRef.Add("");
			}
		}

		ObservableCollection<string> underScaleThresholdValuesDependingOnVRef
			= this.UnderScaleThresholdValuesDependingOnVRef;

		for (int i = 0; i < underScaleThresholds.Length; ++i)
		{
			underScaleThresholdValuesDependingOnVRef[i]
				= (underScaleThresholds[i] * VRef).ToString("F6");
		}
	}





	/// <summary>
	/// The VRef parameter hides the property of the same name. All three lists are rebuilt from the
	/// value passed in, not from whatever the property currently returns.
	/// </summary>
	void UpdateCollectionsDependOnVRef(double VRef)
	{
		Trace.WriteLine
		(
			string.Format
			(
				CultureInfo.InvariantCulture
				, "{0}(vRef = {1})"
				, System.Reflection.MethodInfo.GetCurrentMethod().Name
				, VRef
			)
		);

		updateCoarseOffsetValuesDependingOnVRef(VRef);
		UpdateOverScaleThresholdValuesDependingOnVRef(VRef);
		UpdateUnderScaleThresholdValuesDependingOnVRef(VRef);
	}




	/// <summary>
	/// Builds one group box per register from Reg03 to Reg07. Each holds a bit-labelled register
	/// control whose word is two-way bound to the matching shadow property, so edits in the control
	/// write back into the register and property changes refresh the control. The header number is
	/// 3 + i, so it shows "Register 3" to "Register 7".
	/// </summary>
	public UIElement GetRegisterControl()
	{
		List<UserControlRegister> userControlRegisters = GetUserControlRegisters();

		StackPanel stackPanel = new StackPanel();

		for (int i = 0; i < userControlRegisters.Count; ++i)
		{
			UserControlRegister userControlRegister = userControlRegisters[i];

			string propertyPath = IndexToPropertyPath(i);

			Binding binding = new Binding()
			{
				Path = new PropertyPath(propertyPath),
				Source = this,
			};
			binding.Mode = BindingMode.TwoWay;

			userControlRegister.SetBinding(UserControlRegister.WordProperty, binding);

			GroupBox groupBox = new GroupBox()
			{
				Header = string.Format("Register {0}", (3 + i)),
			};

			groupBox.Content = userControlRegister;

			stackPanel.Children.Add(groupBox);
		}

		return stackPanel;
	}

	/// <summary>
	/// Each list gives sixteen labels from bit 15 down to bit 0. For example, in the Reg06 list
	/// ADC2X sits third, which is bit 13. The list order must match the cases in
	/// IndexToPropertyPath.
	/// </summary>
	static List<UserControlRegister> GetUserControlRegisters() 
	{
		List<UserControlRegister> userControlRegisters = new List<UserControlRegister>();

		userControlRegisters.Add(new UserControlRegister(new string[]{
					"RFB", "RFB", "RFB", "RFB", 
					"EXS", "EXEN", "RS", "REN", 
					"RFB", "RFB", "RFB", "OS4", 
					"OS3", "OS2", "OS1", "OS0"}));

		userControlRegisters.Add(new UserControlRegister(new string[]{
					"OWD", "GO2", "GO1", "GO0", 
					"GI3", "GI2", "GI1", "GI0", 
					"LD7", "LD6", "LD5", "LD4", 
					"LD3", "LD2", "LD1", "LD0"}));

		userControlRegisters.Add(new UserControlRegister(new string[]{
					"RFB", "RFB", "CLK_CFG1", "CLK_CFG0", 
					"EXTEN", "INTEN", "EXTPOL", "INTPOL", 
					"RFB", "OUEN", "HL2", "HL1", 
					"HL0", "LL2", "LL1", "LL0"}));

		userControlRegisters.Add(new UserControlRegister(new string[]{
					"RFB", "RFB", "ADC2X", "ADCS", 
					"ISEN", "CEN", "TEN", "AREN", 
					"RV1", "RV0", "M1", "M0", 
					"G1", "G0", "R1", "R0"}));

		userControlRegisters.Add(new UserControlRegister(new string[]{
					"RFB", "RFB", "RFB", "RFB", 
					"DLY3", "DLY2", "DLY1", "DLY0", 
					"OEN7", "OEN6", "OEN5", "OEN4", 
					"OEN3", "OEN2", "OEN1", "OEN0"}));
		
		return userControlRegisters;
	}


	/// <summary>
	/// Maps a panel index to the bound property name. Indexes 0 to 4 cover Reg03 to Reg07, and any
	/// other index falls back to Reg03_RefLin.
	/// </summary>
	static string IndexToPropertyPath(int i)
	{
		string propertyPath;
		switch (i)
		{
		case 0: propertyPath = "Reg03_RefLin"; break;
		case 1: propertyPath = "Reg04_GainVosCfg1"; break;
		case 2: propertyPath = "Reg05_Cfg2OverUnder"; break;
		case 3: propertyPath = "Reg06_Cfg3"; break;
		case 4: propertyPath = "Reg07_OutEnblCounter"; break;
		default: propertyPath = "Reg03_RefLin"; break;
		}

		return propertyPath;
	}


}
}
