using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Alraro.Talranix.SecsLib.Common.Utils
{
  /// <summary>
  /// This class contains static methods to invert binary values
  /// </summary>
  public sealed class Converter
  {
    /// <summary>
    ///   Calls the Win32 SetLocalTime() Win32 Api to set the current system time
    /// </summary>
    /// <param name="Time">Reference to SYSTEMTIME structure with the new date to set</param>
    /// <returns></returns>
    [DllImport("Kernel32.dll")]
    public static extern bool SetLocalTime(ref SYSTEMTIME Time);

    /// <summary>
    /// Returns an array of bytes with the representation of the value
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static byte[] GetBytes(Int16 value)
    {
      // BitConverter uses the host byte order, and reversing it gives big-endian on a
      // little-endian host. Example: 0x1234 comes out as 34 12, then becomes 12 34.
      return Invert(BitConverter.GetBytes(value));
    }

    /// <summary>
    /// Returns an array of bytes with the representation of the value
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static byte[] GetBytes(Int32 value)
    {
      return Invert(BitConverter.GetBytes(value));
    }

    /// <summary>
    /// Returns an array of bytes with the representation of the value
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static byte[] GetBytes(Int64 value)
    {
      return Invert(BitConverter.GetBytes(value));
    }

    /// <summary>
    /// Returns an array of bytes with the representation of the value
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static byte[] GetBytes(UInt16 value)
    {
      return Invert(BitConverter.GetBytes(value));
    }

    /// <summary>
    /// Returns an array of bytes with the representation of the value
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static byte[] GetBytes(UInt32 value)
    {
      return Invert(BitConverter.GetBytes(value));
    }

    /// <summary>
    /// Returns an array of bytes with the representation of the value
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static byte[] GetBytes(UInt64 value)
    {
      return Invert(BitConverter.GetBytes(value));
    }

    /// <summary>
    /// Returns an array of bytes with the representation of the value
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static byte[] GetBytes(Single value)
    {
      return Invert(BitConverter.GetBytes(value));
    }

    /// <summary>
    /// Returns an array of bytes with the representation of the value
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static byte[] GetBytes(double value)
    {
      return Invert(BitConverter.GetBytes(value));
    }

    /// <summary>
    /// Inverts the bytes in the array
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    private static byte[] Invert(byte[] bytes)
    {
      // Reverses the array in place and returns the same array. With an odd length the middle byte
      // stays put. Example: for length 4, index 0 swaps with 3 and 1 swaps with 2.
      for (int i = 0; i < bytes.Length / 2; i++)
      {
        byte tmp = bytes[i];
        bytes[i] = bytes[bytes.Length - (i + 1)];
        bytes[bytes.Length - (i + 1)] = tmp;
      }

      return bytes;
    }

    /// <summary>
    /// Returns a value from bytes
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static Int16 ToInt16(byte[] bytes)
    {
      // Invert reverses the caller's array in place, so the input is left reversed after the call.
      // Pass exactly the type's size. With a longer array the value is read from its last bytes,
      // and a shorter one throws.
      return BitConverter.ToInt16(Invert(bytes), 0);
    }

    /// <summary>
    /// Returns a value from bytes
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static Int32 ToInt32(byte[] bytes)
    {
      return BitConverter.ToInt32(Invert(bytes), 0);
    }

    /// <summary>
    /// Returns a value from bytes
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static Int64 ToInt64(byte[] bytes)
    {
      return BitConverter.ToInt64(Invert(bytes), 0);
    }

    /// <summary>
    /// Returns a value from bytes
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static UInt16 ToUInt16(byte[] bytes)
    {
      return BitConverter.ToUInt16(Invert(bytes), 0);
    }

    /// <summary>
    /// Returns a value from bytes
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static UInt32 ToUInt32(byte[] bytes)
    {
      return BitConverter.ToUInt32(Invert(bytes), 0);
    }

    /// <summary>
    /// Returns a value from bytes
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static UInt64 ToUInt64(byte[] bytes)
    {
      return BitConverter.ToUInt64(Invert(bytes), 0);
    }

    /// <summary>
    /// Returns a value from bytes
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static Single ToSingle(byte[] bytes)
    {
      return BitConverter.ToSingle(Invert(bytes), 0);
    }

    /// <summary>
    /// Returns a value from bytes
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static double ToDouble(byte[] bytes)
    {
      return BitConverter.ToDouble(Invert(bytes), 0);
    }

    /// <summary>
    /// Returns the binary (strings of one and zeroes) string representation of the bytes
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static string ToBinaryString(Byte[] data)
    {
      StringBuilder result = new StringBuilder();

      foreach (var current in data)
      {
        var x = current;

        for (var i = 7; i >= 0; i--)
        {
          // The bit weights run from 128 down to 1, and each set weight is subtracted. Example: 5
          // gives 00000101. A line break follows every byte.
          var b = (byte)Math.Pow(2, i);

          if (x >= b)
          {
            result.Append("1");
            x -= b;
          }
          else
          {
            result.Append("0");
          }
        }
        result.AppendLine();
      }
      return result.ToString();
    }

    /// <summary>
    /// Returns the string representation of the bytes
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static string ToHexadecimalString(Byte[] data)
    {
      StringBuilder result = new StringBuilder();

      foreach (var current in data)
      {
        // Each byte becomes two upper-case hex digits and a space, so the result ends in a space.
        // Example: 0A FF becomes "0A FF ". An empty array gives an empty string.
        result.Append(String.Format("{0:X2} ", current));
      }
      return result.ToString();
    }

    /// <summary>
    /// Transforms a time variable to a string using the format in item #2 of Equipment constant ECID
    /// 1
    /// </summary>
    /// <param name="time">Item 2 of Equipment constant ECID 1</param>
    /// <param name="timeFormat">0 = yyMMddHHmmss, 1 = yyyyMMddHHmmssff</param>
    /// <returns></returns>
    public static string TimeToString(DateTime time, int timeFormat)
    {
      // Format 0 gives 12 digits. Format 1 gives 16 digits, where ff is hundredths of a second.
      // Any other format throws.
      if (timeFormat == 0)
        return string.Format("{0:yyMMddHHmmss}", time);
      else
        if (timeFormat == 1)
          return string.Format("{0:yyyyMMddHHmmssff}", time);

      throw new Exception("Time Format not supported");
    }

    /// <summary>
    /// Transforms a time variable to a string in time format 1 (yyyyMMddHHmmssff), the format
    /// trace reports use.
    /// </summary>
    public static string TimeToString(DateTime time)
    {
      return TimeToString(time, 1);
    }

    /// <summary>
    /// Transforms a Time string using the format in item #2 of Equipment constant ECID
    /// 1 into a DateTime variable
    /// </summary>
    /// <param name="time">Time String</param>
    /// <returns></returns>
    public static DateTime StringToTime(string time)
    {
      // The format is chosen by length alone, matching TimeToString: 12 characters for format 0,
      // 16 for format 1. Any other length throws. With a null provider the current culture parses
      // the string, and it also expands a two-digit year.
      if (time.Length == 12)
        return DateTime.ParseExact(time, "yyMMddHHmmss", null);
      else
        if (time.Length == 16)
          return DateTime.ParseExact(time, "yyyyMMddHHmmssff", null);

      throw new Exception("Time Format not supported");
    }

    /// <summary>
    /// Transforms a Time string in the format hhmmss or hhmmssCC into a TimeSpan variable
    /// </summary>
    /// <param name="time">Time String</param>
    /// <returns></returns>
    public static TimeSpan StringToTimeSpan(string time)
    {
      // With 8 characters, the last two digits are hundredths of a second. Example: "13054007"
      // becomes 13:05:40 plus 70 ms.
      int tenthP = 0;

      if (time.Length == 8)
        tenthP = int.Parse(time.Substring(6,2)) * 10;
      else
        if (time.Length != 6) throw new Exception("Invalid time string");

      // The fields are not range-checked. Non-digits throw, and TimeSpan carries overflow, so 75
      // minutes becomes 1 hour 15 minutes.
      int hr = int.Parse(time.Substring(0, 2));
      int min = int.Parse(time.Substring(2, 2));
      int sec = int.Parse(time.Substring(4, 2));

      return new TimeSpan(0, hr , min , sec , tenthP);
    }

    /// <summary>
    /// Sequential layout with eight ushort fields in this order matches the Win32 SYSTEMTIME that
    /// SetLocalTime expects. Reordering or retyping a field breaks the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
      public struct SYSTEMTIME
      {
          public ushort wYear;
          public ushort wMonth;
          public ushort wDayOfWeek;
          public ushort wDay;
          public ushort wHour;
          public ushort wMinute;
          public ushort wSecond;
          public ushort wMilliseconds;

      public void FromDateTime(DateTime time)
      {
        wYear = (ushort)time.Year;
        wMonth = (ushort)time.Month;
        // DayOfWeek numbers Sunday as 0, the same as wDayOfWeek.
        wDayOfWeek = (ushort)time.DayOfWeek;
        wDay = (ushort)time.Day;
        wHour = (ushort)time.Hour;
        wMinute = (ushort)time.Minute;
        wSecond = (ushort)time.Second;
        wMilliseconds = (ushort)time.Millisecond;
      }

      public DateTime ToDateTime()
      {
        // wDayOfWeek is not used; DateTime derives the weekday from the date. The result has Kind
        // Unspecified, and invalid fields throw.
        return new DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds);
      }

      public static DateTime ToDateTime(SYSTEMTIME time)
      {
        return time.ToDateTime();
      }
      }
  }

  public struct SystemTime {
      public ushort Year;
      public ushort Month;
      public ushort DayOfWeek;
      public ushort Day;
      public ushort Hour;
      public ushort Minute;
      public ushort Second;
      public ushort Millisecond;
  }
}
