/*
 * Defines the numbers and byte layouts that the tester side and the firmware exchange: message
 * size limits, a converter between values and bytes, an exception for unreadable strings, and
 * enums for command groups, per-group command and event codes, error codes and device settings.
 * TesterBitConverter turns 16- and 32-bit integers into bytes through BitConverterBigEndian, while
 * bool, float and double go through BitConverter. Strings and dates become UTF-8 bytes preceded by
 * a two-byte length. The readers for strings and dates take the offset by ref and move it past
 * what they consumed, so repeated calls walk through one packet in order. Most enums fix their
 * underlying type, and many fix their values explicitly; where a value is implicit, adding a
 * member in the middle renumbers every later member.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using WELRORA.UtilsManaged;
using WELRORA.NuGet.BinaryUtilities;

namespace WELRORA.TesterInterface
{
    /// <summary>
    /// Byte limits for the two message kinds, 64 for control messages and 4096 for bulk messages.
    /// </summary>
    public class SigmaConstants 
    {
        public const int MaxNrOfBytesInControlMessage = 64;
        public const int MaxNrOfBytesInBulkMessage = 4096;
    }

    [Serializable]
    [FirmwareInterfacePassThrough()]
    public class DetailedPositionInformation
    {
        /// <summary>
        /// Being static, this belongs to the type rather than to each record, so serializing an
        /// instance does not include it.
        /// </summary>
        public static readonly int MaxArraySize = 10000; 
        public Int16 sinus;
        public Int16 cosinus;
        public double angle;
    }

    public static class InterfaceCoreHelper 
    {
        /// <summary>
        /// Enum interpolation prints the member name, or the bare number when no member has that
        /// value, while the byte prints in decimal. For example, (commandGroups.Motion, 0x0C) gives
        /// "commandGroup = Motion, commandByte = 12".
        /// </summary>
        public static string commandByte2a(commandGroups commandGroup, byte commandByte) {
            return $"commandGroup = {commandGroup}, commandByte = {commandByte}";
        }
    }

    /// <summary>
    /// Thrown by TesterBitConverter.ToString when a packet is too short for a length-prefixed
    /// string. It has the usual four constructors, and the protected one lets a [Serializable]
    /// exception be rebuilt during deserialization.
    /// </summary>
    [Serializable()]
    public class BitconverterParseStringException : WELRORAApplicationException
    {
        public BitconverterParseStringException() { }
        public BitconverterParseStringException(string message) : base(message) { }
        public BitconverterParseStringException(string message, Exception inner) : base(message, inner) { }
        protected BitconverterParseStringException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Encodes and decodes the values carried in packets. Fixed-size readers take the offset by
    /// value and leave advancing it to the caller. The string and date readers advance the offset
    /// themselves.
    /// </summary>
    public static class TesterBitConverter {
        /// <summary>
        /// BitConverter writes a bool as one byte, and ToBoolean reads any nonzero byte as true.
        /// </summary>
        public static Byte[] GetBytes(bool value)         { return BitConverter.GetBytes(value); }
        public static bool ToBoolean(Byte[] data, int i)  { return BitConverter.ToBoolean(data, i);  }

        /// <summary>
        /// Single bytes need no byte order; a char is one byte (an ASCII character) on the wire.
        /// </summary>
        public static Byte   ToByte(Byte[] data, int i)   { return data[i]; }
        /// <summary>
        /// The byte is cast straight to a char, so bytes 128 to 255 become U+0080 to U+00FF. This
        /// differs from the UTF-8 decoding that ToString applies to strings.
        /// </summary>
        public static char   ToChar(Byte[] data, int i)   { return (char)data[i]; }
         
        /// <summary>
        /// The int, uint, Int16 and UInt16 overloads all delegate to BitConverterBigEndian. The
        /// float and double overloads further down use BitConverter, whose byte order follows the
        /// host (BitConverter.IsLittleEndian).
        /// </summary>
        public static Byte[] GetBytes(int value)          { return BitConverterBigEndian.GetBytes(value); }
        public static int    ToInt32(Byte[] data, int i)  { return BitConverterBigEndian.ToInt32(data, i);  }

        public static Byte[] GetBytes(uint value)         { return BitConverterBigEndian.GetBytes(value); }
        public static uint   ToUInt32(Byte[] data, int i) { return BitConverterBigEndian.ToUInt32(data, i); }

        public static Byte[] GetBytes(Int16 value)         { return BitConverterBigEndian.GetBytes(value); }
        public static Int16   ToInt16(Byte[] data, int i) { return BitConverterBigEndian.ToInt16(data, i); }

        public static Byte[] GetBytes(UInt16 value)         { return BitConverterBigEndian.GetBytes(value); }
        /// <summary>
        /// The string and date readers call this to read their two-byte length prefix, which limits
        /// them to 0 to 65535 encoded bytes.
        /// </summary>
        public static UInt16   ToUInt16(Byte[] data, int i) { return BitConverterBigEndian.ToUInt16(data, i); }

        /// <summary>
        /// Four bytes for a float and eight for a double, both in host byte order because they go
        /// through BitConverter.
        /// </summary>
        public static Byte[] GetBytes(float value)        { return BitConverter.GetBytes(value); }
        public static float  ToSingle(Byte[] data, int i) { return BitConverter.ToSingle(data, i); }
        
        public static Byte[] GetBytes(double value)        { return BitConverter.GetBytes(value); }
        public static double ToDouble(Byte[] data, int i)  { return BitConverter.ToDouble(data, i);  }

        /// <summary>
        /// Both the writers and the readers of strings and dates use this shared, publicly
        /// assignable encoding, so changing it changes both sides at once. The length prefix counts
        /// encoded bytes rather than characters, so "é" gives a prefix of 2 in UTF-8.
        /// </summary>
        public static Encoding encoding = Encoding.UTF8;

        /// <summary>
        /// Milliseconds and DateTime.Kind are dropped. The custom pattern gives 19 characters,
        /// which with ASCII digits and separators makes 21 bytes once the prefix is added. In a
        /// custom format, ':' is replaced by the current culture's time separator.
        /// </summary>
        public static Byte[] GetBytes(DateTime value)
        {
            string s  = value.ToString("yyyy-MM-dd HH:mm:ss");
            Byte[] b  = encoding.GetBytes(s);
            List<Byte> l = new List<byte>();
            // The cast keeps only the low 16 bits of the byte count, and that value is the prefix
            // the reader later trusts.
            l.AddRange(GetBytes((UInt16) b.Length));
            l.AddRange(b);
            return l.ToArray();
        }

        /// <summary>
        /// Reads a prefix written by GetBytes(DateTime) and moves i past the prefix and the text.
        /// Starting at i = 5 with a prefix of 19, i ends at 5 + 2 + 19 = 26.
        /// </summary>
        public static DateTime ToDateTime(Byte[] data, ref int i) {
            int len       = ToUInt16(data, i);
            i += sizeof(UInt16);
            // If this check fails and execution continues, Encoding.GetChars throws
            // ArgumentOutOfRangeException for a range that runs past the array.
            Trace.Assert(i + len <= data.Length);
            char[] chars  = encoding.GetChars(data, i, len);
            i += len;  
            string s      = new string(chars);
            // i has already been advanced, so if Parse throws FormatException the caller's offset
            // still points after the text. Parse uses the current culture and returns Kind
            // Unspecified.
            return DateTime.Parse(s);
        }

        /// <summary>
        /// A null string gives null rather than a prefixed empty string. An empty string gives just
        /// the two-byte prefix for 0, which ToString reads back as "", so null does not survive the
        /// round trip.
        /// </summary>
        public static Byte[] GetBytes(string s)
        {   
            if (s == null) {
                return null;
            }        
            Byte[] b  = encoding.GetBytes(s);
            List<Byte> l = new List<byte>();
            // The cast keeps only the low 16 bits of the byte count, so the prefix can describe at
            // most 65535 bytes, while every encoded byte is still appended.
            l.AddRange(GetBytes((UInt16) b.Length));
            l.AddRange(b);
            return l.ToArray();
        }

        /// <summary>
        /// Reads a UInt16 length at i, then that many bytes as text, and leaves i after the text.
        /// With a 10-byte packet, i = 3 and a prefix of 4, bytes 5 to 8 are decoded and i ends at
        /// 9.
        /// </summary>
        public static string ToString(Byte[] data, ref int i) {
            // At least two bytes must remain for the prefix. When this fails, the packet is dumped
            // to Trace and the exception is thrown with i unchanged.
            if (i + 2 > data.Length) {
                Trace.WriteLine(Utils.byteArray2a(data));
                throw new BitconverterParseStringException($"Package of size {data.Length} cannot contain a string (with a 2 byte length parameter) at an offset of {i}");
            }
            int len       = ToUInt16(data, i);
            i += sizeof(UInt16);
            // In bounds, the text is decoded and returned, and i advances by the full length.
            if (i + len <= data.Length) {
                char[] chars  = encoding.GetChars(data, i, len);
                i += len;  
                string s      = new string(chars);
                return s;
            } else {
                // Out of bounds, the remaining bytes are decoded only so they can appear in the
                // exception message, and i is moved to data.Length before the throw. With a
                // 10-byte packet, i = 3 and a prefix of 20, i becomes 5, five bytes are shown and
                // i ends at 10. A multi-byte character cut off at the end decodes as U+FFFD.
                int baseOffset   = i;
                int remainingLen = data.Length - i;
                char[] chars     = encoding.GetChars(data, i, remainingLen);
                i += remainingLen;  
                string s      = new string(chars);
                throw new BitconverterParseStringException($"Package of size {data.Length} cannot contain a string ('{s}' ...) of size {len} at an offset of {baseOffset}. So the string will be clipped to a length of {remainingLen}");
            }
        }
        /// <summary>
        /// These two use raw encoded bytes with no length prefix, so their output cannot be read by
        /// ToString and they cannot read what GetBytes(string) produces.
        /// </summary>
        public static Byte[] StringToByteArray(string s)      { return encoding.GetBytes(s); }
        public static string ByteArrayToString(Byte[] ba)     { return encoding.GetString(ba); }
    }

    /// <summary>
    /// The nonzero members use ASCII letter codes cast to byte, so ServiceApp is 0x53 and
    /// Application is 0x50.
    /// </summary>
    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum ApplicationId : Byte {
        Unknown    = 0,
        ServiceApp = (Byte) 'S',
        Application = (Byte) 'P',
    }

    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum DataStructType : UInt16 {
        Tester = 0,
        Sensor,
        Tool,
        RMU,
        LinearAxis,
        RotationalAxis,
    }

    /// <summary>
    /// FPGA is the only member here without a Description. All five values are implicit, running
    /// from 0 to 4.
    /// </summary>
    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    [TypeConverter(typeof(CustomEnumTypeConverter<DspChip>))]
    public enum DspChip : byte {
        [Description("Eeprom configuration Sigma")]
        EepromAssignedToTesterConfiguration = 0,         
        FPGA, 
        [Description("Eeprom DSP firmware image")]
         DspFirmwareImage, 
        [Description("IPOS Motor driver image")]
         IPosImage, 
        [Description("Flash configuration Sigma")]
         FlashAssignedToTesterConfiguration, 
    }

    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum DspFilterDefinedByCoefficientsType : UInt16 {
        Unknown = 0,
        Direct_Form_I_Second_Order_Sections,
        Direct_Form_II,
        Lattice_Autoregressive_Moving_Average,
        Direct_Form_II_Second_Order_Sections,
    }

    /// <summary>
    /// Channels 0 to 5 count upward, and 255, the largest byte value, is kept apart for "none".
    /// </summary>
    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum EnumADCChannels : Byte { 
        EnumADCChannels_0 = 0,
        EnumADCChannels_1,
        EnumADCChannels_2,
        EnumADCChannels_3,
        EnumADCChannels_4,
        EnumADCChannels_5,
        EnumADCChannels_None = 255,
    }

    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum FilteredSignal : Byte {
        ForceSensor_NullTracking = 0,
        ForceSensor_ScreenUpdate,
        ForceSensor_ToolProtectionAndTouchdownDetection,
        ForceSensor_Measurement,
        TouchdownSensor_ToolProtectionAndTouchdownDetection,
        PositionEncoder,
        Velocity,
    }

    /// <summary>
    /// Emulator has no explicit value and takes 9, filling the gap between the explicit 8 and 10.
    /// </summary>
    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum FlashImageLocation : byte
    {
        Unknown                                      = 0,
        BootLoader                                   = 1,
        ServiceApp                                   = 2, 
        DspApp                                       = 3,
        SpiFlash                                     = 4,
        IPos_X_Axis                                  = 5,
        IPos_Y_Axis                                  = 6,
        IPos_Z_Axis                                  = 7,
        DefaultBeingSentByEarlierSoftwareVersionsWhenUnsure = 8,
        Emulator,
        Hal9048                                      = 10,
        HalLice                                      = 11,
        HalSigma                                     = 12,
        PegaECommand                                 = 13,
        PegaCCommand                                 = 14,
        PegaRCommand                                 = 15,
    }

    /// <summary>
    /// Joysticks is an alias of Motion (2), and Configuration is an alias of ForceMeasurements (6).
    /// For those numbers, Enum.ToString may return either name. The numbering differs from
    /// commandGroups, where Joysticks is 3 and Configuration is 6, so casting one enum to the other
    /// changes the meaning: (commandGroups)FunctionGroups.Joysticks is commandGroups.Motion.
    /// </summary>
    public enum FunctionGroups
    {
        Test = 0,
        Generics,
        Motion,
        Joysticks = Motion,
        ForceMeasurements = 6,
        Configuration = ForceMeasurements,
        MeasurementUnitControl,
        ADC, 
        MU = 100,
    }

    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum GPIN_port : byte {
        port_0 = 0 ,
        port_1 = 1 ,
        port_2 = 2 ,
        port_3 = 3 ,
    }

    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum GPOUT_port : byte {
        port_0 = 0 ,
        port_1 = 1 ,
        port_2 = 2 ,
        port_3 = 3 ,
    }

    /// <summary>
    /// Unknown is 255, not 0, so default(HomingResult) and any zero-initialized field read as
    /// Ready.
    /// </summary>
    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    [TypeConverter(typeof(CustomEnumTypeConverter<HomingResult>))]
    public enum HomingResult : byte
    {
        Unknown            = 255,
        Ready              = 0,
        Aborted            = 1,
    }

    [FirmwareInterfacePassThrough(PrefixEachValue = true, EnumValueDisplayMode = EnumValueDisplayMode.IndexAndName)]
    public enum JoystickAxes : byte
    {
        LeftJoystick_LeftRight = 0,
        LeftJoystick_DownUp,
        RightJoystick_LeftRight,
        RightJoystick_DownUp,
    }

    /// <summary>
    /// Members are declared out of bit order, but together they use each of bits 0 to 14 exactly
    /// once, leaving bit 15 free. Null is bit 12 (0x1000) and None is the zero value. Grade_1 |
    /// Park gives 0x0011.
    /// </summary>
    [FirmwareInterfacePassThrough(PrefixEachValue = true, EnumValueDisplayMode = EnumValueDisplayMode.NameAndHex)]
    [Flags]
    public enum JoystickButtons : ushort
    {
        None          = 0,
        Grade_1       = (1 <<  0),
        Grade_2       = (1 <<  1),
        LowerLimit    = (1 <<  2),
        Grade_3       = (1 <<  3),
        Park          = (1 <<  4),
        Grading       = (1 <<  5),
        DoTest        = (1 <<  8),
        SpecialFunction    = (1 <<  9),
        Delete        = (1 << 11),
        ApplyVacuum   = (1 << 10),
        Null      = (1 << 12),
        NewSample     = (1 << 13),
        BlueSharp2    = (1 <<  6),
        BlueDot       = (1 <<  7),
        YellowDot     = (1 << 14),
    }

    /// <summary>
    /// The left buttons occupy bits 0 to 5 of the low byte and the right buttons bits 8 to 13 of
    /// the high byte. No member has the value zero.
    /// </summary>
    [Flags]
    public enum JoystickButtonsNumerical : ushort
    {
        LeftButton_1     = (1 <<  0),
        LeftButton_2     = (1 <<  1),
        LeftButton_3     = (1 <<  2),
        LeftButton_4     = (1 <<  3),
        LeftButton_5     = (1 <<  4),
        LeftButton_6     = (1 <<  5),
        RightButton_1     = (1 <<  8),
        RightButton_2     = (1 <<  9),
        RightButton_3     = (1 << 10),
        RightButton_4     = (1 << 11),
        RightButton_5     = (1 << 12),
        RightButton_6     = (1 << 13),
    }

    /// <summary>
    /// The axis members use the same lowercase letter codes as MotionAxes, so a cast keeps the
    /// letter: (MotionAxes)MotionAxis_X is MotionAxes.X, and MotionAxis_None (0) becomes
    /// MotionAxes.All.
    /// </summary>
    [FirmwareInterfacePassThrough(PrefixEachValue = true, EnumValueDisplayMode=EnumValueDisplayMode.IndexAndNameWithDescription)]
    [TypeConverter(typeof (CustomEnumTypeConverter<JoystickMapping>))]
    public enum JoystickMapping : byte
    {
        [Description("<None>")] MotionAxis_None  = 0,
        [Description("X")]     MotionAxis_X     = (Byte)'x',
        [Description("Y")]     MotionAxis_Y     = (Byte)'y',
        [Description("Z")]     MotionAxis_Z     = (Byte)'z',
        [Description("P")]     MotionAxis_P     = (Byte)'p',
        [Description("T")]     MotionAxis_T     = (Byte)'t',
    }

    /// <summary>
    /// Both joysticks together are 3.
    /// </summary>
    [Flags]
    [FirmwareInterfacePassThrough(PrefixEachValue = true, EnumValueDisplayMode = EnumValueDisplayMode.IndexAndName)]
    public enum Joysticks : byte
    {
        LeftJoystick  = (1 << 0),
        RightJoystick = (1 << 1),
    }

    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum LightChannel : byte
    {
        LightChannel_0 = 0,
        LightChannel_1 = 1,
        LightChannel_2 = 2,
    }

    /// <summary>
    /// Each value has two names: 0 is both White and ShouldIncreasePositionToDriveToReference, and
    /// 1 is both Black and ShouldDecreasePositionToDriveToReference. Enum.ToString may return
    /// either name.
    /// </summary>
    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum LocationFromReference : byte {
        White = 0,
        Black,

        ShouldIncreasePositionToDriveToReference = 0,
        ShouldDecreasePositionToDriveToReference,
    }

    /// <summary>
    /// The only flag is bit 0, so a state of 0 has no member name.
    /// </summary>
    [FirmwareInterfacePassThrough(EnumValueDisplayMode = EnumValueDisplayMode.NameAndHex, PrefixEachValue = true)]
    [Flags]
    public enum MeasurementUnitState : byte
    {
        HeadAttached = 1
    }

    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum MessageTypes : Byte {
        Msg     = 0,
        Warning = 1,
        Error   = 2,
    }

    /// <summary>
    /// Values 5 and 9 belong to no member, because of the explicit restarts at 6 and 10.
    /// </summary>
    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum ModuleTypes : Byte {
        All = 0,
        AdcPelvilia,
        AdcForce,
        SignalProcPelvilia,
        SignalProcForce,
        ScreenUpdate = 6,
        MeasData,
        TestDriverAdcPelviliaForce,
        FallBack = 10,
        ForceLimit,
        SigProcCombined,
        Joysticks,
        StateMachine = 14,
    }

    /// <summary>
    /// The axis members and Adc, Crimp and CrimpBis are lowercase ASCII letter codes, for example X
    /// = 0x78. All (0) and Unknown (255) sit at the two ends of the byte range.
    /// </summary>
    [FirmwareInterfacePassThrough(PrefixEachValue = true, EnumValueDisplayMode = EnumValueDisplayMode.IndexAndNameWithDescription)]
    public enum MotionAxes : byte
    {
        All = 0,
        X = (Byte)'x',
        Y = (Byte)'y',
        Z = (Byte)'z',
        P = (Byte)'p',
        T = (Byte)'t',
        Unknown = 255,
        Adc = (Byte)'a',
        Crimp = (Byte)'c',
        CrimpBis = (Byte)'d',
    }

    /// <summary>
    /// Values 1 and 2 belong to no member, and the numbering jumps from 0 to 3.
    /// </summary>
    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    [TypeConverter(typeof(CustomEnumTypeConverter<MotionControl>))]
    public enum MotionControl : byte
    {
        [Description("Closed loop - speed control")]            ClosedLoopSpeedControl = 0,
        [Description("Closed loop - FeedForward and PID")]      ClosedLoopFeedForwardAndPID = 3,
        [Description("External motion platform")]               ExternalMotionPlatform = 4,
        [Description("Closed loop - advanced")]                 OpenAdvanced = 5,
        [Description("Absolute positioning")]                   Abs = 6,
        [Description("Absolute positioning (position monitoring request ignored)")] AbsBecausePosMonRequestIgnoredR = 7,
        [Description("XAY angular simulation")]                 motiontype_xay_angularSimulation = 8,
        [Description("XAY concentricity corrected Z")]          motiontype_xay_concentricityCorrectedZ = 9,
    }

    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum MotionDirection : byte {
         Neg = 0,
         Pos = 1,
         None = 2,
         CurrentMotion = 3,
    }

    /// <summary>
    /// Every value after None is implicit, running from Idle = 1 to MovePrepared = 15. Inserting a
    /// member anywhere renumbers every state after it.
    /// </summary>
    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    [TypeConverter(typeof(CustomEnumTypeConverter<MotionState>))]
    public enum MotionState : byte
    {
        [Description("Ok")]           None = 0, 
        Idle,
        Homing,
        [Description("Incrementing")]                 MovingPositionIncrements,
         Aborted, 
        [Description("Touchdown")]     AbortedBecauseOfTouchdown,
        [Description("Force limit")]     AbortedBecauseForceLimitExceeded,
         Initializing,
         UnPowered,
         Powered, 
        [Description("Decrementing")]    MovingPositionDecrements,
         BlockedNeg,
         BlockedPos,
         BlockedBoth,
         WaitForPrepareMove,
         MovePrepared,
    }

    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum MotorType : Byte {
        Stepper2Phase = 0,
        Stepper3Phase = 1,
    }

    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum OnOffSwitch : byte
    {
        Vacuum0 = 0, 
        Vacuum1, 
    }

    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum PositionDataType : byte
    {
         SendRealPositionInM = 0, 
         SendRawPositionData = 1, 
         SendPID_FF_X = 2, 
         SendPID_FB_X = 3, 
         SendPID_FFFB_X = 4, 
         SendPID_FF_Y = 5, 
         SendPID_FB_Y = 6, 
         SendPID_FFFB_Y = 7, 
    }

    /// <summary>
    /// The underlying type is int, and flags occupy bits 0 to 10. UsePidForPositioning | HighForce
    /// is 0x21.
    /// </summary>
    [FirmwareInterfacePassThrough(PrefixEachValue = true, EnumValueDisplayMode = EnumValueDisplayMode.NameAndHex)]
    [Flags]
    [TypeConverter(typeof(CustomEnumTypeConverter<SigmaConfigurationFlags>))]
    public enum SigmaConfigurationFlags
    {
        None                                       = 0,
        UsePidForPositioning                       = (1 << 0),
        UseMotionCompletedEventFromMotorDriver     = (1 << 1),
        UseMoveRelPosition                         = (1 << 2),
        UseToolprotectTimeoutHandler               = (1 << 3),
        UseRestructuredMotorDrivers                = (1 << 4),
        HighForce                                  = (1 << 5),
        PidFfAndFbMotionControl                    = (1 << 6),
        LedsGreenBarHorizontal                     = (1 << 7),
        LedFocusRedOn                              = (1 << 8),
        AutolightingOn                             = (1 << 9),
        VirtualSigma                               = (1 << 10),
    }

    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum TemperatureSensorId : byte
    {
        DSP_Board   = 0, 
        X_Axis, 
        Y_Axis, 
        Z_Axis, 
    }

    /// <summary>
    /// Values 1, 3 and 4 belong to no member.
    /// </summary>
    [FirmwareInterfacePassThrough(PrefixEachValue = true)]
    public enum TestTypes : Byte {
        SendErrorMessage      = 0,
        DspPcCommunication    = 2,
        ToggleNextGpLed       = 5,
        SimulateTDInterrupt  = 6,
    }

    /// <summary>
    /// The members with descriptions take the implicit values 2, 3 and 4.
    /// </summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<UsbDriverVersion>))]
    public enum UsbDriverVersion : int
    {
        Unknown                              = 0,
        Simulator                            = 1,
        [Description("Composite driver, 2 com ports")]    CompositeDriver_2_ComPorts,
        [Description("Composite driver, 1 com port")]     CompositeDriver_1_ComPort,
        [Description("Non composite driver, 1 Com port")] NonCompositeDriver_1_ComPort,
    }

    /// <summary>
    /// The values match the Windows VARENUM type tags of the same names. Only some tags appear, and
    /// VT_EMPTY (0) is declared out of order.
    /// </summary>
    [FirmwareInterfacePassThrough()]
    public enum VARENUM : int
    {
        VT_I2 = 2,
        VT_I4 = 3,
        VT_R4 = 4,
        VT_R8 = 5,
        VT_BOOL = 11,
        VT_I1 = 16, 
        VT_UI1 = 17,
        VT_UI2 = 18,
        VT_UI4 = 19,
        VT_LPSTR = 30,
        VT_EMPTY = 0,
        VT_UI8 = 21,
    }

    /// <summary>
    /// Codes start at 0x09, and after NullSensor = 0x0A the others follow as 0x0B to 0x0E.
    /// </summary>
    public enum commandGroupADC : byte {
        NullSensorTimed = 0x09,
        NullSensor = 0x0A,
        SetCalibrationParameters,
        UndoNullSensor,
        SetSensorOverloadLimits,
        SetCalibrationSegmentParameters,
   };

    /// <summary>
    /// Every code is implicit and counts up from 0, with MapJoystick = 10 and
    /// EnableExternalTouchdownInterrupt = 26, so inserting a member renumbers every command after
    /// it. Like the Generic, Joysticks, Motion, Test, ForceMeasurements and MeasurementUnitControl
    /// groups, it starts with SubscribeToEvent = 0 and SendEventOnce = 1.
    /// </summary>
    public enum commandGroupConfiguration : byte {
        SubscribeToEvent = 0,
        SendEventOnce,
        Initialize,
        Exiting,
        SetSampleFrequency ,
        ClearEeprom ,
        GetEepromConfig ,
        StoreEepromData ,
        RetrieveEepromData ,
        EnableJoystickMapping ,
        MapJoystick ,
        Flash ,
        SetFlashImageProgramLocation ,
        CheckValidityFlashImageLocation ,
        RebootDSP ,
        SwitchProtocolVersion ,
        InitializeExtended ,
        WorkAreaLimitsProfileParameters ,
        SetMaxVelocityJoystick ,
        SetJoystickMoveSkipVelocities ,
        LimitJoystickMoveXYaxesIfZaxisIsInSpeedLimitZone ,
        SetJoystickWorkAreaLimits ,
        SwitchToExternalAxis ,
        SwitchToVirtualAxis ,
        SetVirtualAxisParams,
        SetHomePositionOffset,
        EnableExternalTouchdownInterrupt,
   };

    /// <summary>
    /// Codes fall in clusters at 1 to 4, 0x0A to 0x0B, 0x14 to 0x15 and 0x1E.
    /// </summary>
    public enum commandGroupExternalMotionPlatform : byte {
        PositionUpdate = 1,
        InPosition,
        JoystickMappingEnabled,
        AxisBlockedInDirection,
        HomingReady = 0x0A,
        ExitDone,
        Touchdown = 0x14,
        SetJoystickValue,
        Exception = 0x1E,
   };

    /// <summary>
    /// The explicit values restart the count at several points, so the last four run from 0x28 to
    /// 0x2B and EnableFallbackADCCounts comes to 0x26.
    /// </summary>
    public enum commandGroupForceMeasurements : byte {
        SubscribeToEvent = 0,
        SendEventOnce,
        ResetIndex = 0x0D,
        EnableFilter = 0x0F,
        SetFilterCoefficients,
        SetNullTrackingFeedbackGain = 0x14,
        EnableNullTrackingMovingAverage,
        PrimeFilter,
        SetNullTrackingMargin,
        EnableLiftDetection = 0x19,
        Flush = 0x1C,
        NonDestructivePidSetParams = 0x1F,
        EnableLiftDetectionExtended = 0x21,
        StopMeasurementGracefully,
        NonDestructivePidEnableADCCounts,
        SetForceLimitADCCounts,
        EnableNonDestructiveADCCounts,
        EnableFallbackADCCounts,
        StartTransmittingFilterCoefficients = 0x28,
        SendingFilterNumeratorCoefficients,
        SendingFilterDenominatorCoefficients,
        EndTransmittingFilterCoefficients,
   };

    /// <summary>
    /// After SetLight = 0x0b the next seven continue to 0x12, and after EnableUsb = 0x14 the rest
    /// run to EnableSensorOverHeatedProtection = 0x1A.
    /// </summary>
    public enum commandGroupGeneric : byte {
        SubscribeToEvent = 0,
        SendEventOnce,
        SetUserData = 0x07,
        SetLight = 0x0b,
        Switch,
        GetTemperature,
        SetLightChannel,
        EnableEventOnInputChange,
        GetExternalInput,
        SetExternalOutput,
        GetExternalOutput,
        EnableUsb = 0x14,
        GetTimeSinceStart,
        InsertIntoLog,
        GetSigmaConfigurationFlags,
        SetSigmaConfigurationFlags,
        EnableSafetySwitch,
        EnableSensorOverHeatedProtection,
   };

    public enum commandGroupJoysticks : byte {
        SubscribeToEvent = 0,
        SendEventOnce,
        SetZeroPointJoystick,
        CalibrateAll,
        SimulateButtonPress = 0x0a,
        SetProfileParameters,
        SimulateButtonPressOrRelease, 
   };

   public enum commandGroupMUAndMotion : byte {
       MoveRelPositionRotationalWithConcentricityCorrection = 0x01,
       SetRotationalVelocityCorrectionFactor,
       GetRotationalVelocityCorrectionFactor,
       PrepareConcentricityCorrectionCalibration,
   };

    public enum commandGroupMeasurementUnitControl : byte {
        SubscribeToEvent = 0,
        SendEventOnce,
   };

    /// <summary>
    /// Implicit members count on from the last explicit one: MoveAbsPositionLinear is 0x0C,
    /// ExecuteMoves 0x20 and ApplyEncoderCalibrationFactor 0x3A. ClimateCorrectionEnable = 0x54
    /// equals what the implicit count would have given after 0x53.
    /// </summary>
    public enum commandGroupMotion : byte {
        SubscribeToEvent = 0 ,
        SendEventOnce , 
        Abort = 0x0A, 
        ClearPosition, 
        MoveAbsPositionLinear, 
        MoveRelPositionLinear, 
        StartHoming, 
        SetMaxAccelMaxDecel = 0x10, 
        SetPropertiesLinear, 
        SetPropertiesLinearWorkArea = 0x13, 
        SetMotorCurrentStages = 0x18, 
        SetStandbyMotorCurrentStages,
        EnableRolloutDistance = 0x1B,
        Stop,
        PrepareMoves = 0x1F, 
        ExecuteMoves, 
        StartCalibrationRun = 0x32,
        SetSegmentPosition,
        SetMachineReferencePosition,
        GetDriverFirmwareVersion,
        GetDriverApplicationID,
        ResetMotorDrivers,
        SetPositionDataType,
        SetPidParams,
        ApplyEncoderCalibrationFactor,
        StartTransmissionOfXYTableMapValues = 0x3C,
        SetXYTableMapValue,
        StopTransmissionOfXYTableMapValues,
        EnableXYTableMap,
        StartTransmissionOfXYTableMapValuesEx,
        EnableStageCalibrationMapEx,
        ApplyLinearStageScalingFactor,
        EnableDebugLoggingToPc = 0x46,
        EnablePositionMonitoring,
        EnableInverseHomingDirection,
        SetSettlingParamsPerAxis = 0x51,
        SetPidParamsPerAxis,
        SetFeedForwardParamsPerAxis,
        ClimateCorrectionEnable = 0x54,
        ClimateCorrectionSetGlobalParameters,
        ClimateCorrectionSetParametersPerAxis,
   };

    public enum commandGroupTest : byte {
        SubscribeToEvent = 0 ,
        SendEventOnce , 
        SetSampleInterval = 0x0b, 
        StartSampling, 
        StopSampling, 
        ReadAdcValues, 
        ConfigDriver, 
        SendDebugValuesOnce = 0x1e, 
        SendNoiseInjectionGain, 
        EnableCloseLoop, 
        ExecuteTest = 0x22, 
        EnableSimulator = 0x33, 
        LoadApplication = 0x3c, 
        UnloadApplication, 
        EnableModule = 0x46, 
        BulkDataToDsp = 0x50, 
        BulkEchoData, 
        BulkDataFromDsp, 
        ControlEchoData, 
   };

   /// <summary>
   /// These are the group numbers passed as the first argument of commandByte2a. After 0 to 9 the
   /// numbering jumps to 20, 100 and 200.
   /// </summary>
   public enum commandGroups : Byte
   {
       Test = 0,
       Generic,
       Motion,
       Joysticks,
       ForceMeasurements,
       TemperatureMeasurements,
       Configuration,
       MeasurementUnitControl,
       ADC,
       MUAndMotion,
       ExternalMotionPlatformGen2 = 20,
       MU         = 100,
       BootLoader = 200,
   };

    /// <summary>
    /// Codes are grouped by the upper bits. 0x0xxxx values are general, 0x1xxxx motion, 0x2xxxx
    /// host communication, 0x3xxxx storage, 0x4xxxx DSP/MU communication, 0x5xxxx force ADC and
    /// 0x6xxxx errors the external motion platform reports to the tester.
    /// MotionTimeout is implicitly 0x10004.
    /// </summary>
    [FirmwareInterfacePassThrough(EnumValueDisplayMode = EnumValueDisplayMode.NameAndHex, PrefixEachValue = true)]
    [TypeConverter(typeof(CustomEnumTypeConverter<errorEnums>))]
    public enum errorEnums:int {
        /// <summary>
        /// NoError through SensorHumidityValueMissing run up to 0x0C. MotionIndexMissing through
        /// MotionPositionCheckFailed cover 0x10000 and 0x10003 to 0x1000D. The explicit values at
        /// the end continue both runs at 0x0D to 0x10 and 0x1000E to 0x10011. A new implicit member
        /// appended to either run would therefore repeat an existing code.
        /// </summary>
        NoError                        = 0,
        [Description("Command not implemented")]
        CommandNotImplemented          = 1,
        [Description("Event not implemented")]
        EventNotImplemented            = 2,
        [Description("Uncategorized error")]
        ErrorNotYetCategorized         = 3,
        [Description("Emergency switch applied")]
        EmergencySwitchApplied         = 4,
        ErrorEventRequestedNotImplemented,
        [Description("Sensor overloaded")] SensorOverload,
        ToolProtectWhileSettingLimit,
        SensorOverheatedProtectionEnabled,
        SensorTemperatureValueOutOfRange,
        SensorHumidityValueOutOfRange,
        SensorTemperatureValueMissing,
        SensorHumidityValueMissing,

        MotionIndexMissing = 0x10000,
        [Description("Work area exceeded")] MotionWorkAreaExceeded = 0x10003,
        MotionTimeout,
        MotionAborted,
        MotionNoSuchAxis,
        MotionSizeOfSegmentArrayExceeded,
        MotionAdcTaskStoppedWorking,
        MotionErrorDriver,
        MotionControlModeCouldNotBeSet,
        MotionFatalError,
        MotionAxisNotEnabled,
        MotionPositionCheckFailed,

        HomingFatalError= 0x10101,

        HostCommunicationOverflowInputBuffers       = 0x20000,
        HostCommunicationOverflowOutputBuffers      = 0x20001,
        HostCommunicationNoWriteBufferControlChannel = 0x20002,
        HostCommunicationNoWriteBufferBulkChannel   = 0x20003,
        HostCommunicationTmpNoWriteBufferBulkChannel= 0x20004,
        StorageDoesNotFit                           = 0x30001,
        StorageIndexBeyondArray                     = 0x30002,
        StorageAttemptToReadUnInitializedData       = 0x30003,
        RecoverableDspMuCommunicationError          = 0x40001,
        ChecksumCommError                           = 0x40002,
        ForceAdcTaskStoppedWorking                  = 0x50001, 
        /// <summary>
        /// These four and the Ipos group below are declared out of place, but their explicit values
        /// fit straight after SensorHumidityValueMissing (0x0C) and MotionPositionCheckFailed
        /// (0x1000D).
        /// </summary>
        errorResetted                                    = 0x0D,
        errorInternalAcceptCommandFailedAppNotConfigured = 0x0E,
        errorInvalidlyHandledInputParametersErrorTable   = 0x0F,
        errorTooHighTemperature                          = 0x10,
        ERR_SYSTEM_POWER_GLITCH_DETECTED_DURING_MOTION   = 0x1000E,
        errorIposHardwareFault                           = 0x1000F,
        errorIposFault                                   = 0x10010,
        errorMotionIposFactor                            = 0x10011,
        InterferometerCriticalAlarmHit                   = 0x60001,
        ForceInitializationMustBeRedone                  = 0x60002,
        ForceInitializationMustBeRedoneFromCoreCondorSigmalayer = 0x60003,
   };

    /// <summary>
    /// Events run from 2 to 8, and SensorNulledTimedStart = 9 is the value the implicit count would
    /// have given anyway.
    /// </summary>
    public enum eventGroupADC : byte {
        SampleCalibrated = 0x02,
        SensorOverloadDetected,
        SensorOverloadRevoked,
        SensorOverloadLimitsSet,
        SensorNulled,
        SensorNulledTimed,
        SensorNulledTimedEx,
        SensorNulledTimedStart = 9,
   };

    /// <summary>
    /// Decimal and hex literals are mixed. 0x0A and 0x0F belong to no member, and UsbDriverVersion
    /// = 20 is 0x14.
    /// </summary>
    public enum eventGroupConfiguration : byte {
        EepromCleared = 0x02,
        ProtocolVersionInfo,
        SoftwareVersionInfo,
        SampleFrequency,
        EepromConfig,
        EepromStored,
        EepromData,
        JoystickMappingEnabled,
        Flashed = 0x0b,
        BuildTime,
        ValidityFlashImageLocation,
        CurrentlyRunningApplication,
        CurrentlyRunningMotionControl = 0x10,
        ExitingDone,
        UsbDriverVersion   = 20,
        ExternalTouchdownInterruptEnabled = 21,
   };

    /// <summary>
    /// Events run from 0 to 10, and the joystick and axis-blocking events run from 20 to 28.
    /// </summary>
    public enum eventGroupExternalMotionPlatform : byte {
        RequestPosition = 0,
        PrepareMoveRelative,
        ExecuteMoveRelative,
        PrepareMoveAbsolute,
        ExecuteMoveAbsolute,
        Stop,
        EnableAxisInDirection,
        SetAxisWorkAreaLimits,
        Exit,
        Initialise,
        StartHoming,
        EnableJoysticks = 20,
        EnableJoystickAxis,
        SubscribeJoystickInput,
        SetMaxVelocityJoystick,
        SetHomePositionOffset,
        EnableServoController,
        BlockAxisInLastDirEnblOppst,
        BlockAxisInLastDirection,
        BlockAxisInDirection,
   };

    public enum eventGroupForceMeasurements : byte {
        SampleCalibrated = 0x02,
        SampleRawPositionRaw,
        /// <summary>
        /// 0x015 is a hex literal equal to 0x15 (21), since C# has no octal literals. The following
        /// implicit members continue from 0x16.
        /// </summary>
        LiftDetected = 0x015,
        NonDestructivePidEnabled = 0x16,
        NullTrackingOutOfMargin,
        EndOfTest = 0x1a,
        CurrentIndex = 0x1c,
        NothingToFlush,
        /// <summary>
        /// From here the implicit count runs on to
        /// ForceControlledSpeedPidControlProgressInADCCounts = 0x25.
        /// </summary>
        HoldForceReachedInADCCounts = 0x1f,
        ForceLimitExceededInADCCounts,
        ForceLimitExceededRevokedInADCCounts,
        ForceLimitSetInADCCounts,
        HoldForceDroppedInADCCounts,
        FallbackDetectedInADCCounts,
        ForceControlledSpeedPidControlProgressInADCCounts,
   };
}
