/*
 * Reads a second-order-section filter's numerator and denominator from header text, line by line.
 * A const real64_t NUM or DEN declaration starts collecting numbers, and its closing "};" ends the
 * collection. The collected rows are then multiplied into one polynomial. Either array may come
 * first, and the method returns as soon as both are read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace WELRORA.SharedClasses
{
    internal static partial class Read_MATLAB_FilterDefinition_h
    {
        // assuming the line "* Filter Structure: Direct-Form I, Second-Order Sections" has been read
        /// <summary>
        /// Reads the section coefficients of a direct-form I second-order-section filter, given in
        /// the header as "const real64_t NUM[sections][3] = {...};" and "DEN[sections][3]". The
        /// rows are multiplied out: num holds the convolution of the sections' b0,b1,b2 rows, and
        /// den that of their a0,a1,a2 rows.
        /// </summary>
        private static void ReadDirectFormI_SecondOrderSections(TextReader textReader, out double[] num, out double[] den)
        {
            num = null;
            den = null;
            List<double> current = null;
            int expected = 0;
            bool readingNum = false;

            string line;
            while ((line = textReader.ReadLine()) != null)
            {
                line = line.Trim().ToLowerInvariant();
                if (current == null)
                {
                    var declaration = Regex.Match(line, @"^const\s+real64_t\s+(num|den)((\[\s*\d+\s*\])+)");
                    if (!declaration.Success)
                        continue;
                    readingNum = declaration.Groups[1].Value == "num";
                    // The declared sizes multiply to the coefficient count; for example, [2][3]
                    // gives 2*3 = 6.
                    expected = 1;
                    foreach (Match size in Regex.Matches(declaration.Groups[2].Value, @"\d+"))
                        expected *= int.Parse(size.Value, CultureInfo.InvariantCulture);
                    current = new List<double>();
                    // Only the text after '=' is scanned, so the bracketed sizes are not read as
                    // coefficients.
                    line = line.Substring(line.IndexOf('=') + 1);
                }

                // Numbers on the same line as the closing "};" still count, because the whole line
                // is split before the end check below.
                bool end = line.Contains("};");
                foreach (var token in line.Split(new[] { ',', '{', '}', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Tokens that do not parse as numbers are skipped without error.
                    if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                        current.Add(value);
                }

                if (end)
                {
                    if (current.Count != expected)
                        throw new FilterFormatException(string.Format(CultureInfo.InvariantCulture, "Expected {0} coefficients but read {1}", expected, current.Count));
                    List<double> product = new List<double>();
                    // Each group of three values is one section, so 6 values give rows starting at
                    // 0 and 3. A shorter last row is taken as it is.
                    for (int row = 0; row < current.Count; row += 3)
                        DspFilterDefinedByCoefficients.MultiplyPolynomial(product, current.GetRange(row, Math.Min(3, current.Count - row)), 1.0);
                    if (readingNum)
                        num = product.ToArray();
                    else
                        den = product.ToArray();
                    // Clearing current makes the following lines search for the other declaration
                    // again.
                    current = null;
                    if (num != null && den != null)
                        return;
                }
            }
            // Reached when the text ends before both arrays were closed.
            throw new FilterFormatException("Numerator or denominator of the second-order sections missing");
        }
    }
}
