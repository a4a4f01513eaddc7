using System;
using System.IO;
using System.Linq;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Index of value in values, -1 when it is not there.
        /// </summary>
        public static int GetIndex<T>(T[] values, T value)
        {
            return Array.IndexOf(values, value);
        }

        /// <summary>
        /// The value of values nearest to value.
        /// </summary>
        public static double GetClosestMatch(double[] values, double value)
        {
            return values.OrderBy(v => Math.Abs(v - value)).First();
        }

        /// <summary>
        /// The smallest value of values that is not below value; the largest of values when all are
        /// below it.
        /// </summary>
        public static double GetClosestMatchHigherOnly(double[] values, double value)
        {
            var higher = values.Where(v => v >= value).ToArray();
            return higher.Length > 0 ? higher.Min() : values.Max();
        }

        /// <summary>
        /// True when both arrays hold the same bytes, or both are null.
        /// </summary>
        public static bool Compare(byte[] a, byte[] b)
        {
            if (a == null || b == null)
                return a == b;
            return a.SequenceEqual(b);
        }

        /// <summary>
        /// Throws <see cref="ArraysNotEqualException"/> unless both arrays hold the same bytes.
        /// </summary>
        public static void ThrowIfNotEqual(byte[] expected, byte[] actual)
        {
            if (!Compare(expected, actual))
            {
                throw new ArraysNotEqualException(string.Format("Read back {0} bytes differ from the {1} written",
                    actual == null ? 0 : actual.Length, expected == null ? 0 : expected.Length));
            }
        }

        /// <summary>
        /// The name with every character a file name can't hold replaced by '_'.
        /// </summary>
        public static string mkValidFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// <see cref="WELRORA.NuGet.BinaryUtilities.UtilsDataConversion.PolynomeToString(double[], string, string)"/>.
        /// </summary>
        public static string PolynomeToString(double[] factors, string y, string x)
        {
            return WELRORA.NuGet.BinaryUtilities.UtilsDataConversion.PolynomeToString(factors, y, x);
        }
    }
}
