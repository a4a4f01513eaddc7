namespace WELRORA.CondorDevices
{
	using System;
	using System.Linq;

	public enum AxisType : ushort
	{
		PK243M = 1
	}

	public enum InterfaceType : ushort
	{
		MegabondAnalogCentronics = 1,
		CondorBusDigitalCentronics = 2,
		Usb = 3
	}

	/// <summary>
	/// Default bus node addresses. 0xff addresses every node at once.
	/// </summary>
	public enum EnDefaultNodeAddresses : byte
	{
		Gateway = 0x00,
		Joystick = 0x20,
		DualStageXY = 0x30,
		DualStageZP = 0x31,
		DualStageT = 0x32,
		ADC = 0x50,
		Head = 0x60,
		BusIO = 0x80,
		BroadcastToAll = 0xff
	}

	public enum V3xMUType : byte
	{
		UNDEFINED = 0x00,
		MU = 0x01,
		RMU = 0x02,
		PMU = 0x03,
		SMU = 0x04,
		LMU = 0x05,
		TMU = 0x06,
		RMUML = 0x07,
		NMU = 0x08,
		IMU = 0x09
	}

	/// <summary>
	/// Each position is a single bit: 1, 2, 4 or 8.
	/// </summary>
	public enum EnParkPosition : byte
	{
		DontCare = 0x00,
		Position1_of_1_2_4_8 = 0x1,
		Position2_of_1_2_4_8 = 0x2,
		Position4_of_1_2_4_8 = 0x4,
		Position8_of_1_2_4_8 = 0x8
	}

	public enum EnAxisType
	{
		Rotational = 0,
		Linear = 1
	}

	/// <summary>
	/// None (-1) is kept separate from Idle (0).
	/// </summary>
	public enum EnSolenoidState : int
	{
		None = -1,
		Idle = 0,
		RotatingCounterClockwise = 1,
		RotatingClockwise = 2
	}
	#region added from ADC part in Command_and_Status_Core.h and Timing_and_CalibrationLib.h

	/// <summary>
	/// Chip Specific Clock Frequency selection definitions
	/// 'ADCT_CLK_FS_020'	//ADC TIMING CLOCK AT 20KHZ SAMPLING
	/// 'ADCT_CLK_FS_025'	//ADC TIMING CLOCK AT 25KHZ SAMPLING
	/// 'ADCT_CLK_FS_100'	//ADC TIMING CLOCK AT 100KHZ SAMPLING 
	/// 'ADCT_CLK_FS_200'	//ADC TIMING CLOCK AT 200KHZ SAMPLING
	/// 'ADCT_CLK_FS_050'	//ADC TIMING CLOCK AT 50KHZ SAMPLING
	/// 'ADCT_CLK_FS_060'	//ADC TIMING CLOCK AT 60KHZ SAMPLING
	/// 'ADCT_CLK_FS_250'	//ADC TIMING CLOCK AT 250KHZ SAMPLING
	/// 'ADCT_CLK_FS_500'	//ADC TIMING CLOCK AT 500KHZ SAMPLING
	/// </summary>
	public enum EnChipSpecificClockFrequencyValue : byte
	{
		/// <summary>
		/// Codes do not follow frequency order. For example, 0x04 is 50 kHz and 0x02 is 100 kHz.
		/// </summary>
		ADCT_CLK_FS_020 = 0x00,
		ADCT_CLK_FS_025 = 0x01,
		ADCT_CLK_FS_100 = 0x02,
		ADCT_CLK_FS_200 = 0x03,
		ADCT_CLK_FS_050 = 0x04,
		ADCT_CLK_FS_060 = 0x05,
		ADCT_CLK_FS_250 = 0x06,
		ADCT_CLK_FS_500 = 0x07,
	}

	/// <summary>
	/// Chip mode uses bits 6 and 7. Normal mode is zero, so a HasFlag test for it is always true.
	/// </summary>
	[Flags]
	public enum enSetupRegisterChipMode : byte
	{
		ADCT_SET_MODE_NORMAL_MODE = 0x00,
		ADCT_SET_MODE_SELF_CALIBRATION = 0x40,
		ADCT_SET_MODE_ZERO_SCALE_SYSTEM_CALIBRATION = 0x80,
	}

	/// <summary>
	/// Gain sits in bits 3 to 5 as log2(gain) &lt;&lt; 3. For example, gain 8 gives 3 &lt;&lt; 3 =
	/// 0x18, and gain 128 gives 7 &lt;&lt; 3 = 0x38.
	/// </summary>
	public enum enSetupRegisterGainValue : byte
	{
		ADCT_SET_GAIN_001 = 0x00,
		ADCT_SET_GAIN_002 = 0x08,
		ADCT_SET_GAIN_004 = 0x10,
		ADCT_SET_GAIN_008 = 0x18,
		ADCT_SET_GAIN_016 = 0x20,
		ADCT_SET_GAIN_032 = 0x28,
		ADCT_SET_GAIN_064 = 0x30, 
		ADCT_SET_GAIN_128 = 0x38
	}

	/// <summary>
	/// Buffer is bit 1 and unipolar is bit 2. These do not overlap the gain, mode or FSYNC bits.
	/// </summary>
	[Flags]
	public enum enSetupRegisterBufferSetting : byte
	{
		ADCT_SET_NONE = 0x00,
		ADCT_SET_BUFFER = 0x02,
		ADCT_SET_UNIPOLAR = 0x04
	}

	/// <summary>
	/// FSYNC is bit 0, the lowest bit of the setup byte.
	/// </summary>
	[Flags]
	public enum enSetupRegisterFSyncSetting : byte
	{
		ADCT_SET_NONE = 0x00,
		ADCT_SET_FSYNC = 0x01
	}

	#endregion//from ADC part in Command_and_Status_Core.h and Timing_and_CalibrationLib.h
}
