/*
 * Parses MATLAB-generated C header text describing a filter. The main reader scans lines for a
 * filter-structure line, maps its text to a filter type through ReadMATLABFilterStructureHelper,
 * and on reaching the stability line hands the same TextReader to a type-specific reader that
 * collects the coefficient arrays. The structure line must therefore come before the stability
 * line, and the coefficient arrays must follow it. Format problems surface as
 * FilterFormatException.
 */
using System;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using WELRORA.UtilsManaged;
using System.Globalization;
using System.Diagnostics;
using System.CodeDom;
using WELRORA.CondorSigma;
using WELRORA.TesterInterface;

namespace WELRORA.SharedClasses
{
    using Matlab_FilterType = WELRORA.TesterInterface.DspFilterDefinedByCoefficientsType;

    internal static class ReadMATLABFilterStructureHelper
    {
        /// <summary>
        /// Expects text already lowercased by the caller; only four structure names are recognized,
        /// matched exactly including commas and parentheses, and any other text throws instead of
        /// returning Unknown.
        /// </summary>
        public static Matlab_FilterType a2DspFilterDefinedByCoefficientsType(string lowerCaseFilterType)
        {
            Trace.WriteLine(String.Format("filterStructure '{0}' detected", lowerCaseFilterType));
            switch (lowerCaseFilterType)
            {
                case "direct-form i, second-order sections":
                    return Matlab_FilterType.Direct_Form_I_Second_Order_Sections;
                case "direct-form ii":
                    return Matlab_FilterType.Direct_Form_II;
                case "lattice autoregressive moving-average (arma)":
                    return Matlab_FilterType.Lattice_Autoregressive_Moving_Average;
                case "direct-form ii, second-order sections":
                    return Matlab_FilterType.Direct_Form_II_Second_Order_Sections;
                default:
                    throw new FilterFormatException(String.Format("Reading filter of type '{0}' not yet implemented", lowerCaseFilterType));
            }
        }
    }

    internal static partial class Read_MATLAB_FilterDefinition_h
    {
        /// <summary>
        /// Reads a MATLAB Filter definition file,
        /// produced by MATLAB SYNTHESIS TOOL HDL Coder
        /// Documentation: 'Generate Fixed-Point C efficient coefficients'.pdf
        /// file name: mw_fdhdlcoefgenweb.pdf
        /// </summary>
        /// <param name="textReader">Contains the definition of the filter to be read</param>
        /// <param name="num">Returned numerator of the filter</param>
        /// <param name="den">Returned denominator of the filter</param>
        /// <param name="dspFilterDefinedByCoefficientsType">The filter type as deducted from the line "Filter Structure"</param>
        /// <param name="stable">true if the string "Stable: yes" is read</param>
        /// <returns></returns>
        internal static void Read_MATLAB_FilterDefinition(TextReader textReader, out Double[] num, out Double[] den,
            out Matlab_FilterType dspFilterDefinedByCoefficientsType, out bool stable)
        {
            // Unknown stays in place if no structure line comes before the stability line, which
            // then leads to the not-implemented exception below.
            dspFilterDefinedByCoefficientsType = Matlab_FilterType.Unknown;

            string line;

            while ((line = textReader.ReadLine()) != null)
            {
                // Blank lines and lines holding only % are skipped; every other line is
                // lowercased, so the matches below and the structure names are case-insensitive.
                line = line.Trim();
                if (String.IsNullOrEmpty(line))
                    continue;
                if (line.Equals("%"))
                    continue;

                line = line.ToLowerInvariant();
                if (line.Contains("filter structure"))
                {
                    // Greedy groups put the text after the last colon and space into group 3, e.g.
                    // * filter structure: direct-form ii yields direct-form ii; a later structure
                    // line overrides an earlier one.
                    Match match = Regex.Match(line, @"(.*)filter structure(.*): (.*)", RegexOptions.IgnoreCase);
                    if (match.Groups.Count >= 4)
                    {
                        dspFilterDefinedByCoefficientsType = ReadMATLABFilterStructureHelper.a2DspFilterDefinedByCoefficientsType(match.Groups[3].Value);
                    }
                    else
                    {
                        throw new FilterFormatException(String.Format("Line '{0}' cannot be interpreted right", line));
                    }
                }
                else if (line.StartsWith("* stable"))
                {
                    // For example * stable: yes gives stable true; any other value, no included,
                    // gives false.
                    Match match = Regex.Match(line, @"(.*)stable(.*): (.*)", RegexOptions.IgnoreCase);
                    if (match.Groups.Count >= 4)
                    {
                        string stabilityString = match.Groups[3].Value;
                        stable = stabilityString == "yes";
                        Trace.WriteLine(String.Format("stable = {0}", stable));
                        // The stability line marks where coefficient reading begins, and each case
                        // returns at once, so the lines after it are consumed by that reader and
                        // not by this loop; any type without a case here, Unknown included,
                        // throws.
                        switch (dspFilterDefinedByCoefficientsType)
                        {
                            case Matlab_FilterType.Direct_Form_I_Second_Order_Sections:
                                ReadDirectFormI_SecondOrderSections(textReader, out num, out den);
                                return;
                            case Matlab_FilterType.Direct_Form_II:
                                ReadDirectFormII(textReader, out num, out den);
                                return;
                            case Matlab_FilterType.Lattice_Autoregressive_Moving_Average:
                                ReadLattice(textReader, out num, out den);
                                return;
                            default:
                                throw new FilterFormatException(String.Format("Reading filter of type '{0}' not yet implemented", dspFilterDefinedByCoefficientsType));
                        }
                    }
                    else
                    {
                        throw new FilterFormatException(String.Format("Line '{0}' cannot be interpreted right", line));
                    }
                }
            }
            // Reaching the end of input without a stability line throws, even when a structure
            // line was seen.
            throw new FilterFormatException("File does not contain the expected line that starts with 'Stable'");
        }

        // assuming the line "* Filter structure: Lattice ARMA" has been read
        private static void ReadLattice(TextReader textReader, out Double[] num, out Double[] den)
        {
            // Lattice headers hold real32_t arrays named k and v, returned as numerator and
            // denominator in that order.
            ReadMATLABFilterStructure(textReader, out num, out den, "k", "v", "real32_t");
        }

        // assuming the line "* Filter structure: Direct-Form II" has been read
        private static void ReadDirectFormII(TextReader textReader, out Double[] num, out Double[] den)
        {
            // Direct-Form II headers hold real64_t arrays named num and den.
            ReadMATLABFilterStructure(textReader, out num, out den, "num", "den", "real64_t");
        }

        private static void ReadMATLABFilterStructure(TextReader textReader, out Double[] num, out Double[] den,
            string nameNumeratorArray, string nameDenominatorArray, string dataType)
        {
            // Only one array is collected at a time: the flags switch between scanning for a
            // declaration and collecting its values, and nextValueIndex is shared by both arrays.
            bool num_read = false;
            bool den_read = false;

            num = null;
            den = null;

            // the next index to store read double into array num or den
            int nextValueIndex = 0;
            // Prefixes such as const real64_t num[ are matched with StartsWith on the untrimmed
            // line, so a declaration must begin at the first column.
            String numStart = String.Format("const {0} {1}[", dataType, nameNumeratorArray).ToLower();
            String denStart = String.Format("const {0} {1}[", dataType, nameDenominatorArray).ToLower();

            string line;

            // The loop runs to the end of the input; an array whose declaration never appears is
            // returned as null.
            while ((line = textReader.ReadLine()) != null)
            {
                line = line.ToLowerInvariant();
                if (den_read)
                {
                    // A line containing }; ends the array and its own values are not parsed, so
                    // the closing brace must sit on a line after the last value.
                    if (line.Contains("};"))
                    {
                        den_read = false;
                    }
                    else
                    {
                        line.Trim();
                        foreach (String valueString in line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            double value;
                            // Each comma-separated token that parses as a float is stored at the
                            // next index; tokens that do not parse, such as a lone {, are skipped,
                            // and more values than the declared size throw
                            // IndexOutOfRangeException.
                            if (Double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                            {
                                den[nextValueIndex++] = value;
                            }
                        }
                    }
                }
                else if (num_read)
                {
                    if (line.Contains("};"))
                    {
                        num_read = false;
                    }
                    else
                    {
                        line.Trim();
                        foreach (String valueString in line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            double value;
                            if (Double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                            {
                                num[nextValueIndex++] = value;
                            }
                        }
                    }
                }
                else if (line.StartsWith(numStart))
                {
                    // Group 2 is the size between the brackets, e.g. const real64_t num[3] = {
                    // gives 3, which sizes the array and resets the index; values on the
                    // declaration line itself are not read, and a non-numeric size throws.
                    Match match = Regex.Match(line, @"(.*)\[(.*)\]", RegexOptions.IgnoreCase);
                    if (match.Groups.Count >= 3)
                    {
                        int num_size;
                        if (int.TryParse(match.Groups[2].Value, out num_size))
                        {
                            num = new double[num_size];
                            num_read = true;
                            nextValueIndex = 0;
                        }
                        else
                        {
                            throw new FilterFormatException();
                        }
                    }
                    else
                    {
                        throw new FilterFormatException();
                    }
                }
                else if (line.StartsWith(denStart))
                {
                    // The denominator declaration is handled the same way, with its own size and a
                    // reset index.
                    Match match = Regex.Match(line, @"(.*)\[(.*)\]", RegexOptions.IgnoreCase);
                    if (match.Groups.Count >= 3)
                    {
                        int densize;
                        if (int.TryParse(match.Groups[2].Value, out densize))
                        {
                            den = new double[densize];
                            den_read = true;
                            nextValueIndex = 0;
                        }
                        else
                        {
                            throw new FilterFormatException();
                        }
                    }
                    else
                    {
                        throw new FilterFormatException();
                    }
                }
            }
        }
    }
}
