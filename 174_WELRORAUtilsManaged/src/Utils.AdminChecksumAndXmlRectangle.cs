using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Xml;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// True when the process runs as a 64-bit process.
        /// </summary>
        public static bool IsRunningIn64BitMode()
        {
            return Environment.Is64BitProcess;
        }

        /// <summary>
        /// True when the current Windows user is in the administrators group.
        /// </summary>
        public static bool IsAdmin()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// The largest value in the list that is at or below the given value.
        /// </summary>
        public static int GetBestMatchLowerOrEqual(IEnumerable<int> values, int value)
        {
            return values.Where(v => v <= value).Max();
        }

        /// <summary>
        /// The bytes without their trailing zero padding.
        /// </summary>
        public static byte[] Trim(byte[] data)
        {
            int length = data.Length;
            while (length > 0 && data[length - 1] == 0)
            {
                length--;
            }
            byte[] trimmed = new byte[length];
            Array.Copy(data, trimmed, length);
            return trimmed;
        }

        /// <summary>
        /// The checksum as 32-bit builds calculated it before 2020-03-11: the string hash codes of
        /// the runtime, combined with XOR from the given index on. It depends on the platform, which
        /// is why CalculateChecksumPlatformIndependent replaced it.
        /// </summary>
        public static int CalculateChecksumWithAlgorithmUsedBy32BitCodePriorTo20200311(string[] strings, int index)
        {
            var checksum = 0;
            for (; index < strings.Length; ++index)
            {
                checksum ^= strings[index].GetHashCode();
            }
            return checksum;
        }

        /// <summary>
        /// Writes the rectangle as one element with the text "X,Y,Width,Height" (invariant culture).
        /// </summary>
        public static void WriteElementRectangle(XmlWriter writer, string elementName, Rectangle rectangle)
        {
            writer.WriteElementString(elementName, string.Join(",",
                new[] { rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height }
                    .Select(v => v.ToString(CultureInfo.InvariantCulture))));
        }

        /// <summary>
        /// Reads the text of the current element written by WriteElementRectangle.
        /// </summary>
        public static Rectangle ReadElementRectangle(XmlReader reader)
        {
            int[] v = reader.ReadString().Split(',').Select(s => int.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
            return new Rectangle(v[0], v[1], v[2], v[3]);
        }
    }
}
