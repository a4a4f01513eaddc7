/*
 * Converts between byte buffers and other forms: marshalled structs, hex dumps with optional
 * addresses or ASCII columns, zero-terminated strings, fixed-length byte and char fields, hex text
 * parsed back into bytes, and printed polynomials. The ByteArray2A overloads form a chain. The
 * shorter forms fill in a start of zero, sixteen bytes per line or no address, and they all end in
 * the five-argument version, which does the formatting. String2Bytes writes fixed-length fields,
 * and MyBitConverter uses it; Bytes2String and CharArray2String read text back up to the first
 * zero. All members are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace WELRORA.NuGet.BinaryUtilities
{
    /// <summary>
    /// Utility functions for converting byte buffers to various datatypes.
    /// </summary>
    public static class UtilsDataConversion
    {
        /// <summary>
        /// Copies the whole buffer into memory from AllocHGlobal and lets the marshaller build T
        /// from it according to T's layout. The block is released with FreeHGlobal before the value
        /// is returned.
        /// </summary>
        public static T ByteArrayToStructure<T>(byte[] buffer) where T: struct
        {
            int size = buffer.Length;
            IntPtr nonManagedBuffer = Marshal.AllocHGlobal(size);
            Marshal.Copy(buffer, 0, nonManagedBuffer, size);
            T result = (T) (Marshal.PtrToStructure(nonManagedBuffer, typeof (T)));
            Marshal.FreeHGlobal(nonManagedBuffer);
            return result;
        }

        private static string ByteArray2AWithExplicitLength(byte[] ba, int length, bool printAddress)
        {
            return ByteArray2A(ba, length, 16, printAddress);
        }

        /// <summary>
        /// Print bytearray as hex formatted text lines with 16 bytes on a line.
        /// </summary>
        /// <param name="ba"></param>
        /// <returns></returns>
        public static string ByteArray2A(byte[] ba)
        {
            // A null array gives an empty string. Otherwise the whole array is printed, sixteen
            // bytes per line, with no addresses.
            if (ba != null)
                return ByteArray2AWithExplicitLength(ba, ba.Length);
            else return "";
        }

        public static string ByteArray2AWithExplicitLength(byte[] ba, int length)
        {
            return ByteArray2A(ba, length, 16);
        }

        public static string ByteArray2AWithoutSpaces(byte[] ba, int length, int nrOfBytesPerLine)
        {
            if (ba != null)
            {
                var builder = new StringBuilder();
                // length is used as given, so a length beyond ba.Length throws. A line break
                // follows every nrOfBytesPerLine-th byte, so eight bytes at four per line end in a
                // line break.
                for (int i = 0; i < length; i++)
                {
                    builder.Append(ba[i].ToString("X2"));
                    if (i%nrOfBytesPerLine == nrOfBytesPerLine - 1)
                        builder.AppendLine();
                }
                return builder.ToString();
            }
            return string.Empty;
        }

        private static string ByteArray2A(byte[] ba, int length, int nrOfBytesPerLine, bool printAddress)
        {
            return ByteArray2A(ba, 0, length, nrOfBytesPerLine, printAddress);
        }

        /// <summary>
        /// length becomes the exclusive end index, with a start of 0, so the first length bytes are
        /// printed.
        /// </summary>
        public static string ByteArray2A(byte[] ba, int length, int nrOfBytesPerLine)
        {
            return ByteArray2A(ba, 0, length, nrOfBytesPerLine);
        }

        public static string ByteArray2A(byte[] ba, int start, int end, int nrOfBytesPerLine)
        {
            return ByteArray2A(ba, start, end, nrOfBytesPerLine, false);
        }

        /// <summary>
        /// Formats ba[start] through ba[end - 1], so end is an exclusive index, not a count. n
        /// counts the bytes already on the current line. When n is zero a new line begins, with a
        /// line break before it unless it is the first line. With printAddress, the line then
        /// starts with offset i in hex and in decimal, so offset 16 shows as 0010 000016.
        /// </summary>
        public static string ByteArray2A(byte[] ba, int start, int end, int nrOfBytesPerLine, bool printAddress)
        {
            int n = 0;
            if (ba != null)
            {
                var builder = new StringBuilder();
                for (int i = start, j = 0; i < end; i++, j++)
                {
                    if (n != 0)
                    {
                        builder.Append(' ');
                    }
                    else
                    {
                        if (j != 0)
                        {
                            builder.AppendLine();
                        }
                        if (printAddress)
                        {
                            builder.AppendFormat("{0:X4}", i);
                            builder.Append(' ');
                            builder.AppendFormat("{0:D6}", i);
                            builder.Append(' ');
                        }
                    }
                    builder.Append(ba[i].ToString("X2"));
                    // Line breaks follow j, the count from start, so each line holds
                    // nrOfBytesPerLine bytes whatever start is. At 16 per line, a j of 15 resets
                    // n, and the next byte opens a new line.
                    if (j%nrOfBytesPerLine == nrOfBytesPerLine - 1)
                    {
                        n = 0;
                    }
                    else
                    {
                        ++n;
                    }
                }
                return builder.ToString();
            }
            return string.Empty;
        }

        public static string ByteArray2AWithAscii(byte[] ba, int length, int nrOfBytesPerLine)
        {
            if (ba != null)
            {
                var builder = new StringBuilder();
                Int32 i = 0;
                Int32 j = 0;
                // Because the loop is do-while, at least one line is written even when length is
                // zero. Each line holds nrOfBytesPerLine hex fields and then the matching
                // characters, with printable bytes shown as themselves and the rest as a dot. Past
                // length, three spaces and one space keep the ASCII column lined up, so 20 bytes
                // at 16 per line end with 4 bytes and 12 blank fields.
                do
                {
                    if (j != 0)
                    {
                        builder.Append(Environment.NewLine);
                    }
                    var hex = new StringBuilder();
                    var ascii = new StringBuilder();
                    for (Int32 n = 0; n < nrOfBytesPerLine; n++)
                    {
                        if (j < length)
                        {
                            byte b = ba[j];
                            if (n != 0)
                            {
                                hex.Append(' ');
                            }
                            hex.Append(b.ToString("X2"));
                            if (IsAscii(b))
                            {
                                ascii.Append((Char) b);
                            }
                            else
                            {
                                ascii.Append('.');
                            }
                        }
                        else
                        {
                            hex.Append("   ");
                            ascii.Append(' ');
                        }
                        j++;
                    }
                    builder.Append(hex);
                    builder.Append(' ');
                    builder.Append(ascii);
                    i += nrOfBytesPerLine;
                } while (i < length);
                return builder.ToString();
            }
            return "";
        }

        public static string ByteArray2Ascii(byte[] ba, int length, int nrOfBytesPerLine)
        {
            int n = 0;
            if (ba != null)
            {
                var builder = new StringBuilder();
                // Writes one character per byte, using a dot for bytes that IsAscii rejects, and
                // breaks the line after every nrOfBytesPerLine-th byte.
                for (int i = 0; i < length; i++)
                {
                    if (n != 0)
                    {
                        builder.Append(" ");
                    }
                    if (IsAscii(ba[i]))
                    {
                        builder.Append((char) ba[i]);
                    }
                    else
                    {
                        builder.Append('.');
                    }
                    if (i%nrOfBytesPerLine == nrOfBytesPerLine - 1)
                    {
                        builder.AppendLine();
                        n = 0;
                    }
                }
                return builder.ToString();
            }
            return "";
        }

        /// <summary>
        /// Printable ASCII characters are in the range is 32 to 127 inclusive.
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool IsAscii(byte b)
        {
            if (b < 32 || b > 127)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Is array filled with only 0x00s?
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static bool AreNull(byte[] bytes)
        {
            // An empty array has no non-zero byte, so it returns true. A null array throws from
            // foreach.
            foreach (byte item in bytes)
            {
                if (item != 0x00)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Is array filled with only printable ASCII characters?
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static bool AreAscii(byte[] bytes)
        {
            Int32 index = 0;
            foreach (byte b in bytes)
            {
                if (!IsAscii(b))
                {
                    // Before returning false, logs through Trace the index and value of the first
                    // unprintable byte, together with a hex dump of the whole array.
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                                                  "AreAscii: bytes[{0}] = {1:X2} of byte array '{2}' is not considered ASCII", 
                                                  index,
                                                  b, 
                                                  ByteArray2A(bytes)));
                    return false;
                }
                ++index;
            }
            return true;

        }

        public static string BytesToHexString(byte[] bytes)
        {
            var sb = new StringBuilder();
            // Writes each byte as upper-case hex with a 0x prefix, separated by spaces, so {1,
            // 171} gives "0x01 0xAB". An empty array gives an empty string.
            for (int n = 0; n < bytes.Length; n++)
            {
                if (n == 0)
                {
                    sb.Append("0x");
                }
                else
                {
                    sb.Append(" 0x");
                }
                sb.Append(bytes[n].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Converts each byte to a character as is, stopping at the first 0x00.
        /// </summary>
        /// <param name="ba">Input array of bytes</param>
        /// <param name="startpos">Starting offset</param>
        /// <param name="length">How much of the input array of bytes to extract from</param>
        /// <returns></returns>
        public static string Bytes2String(byte[] ba, int startpos, int length)
        {
            // A null array, or a range whose startpos + length runs past the end, gives an empty
            // string rather than an exception. Each byte becomes the char with the same code, so
            // bytes above 127 map to U+0080 through U+00FF and are not decoded as UTF-8.
            if (ba != null)
            {
                // weed out the simple exceptions
                if (!(startpos + length > ba.Length))
                {
                    var sb = new StringBuilder();
                    for (int i = startpos; i < startpos + length; i++)
                    {
                        byte _byte = ba[i];
                        // Copying stops at the first zero byte, so "AB" stored in a zero-padded
                        // field reads back as "AB".
                        if (_byte != 0x00ul)
                        {
                            sb.Append((Char)_byte);
                        }
                        else
                            break;
                    }
                    return sb.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// The string is copied as is; no case conversion such as String.ToLower is done. This behaviour
        /// must be coded out by the individual programmers in their respective projects.
        /// </summary>
        /// <param name="ba"></param>
        /// <param name="startpos"></param>
        /// <param name="length"></param>
        /// <param name="s"></param>
        /// <param name="fillCharacter"></param>
        public static void String2Bytes(byte[] ba, int startpos, int length, string s, byte fillCharacter)
        {
            if (ba == null)
            {
                throw new ArgumentNullException("ba");
            }
            if (startpos + length > ba.Length)
            {
                throw new ArgumentException("startpos + length > ba.Length");
            }

            // try to convert the string to a fixed length byte array with the specified filler character for the empty trailing cells
            // we support null strings
            if (s != null)
            {
                // Encodes as UTF-8, so a non-ASCII character takes more than one byte, and a cut
                // at length can split such a character. Shorter results are padded, so "AB" with
                // length 4 and fill 0x20 gives 41 42 20 20.
                var encoding = Encoding.UTF8;
                var actual = encoding.GetBytes(s);
                for (int n = 0; n < length; n++)
                {
                    if (n < actual.Length)
                    {
                        ba[startpos + n] = actual[n];
                    }
                    else
                    {
                        ba[startpos + n] = fillCharacter;
                    }
                }
            }
            else
            {
                // A null string fills the whole field with fillCharacter.
                for (int n = 0; n < length; n++)
                {
                    ba[startpos + n] = fillCharacter;
                }
            }
        }

        public static char[] String2CharArray(string s, Int32 n)
        {
            // Always returns exactly n characters. Longer strings are cut to n, and shorter ones
            // are padded with '\0', so "ab" with n 4 gives a, b, \0, \0. A null s throws on
            // s.Length.
            if (s.Length == n)
            {
                return s.ToCharArray();
            }
            else
            {
                var result = new char[n];
                var workingArray = s.ToCharArray();
                if (workingArray.Length > n)
                {
                    for (int i = 0; i < n; i++)
                    {
                        result[i] = workingArray[i];
                    }
                }
                else
                {
                    int i;
                    for (i = 0; i < workingArray.Length; i++)
                    {
                        result[i] = workingArray[i];
                    }
                    for (; i < n; i++)
                    {
                        result[i] = '\0';
                    }
                }
                return result;
            }
        }

        public static byte[] ReadHexFile(string path)
        {
            var res = new List<byte>();
            // Parses each line as space-separated hex pairs and joins all the bytes in file order.
            // A blank line adds nothing.
            string[] lines = File.ReadAllLines(path);
            foreach (string line in lines)
            {
                List<byte> list = ParseHexString(line);
                res.AddRange(list);
            }
            return res.ToArray();
        }

        /// <summary>
        /// Will accept a string like "AA BB CC" i.e. a space separated byte values formatted as hex characters
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static List<byte> ParseHexString(string s)
        {
            var res = new List<byte>();
            int i = 0;
            while (i < s.Length)
            {
                // Reads two characters and then skips one separator, so "AA BB CC" gives three
                // bytes. An unfinished last pair, as in "AA B", makes Substring throw, and a pair
                // that is not hex makes byte.Parse throw.
                string subs = s.Substring(i, 2);
                byte b = byte.Parse(subs, NumberStyles.HexNumber);
                res.Add(b);
                i += 3;
            }
            return res;
        }

        /// <summary>
        /// Will accept a string "AABBCC" i.e. byte values formatted as hex characters side by side without any spaces in between them
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static List<byte> ParseHexStringWithoutWhiteSpace(string s)
        {
            var res = new List<byte>();
            int i = 0;
            while (i < s.Length)
            {
                // A string of odd length throws at its last Substring. Any whitespace must be
                // taken out first, for example with RemoveAllWhiteSpace.
                string subs = s.Substring(i, 2);
                byte b = byte.Parse(subs, NumberStyles.HexNumber);
                res.Add(b);
                i += 2;
            }
            return res;
        }

        public static string RemoveAllWhiteSpace(string s)
        {
            return System.Text.RegularExpressions.Regex.Replace(s, @"\s+", "");
        }

        public static string CharArray2String(char[] a)
        {
            var builder = new StringBuilder();
            foreach (char c in a)
            {
                // Stops at the first '\0', which matches the padding that String2CharArray adds.
                if (c == '\0')
                {
                    break;
                }
                else
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        public static string PolynomeToString(double[] factors)
        {
            return PolynomeToString(factors, "y", "x");
        }

        /// <summary>
        /// Reads factors as coefficients from the highest power down, so the last element is the
        /// constant term. Zero coefficients are skipped, and index counts the terms written so that
        /// " + " goes only between them. For example, {2, 0, 1} gives "y = 2•x² + 1". Powers above
        /// 3 use ^, a negative coefficient prints as "+ -3", and if every coefficient is zero only
        /// "y = " is returned.
        /// </summary>
        public static string PolynomeToString(double[] factors, string y, string x)
        {
            int index = 0;
            var builder = new StringBuilder();
            builder.Append(string.Format("{0} = ", y));
            for (int i = 0; i < factors.Length; i++)
            {
                double d = factors[i];
                var power = (factors.Length - 1) - i;
                if (d != 0)
                {
                    if (index++ != 0)
                    {
                        builder.Append(" + ");
                    }
                    switch (power)
                    {
                        case 3:
                            builder.AppendFormat(CultureInfo.InvariantCulture, "{0}•{1}³", d, x);
                            break;

                        case 2:
                            builder.AppendFormat(CultureInfo.InvariantCulture, "{0}•{1}²", d, x);
                            break;

                        case 1:
                            builder.AppendFormat(CultureInfo.InvariantCulture, "{0}•{1}", d, x);
                            break;
                        case 0:
                            builder.AppendFormat(CultureInfo.InvariantCulture, "{0}", d);
                            break;
                        default:
                            builder.AppendFormat(CultureInfo.InvariantCulture, "{0}•{1}^{2}", d, x, power);
                            break;
                    }
                }
            }
            return builder.ToString();
        }
    }
}
