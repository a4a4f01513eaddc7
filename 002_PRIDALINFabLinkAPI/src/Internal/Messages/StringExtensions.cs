/*
 * Converts between text values tagged with a SEMI format code and typed .NET objects, in both
 * directions. The codes written by ObjectToSemi are the ones SemiToObject reads back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIDALIN.FabLink.VFLCommunication;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Format codes match case-sensitively. An unknown code, including A and B, returns the
        /// input string unchanged. Numeric parse failures throw FormatException or
        /// OverflowException, for example "300" with U1.
        /// </summary>
        public static object SemiToObject(this string value, string format)
        {
            bool ParseBooleanValue(string d)
            {
                if (bool.TryParse(d, out var b))
                    return b;
                // Anything bool.TryParse rejects counts as true except "0". So "1" and "" give
                // true, "0" gives false, and "False" parses as false.
                return d != "0";
            }

            switch (format)
            {
                // Integer parsing uses the current culture, while F4 and F8 below use the
                // invariant culture, so "1.5" reads the same on every machine.
                case "U1":
                    return byte.Parse(value);
                case "U2":
                    return ushort.Parse(value);
                case "U4":
                    return uint.Parse(value);
                case "U8":
                    return ulong.Parse(value);

                case "I1":
                    return sbyte.Parse(value);
                case "I2":
                    return short.Parse(value);
                case "I4":
                    return int.Parse(value);
                case "I8":
                    return long.Parse(value);

                case "F4":
                    return float.Parse(value, CultureInfo.InvariantCulture);
                case "F8":
                    return double.Parse(value, CultureInfo.InvariantCulture);

                case "BOOLEAN":
                    return ParseBooleanValue(value);

                default:
                    return value;
            }
        }

        public static (string format, string value) ObjectToSemi(this object value)
        {
            switch (value)
            {
                case bool d:
                    // Booleans go out as "1" or "0", which ParseBooleanValue reads back as true
                    // and false.
                    return ("BOOLEAN", (d ? 1 : 0).ToString());

                case byte d:
                    return ("U1", d.ToString());
                case ushort d:
                    return ("U2", d.ToString());
                case uint d:
                    return ("U4", d.ToString());
                case ulong d:
                    return ("U8", d.ToString());

                case sbyte d:
                    return ("I1", d.ToString());
                case short d:
                    return ("I2", d.ToString());
                case int d:
                    return ("I4", d.ToString());
                case long d:
                    return ("I8", d.ToString());

                case float d:
                    // The invariant culture keeps a dot decimal separator, matching the invariant
                    // parse in SemiToObject, so 3.5f round-trips as "3.5".
                    return ("F4", d.ToString(CultureInfo.InvariantCulture));
                case double d:
                    return ("F8", d.ToString(CultureInfo.InvariantCulture));

                case string d:
                    return ("A", d);

                // byte[] is matched first even though it also implements IEnumerable<byte>, so
                // arrays go straight to ByteArrayToString. Any other byte sequence is copied into
                // an array first.
                case byte[] d:
                    return ("B", SemiValue.ByteArrayToString(d));
                case IEnumerable<byte> d:
                    return ("B", SemiValue.ByteArrayToString(d.ToArray()));

                // Unsupported types throw ArgumentException. A null value matches no type pattern
                // and lands here too, where the GetType call throws NullReferenceException.
                default:
                    throw new ArgumentException($"The type {value.GetType().FullName} is not supported.", nameof(value));
            }
        }
    }
}
