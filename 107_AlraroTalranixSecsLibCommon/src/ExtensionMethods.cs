using System;
using Alraro.Talranix.SecsLib.Common.Utils;
using Alraro.Common;

namespace Alraro.Talranix.SecsLib.Common
{
  public static class ExtensionMethods
  {
    /// <summary>
    /// Checks if a base state is included in current state
    /// </summary>
    /// <param name="baseState">Base state to compare</param>
    /// <param name="topState">Top state to compare</param>
    /// <returns>True if baseState is included in topState</returns>
    public static bool IsInState(
      this Enum baseState, Enum topState)
    {
      // The two values are ANDed as ints, so this is true when they share at least one flag bit.
      // Example: Busy = 2 and Any = 3 give 2 & 3 = 2, which is true. A zero member is never in any
      // state. Both values are unboxed as int, so both enums must be int-backed.
      return (((int)Enum.Parse(baseState.GetType(), baseState.ToString(), true) &
               (int)Enum.Parse(topState.GetType(), topState.ToString(), true)) > 0);
    }

    /// <summary>
    /// This method returns the string representation of an enum value for
    /// user interface rendering
    /// </summary>
    /// <param name="val">Enum value</param>
    /// <returns>String representation</returns>
    public static string ToEnumValueString(this Enum val)
    {
      // val must be a single named member, because the field is looked up by ToString. Without the
      // attribute, the member name is returned.
      object[] attrs = val.GetType().GetField(val.ToString())
              .GetCustomAttributes(typeof(EnumValueStringRepresentationAttribute), false);

      if (attrs.Length == 0)
        return val.ToString();
      else
        return ((EnumValueStringRepresentationAttribute)(attrs[0])).Text;
    }

    public static object ToAttributeItemValue(this Enum val)
    {
      object[] attrs = val.GetType().GetField(val.ToString())
              .GetCustomAttributes(typeof(AttributeItemValueAttribute), false);

      // Without the attribute, the numeric value is returned boxed as the enum's underlying type.
      // For example, a byte-backed enum yields a byte, not an int.
      Type enumType = Enum.GetUnderlyingType(val.GetType());
      object AttributeValue = 0;

      if (enumType == typeof(byte)) { AttributeValue = (byte)Enum.Parse(val.GetType(), val.ToString(), true);}
      else if (enumType == typeof(ushort)) { AttributeValue = (ushort)Enum.Parse(val.GetType(), val.ToString(), true); }
      else if (enumType == typeof(uint)) { AttributeValue = (uint)Enum.Parse(val.GetType(), val.ToString(), true); }
      else if (enumType == typeof(ulong)) { AttributeValue = (ulong)Enum.Parse(val.GetType(), val.ToString(), true); }
      else if (enumType == typeof(sbyte)) { AttributeValue = (sbyte)Enum.Parse(val.GetType(), val.ToString(), true); }
      else if (enumType == typeof(short)) { AttributeValue = (short)Enum.Parse(val.GetType(), val.ToString(), true); }
      else if (enumType == typeof(int)) { AttributeValue = (int)Enum.Parse(val.GetType(), val.ToString(), true); }
      else if (enumType == typeof(long)) { AttributeValue = (long)Enum.Parse(val.GetType(), val.ToString(), true); }

      if (attrs.Length == 0) 
        return AttributeValue;
      else
        return ((AttributeItemValueAttribute)(attrs[0])).Value;
    }
  }
}
