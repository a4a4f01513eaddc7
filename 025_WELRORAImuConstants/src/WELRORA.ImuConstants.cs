#pragma warning disable 1591

using System;

namespace WELRORA.ImuConstants
{
  /// <summary>
  /// Value 0 is the default of an uninitialised DebugOutType, so such a field holds the unknown
  /// member.
  /// </summary>
  public enum DebugOutType : byte
  {
    EN_DEBUGOUT_TYPE_UNKNOWN = 0,
    
    EN_DEBUGOUT_TYPE_PIDPOSITION = 1,
    
    EN_DEBUGOUT_TYPE_PIDSPRINGFORCE = 2,
  }

  /// <summary>
  /// Members are out of numeric order and the values leave gaps such as 22 and 32. A new member
  /// must not repeat an existing value, or two names would share one code.
  /// </summary>
  public enum ImuCommands : byte
  {
    IMUCMD_STOPCLEAR = 1,
    
    IMUCMD_READIMUSTATUS = 23,
    
    IMUCMD_POSITIONSAMPLERATEDIV = 10,
    
    IMUCMD_FORCESAMPLERATE = 11,
    
    IMUCMD_PENDLEPGAIN = 24,
    
    IMUCMD_PENDLEIGAIN = 25,
    
    IMUCMD_PENDLEDGAIN = 26,
    
    IMUCMD_SPRINGPGAIN = 27,
    
    IMUCMD_SPRINGIGAIN = 28,
    
    IMUCMD_SPRINGDGAIN = 29,
    
    IMUCMD_ENCODERTOOHIGHVALUE = 30,
    
    IMUCMD_ENCODERTOOLOWVALUE = 31,
    
    IMUCMD_PENDLEPOSITION = 5,
    
    IMUCMD_TRIGGERPOSITION = 6,
    
    IMUCMD_SPRINGFORCE = 7,
    
    IMUCMD_BRAKEPOSITION = 33,
    
    IMUCMD_BRAKE = 34,
    
    IMUCMD_SAMPLECURRENTVALUES = 12,
    
    IMUCMD_READPOSITIONSIN = 14,
    
    IMUCMD_READPOSITIONCOS = 15,
    
    IMUCMD_READPOSITIONCOARSE = 16,
    
    IMUCMD_READIMPACTFORCE = 17,
    
    IMUCMD_PENDLEMOTOR = 3,
    
    IMUCMD_SPRINGMOTOR = 4,
    
    IMUCMD_CLEAR_HOMELATCH = 35,
    
    IMUCMD_CLEAR_FIRSTTIMEPOWERON = 36,
    
    IMUCMD_ARMMEASUREMENT = 8,
    
    IMUCMD_CLUTCH = 2,
    
    IMUCMD_READ_MEASUREMENTSTATUS = 9,
    
    IMUCMD_READ_NUMBEROFSAMPLES = 13,
    
    IMUCMD_READ_POSITIONSINSAMPLE = 18,
    
    IMUCMD_READ_POSITIONCOSSAMPLE = 19,
    
    IMUCMD_READ_POSITIONCOARSESAMPLE = 20,
    
    IMUCMD_READ_IMPACTFORCESAMPLE = 21,
    
    IMUCMD_READ_32POSITIONSINSAMPLES = 100,
    
    IMUCMD_READ_32POSITIONCOSSAMPLES = 101,
    
    IMUCMD_READ_32POSITIONCOARSESAMPLES = 102,
    
    IMUCMD_READ_32IMPACTFORCESAMPLES = 103,
    
    IMUCMD_V11_READ_TOOLPROPERTIES = 110,
    
    IMUCMD_V11_WRITE_TOOLPROPERTIES = 111,
    
    IMUCMD_V11_TOOLMOUNTED = 112,
    
    IMUCMD_V11_READ_TOOL2PROPERTIES = 120,
    
    IMUCMD_V11_WRITE_TOOL2PROPERTIES = 121,
    
    IMUCMD_V11_TOOL2MOUNTED = 122,
    
    IMUCMD_V11_ENTERFLASHMODE = 150,
    
    IMUCMD_TUNEPOTMETER = 60,
    
    IMUCMD_SPRINGFORCEOFFSETUP = 61,
    
    IMUCMD_SPRINGFORCEOFFSETDOWN = 62,
    
    IMUCMD_SPRINGFORCEOFFSETSET = 63,
    
    IMUCMD_V11_DEBUGOUT = 64,
    
    IMUCMD_READSPRINGFORCE = 65,
  }

  /// <summary>
  /// Each member is a distinct bit and all eight bits of the byte are used, so
  /// FLAG_CLEARFORCESAMPLES | FLAG_STOPMEASUREMENT gives 1 | 64 = 65.
  /// </summary>
  [Flags]
  public enum ImuCommandsStopClearFlags : byte
  {
    FLAG_CLEARFORCESAMPLES = 1,
    
    FLAG_CLEARPOSITIONSINSAMPLES = 2,
    
    FLAG_CLEARPOSITIONCOSSAMPLES = 4,
    
    FLAG_CLEARPOSITIONCOARSESAMPLES = 8,
    
    FLAG_NULLPOSITIONCOARSE = 16,
    
    FLAG_RESETMAXVELOCITY = 32,
    
    FLAG_STOPMEASUREMENT = 64,
    
    FLAG_STOPCLEARNOTUSED = 128,
  }

  /// <summary>
  /// Bits come in full/empty pairs for four buffers. For example, 2 | 8 | 32 | 128 = 170 sets every
  /// empty bit and no full bit.
  /// </summary>
  [Flags]
  public enum ImuMeasurementStatus : byte
  {
    FLAG_FORCESAMPLESFULL = 1,
    
    FLAG_FORCESAMPLESEMPTY = 2,
    
    FLAG_POSITIONSINFULL = 4,
    
    FLAG_POSITIONSINEMPTY = 8,
    
    FLAG_POSITIONCOSFULL = 16,
    
    FLAG_POSITIONCOSEMPTY = 32,
    
    FLAG_POSITIONCOARSEFULL = 64,
    
    FLAG_POSITIONCOARSEEMPTY = 128,
  }

  /// <summary>
  /// The members are the selector codes 0 and 1, not the divisors themselves: EN_SAMPLERATEDIV8
  /// casts to 1, not 8.
  /// </summary>
  public enum ImuSamplerateDiv : byte
  {
    EN_SAMPLERATEDIV4 = 0,
    
    EN_SAMPLERATEDIV8 = 1,
  }

  /// <summary>
  /// Backed by int because the 17 bits reach 65536 (bit 16), which exceeds ushort's maximum of
  /// 65535.
  /// </summary>
  [Flags]
  public enum ImuStatusFlags : int
  {
    FLAG_WATCHDOGTIMEOUT = 1,
    
    FLAG_COREVOLTAGE = 2,
    
    FLAG_AUXVOLTAGE = 4,
    
    FLAG_ANALOGVOLTAGE = 8,
    
    FLAG_MOTORVOLTAGE = 16,
    
    FLAG_RAMTEST = 32,
    
    FLAG_POTMETERNOTACCESSIBLE = 64,
    
    FLAG_PENDLENOTACCESSIBLE = 128,
    
    FLAG_FORCESENSOROFFSETMAX = 256,
    
    FLAG_BUCKLDOREADERROR = 512,
    
    FLAG_POSITIONINGREADY = 1024,
    
    FLAG_PENDLEMOTORENABLED = 2048,
    
    FLAG_SPRINGMOTORENABLED = 4096,
    
    FLAG_CLUTCHENABLED = 8192,
    
    FLAG_HOMELATCH = 16384,
    
    FLAG_FIRSTTIMEPOWERON = 32768,
    
    FLAG_SPRINGFORCEREADY = 65536,
  }
}
namespace WELRORA.UsbDeviceConstants
{
  /// <summary>
  /// Commands used by bootloader and applications on the USB microcontroller
  /// </summary>
  public enum UsbDeviceCommands : byte
  {
    /// <summary>
    /// Neither 200–205 nor 22 appears in ImuCommands, so none of these codes shares a number with
    /// an IMU command.
    /// </summary>
    CMD_GENERIC_RUNBOOTLOADER = 200,
    
    CMD_GENERIC_RESET = 201,
    
    CMD_GENERIC_DEBUGOUT = 202,
    
    CMD_GENERIC_READ_EEPROM = 203,
    
    CMD_GENERIC_WRITE_EEPROM = 204,
    
    CMD_GENERIC_CHECK_EEPROM = 205,
    
    CMD_GENERIC_READREVISION = 22,
  }
}
