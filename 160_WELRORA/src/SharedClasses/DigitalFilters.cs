/*
 * Defines digital filters that turn an array of samples into a new filtered array. There is one
 * second-order (biquad) section, a cascade of such sections parsed from a filter-definition text
 * export, and an older XML-serializable filter description that can be mapped to runtime filter
 * objects. The parser reads header lines for the filter structure and stability, then reads the
 * SOS matrix rows into sections and the scale values into a list. Applying the cascade folds each
 * scale value into its section's numerator, feeds each section's output into the next, and then
 * multiplies by a trailing gain. Equality, hashing and text output are defined by value for all
 * three types.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using WELRORA.Interfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// One second-order IIR section: numerator holds b0, b1, b2 and denominator holds a0, a1, a2.
    /// Apply expects a0 to be normalized to 1.
    /// </summary>
    public class BiQuadFilterSection : IEquatable<BiQuadFilterSection>, IDigitalFilter0
    {
        /// <summary>
        /// numerator
        /// </summary>
        public double[] numerator = new double[3];

        /// <summary>
        /// denominator
        /// </summary>
        public double[] denominator = new double[3];

        /// <summary>
        /// Both constants are 3, the length of the numerator and denominator arrays.
        /// </summary>
        internal const int expectedNrOfNullPoints = 3;
        internal const int expectedNrOfPoles = 3;

        /// <summary>
        /// Runs a Direct Form II recurrence. x_used is the internal state w[n] = x[n] - a1*w[n-1] -
        /// a2*w[n-2], x_new and x_last hold w[n-1] and w[n-2], and the output is y[n] = b0*w[n] +
        /// b1*w[n-1] + b2*w[n-2]. A new array is returned and the input is not written. An empty
        /// input throws at x[0].
        /// </summary>
        public double[] Apply(double[] x)
        {
            double b0 = this.numerator[0];
            double b1 = this.numerator[1];
            double b2 = this.numerator[2];

            // Seeds the state with the steady-state value for a constant input equal to the first
            // sample, which reduces the start-up transient. The division is infinite or NaN when
            // a0 + a1 + a2 is 0.
            double x_new = x[0] / (this.denominator[0] + this.denominator[1] + this.denominator[2]);
            // Both delay slots get the same seed. Example: b = {1,0,0}, a = {1,-0.5,0}, x = {2,2}
            // gives a seed of 2/0.5 = 4. The first step gives x_used = 2 + 0.5*4 = 4 and y[0] = 4,
            // which already equals the DC gain 2 times the input 2.
            double x_last = x_new;

            double[] y = new double[x.Length];
            // The recurrence never uses a0, so it is only correct for normalized coefficients, and
            // the assert flags any other value.
            Trace.Assert(this.denominator[0] == 1.0);
            double a1 = this.denominator[1];
            double a2 = this.denominator[2];

            for (int i = 0; i < x.Length; i++)
            {
                double x_used = x[i] - a1 * x_new - a2 * x_last;

                y[i] = b0 * x_used + b1 * x_new + b2 * x_last;

                // Shift the delay line; x_last must take the old x_new before x_new is
                // overwritten, or both slots would hold the same value.
                x_last = x_new;
                x_new = x_used;
            }
            return y;
        }

        #region Equals + GetHashCode + ToString
        public override bool Equals(object other)
        {
            // Any non-section argument, including null, is unequal.
            if (!(other is BiQuadFilterSection))
            {
                return false;
            }
            return Equals((BiQuadFilterSection)other);
        }

        public bool Equals(BiQuadFilterSection other)
        {
            // Equality depends only on the two coefficient lists, compared numerator first.
            if (!Utils.CompareLists(numerator, other.numerator))
            {
                return false;
            }
            if (!Utils.CompareLists(denominator, other.denominator))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // All six coefficient hashes are combined with XOR, so the result does not depend on
            // which position a value sits in.
            int hash_code = 0;
            if (numerator != null)
            {
                foreach (double value in numerator)
                {
                    hash_code = hash_code ^ value.GetHashCode();
                }
            }
            if (denominator != null)
            {
                foreach (double value in denominator)
                {
                    hash_code = hash_code ^ value.GetHashCode();
                }
            }
            return hash_code;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Writes six fields, each a round-trip ("R") invariant-culture number padded to 20
            // characters and followed by ';'.
            foreach (double value in numerator)
            {
                sb.Append(value.ToString("R", CultureInfo.InvariantCulture).PadRight(20));
                sb.Append(';');
            }
            foreach (double value in denominator)
            {
                sb.Append(value.ToString("R", CultureInfo.InvariantCulture).PadRight(20));
                sb.Append(';');
            }
            return sb.ToString();
        }
        #endregion
    }

    /// <summary>
    /// A cascade of biquad sections with per-section scale values, plus the filter type and
    /// stability flag read from the file header.
    /// </summary>
    public class DirectFormSecondOrderSections : IEquatable<DirectFormSecondOrderSections>, IDigitalFilter0
    {
        public DspFilterDefinedByCoefficientsType DspFilterDefinedByCoefficientsType;
        public bool Stable;
        public List<double> ScaleValues;
        public List<BiQuadFilterSection> BiQuadFilterSections;

        /// <summary>
        /// The file must end in .fcf (compared after ToLower) or an ArgumentException is thrown
        /// before opening it. The reader and file are closed when parsing returns or throws.
        /// </summary>
        public static DirectFormSecondOrderSections From_MATLAB_FilterDefinition(string fileName)
        {
            if (System.IO.Path.GetExtension(fileName).ToLower() != ".fcf")
            {
                throw new ArgumentException("DirectFormSecondOrderSections are usually defined in .fcf files?");
            }
            using (System.IO.StreamReader textReader = new System.IO.StreamReader(fileName))
            {
                return ReadDirectFormI_or_II_SecondOrderSections(textReader);

            }
        }

        public static DirectFormSecondOrderSections From_MATLAB_FilterDefinition(System.IO.Stream stream)
        {
            // Disposing the StreamReader also closes the stream passed in.
            using (System.IO.StreamReader textReader = new System.IO.StreamReader(stream))
            {
                return ReadDirectFormI_or_II_SecondOrderSections(textReader);
            }
        }

        /// <summary>
        /// Read the definition of a MaLAB filter of type DirectFormI_or_II_SecondOrderSections
        /// Also known as: SectionalFilter, I_DirectFormSecondOrderSections, I_DirectFormSecondOrderSections
        /// 
        /// The Matlab filter comes as text lines starting with a #
        /// After these lines the filter is defined. Looks as follows:
        /// 
        /// SOS MATRIX:
        ///  1.0000000000000000E+0000 -8.2472675240128370E-0001  1.0000000000000000E+0000  1.0000000000000000E+0000 -8.0377344474603443E-0001  1.8922155723781136E-0001
        ///  1.0000000000000000E+0000 -5.2193722542736798E-0001  1.0000000000000000E+0000  1.0000000000000000E+0000  7.4853378890172570E-0001  2.3353355157644763E-0001
        ///  1.0000000000000000E+0000 -1.3081208908256173E-0001  1.0000000000000000E+0000  1.0000000000000000E+0000  1.3275662284494841E+0000  7.0306529295041333E-0001
        /// Scale Values:
        ///  7.1401424286927648E-0003
        ///  2.7876186469104215E+0000
        ///  6.8987598863420474E-0001
        ///  1.0000000000000000E+0000
        /// 
        /// All others lines are comments or ignored
        /// </summary>
        /// <param name="textReader"></param>
        public static DirectFormSecondOrderSections ReadDirectFormI_or_II_SecondOrderSections(System.IO.TextReader textReader)
        {
            // Stays Unknown until a filter-structure line is seen. The type check at the stable
            // line relies on that line coming earlier in the input.
            DspFilterDefinedByCoefficientsType dspFilterDefinedByCoefficientsType = DspFilterDefinedByCoefficientsType.Unknown;
            bool? stable = null;

            string line;
            while ((line = textReader.ReadLine()) != null)
            {
                // Lines are trimmed and then lowercased, so all matches below are case-insensitive
                // and the captured values are lowercase.
                line = line.Trim();
                if (string.IsNullOrEmpty(line) || line == "%")
                {
                    continue;
                }

                line = line.ToLowerInvariant();

                if (line.Contains("filter structure"))
                {
                    // The groups are greedy, so group 3 is the text after the last ": ". Example:
                    // "% filter structure : direct-form ii, second-order sections" yields
                    // "direct-form ii, second-order sections".
                    var structureMatch = System.Text.RegularExpressions.Regex.Match(line, "(.*)filter structure(.*): (.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (structureMatch.Groups.Count >= 4)
                    {
                        // correct pattern:
                        string filterStructureString = structureMatch.Groups[3].Value;
                        dspFilterDefinedByCoefficientsType = ReadMATLABFilterStructureHelper.a2DspFilterDefinedByCoefficientsType(filterStructureString);
                    }
                    else
                        throw new FilterFormatException(string.Format("Line '{0}' cannot be interpreted right", line));
                }
                else if (line.StartsWith("% stable"))
                {
                    var stableMatch = System.Text.RegularExpressions.Regex.Match(line, "(.*)stable(.*): (.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (stableMatch.Groups.Count >= 4)
                    {
                        // correct pattern:
                        var stableString = stableMatch.Groups[3].Value;
                        // Only the exact text "yes" gives true; any other value gives false.
                        stable = stableString == "yes";
                        System.Diagnostics.Trace.WriteLine($"stable = {stable}");

                        // Only the two second-order-section forms can be read. An Unknown type,
                        // from a missing or later structure line, also throws here.
                        if (dspFilterDefinedByCoefficientsType != DspFilterDefinedByCoefficientsType.Direct_Form_I_Second_Order_Sections
                            && dspFilterDefinedByCoefficientsType != DspFilterDefinedByCoefficientsType.Direct_Form_II_Second_Order_Sections
                            )
                        {
                            throw new FilterFormatException($"Reading filter of type '{dspFilterDefinedByCoefficientsType}' not yet implemented");
                        }

                        // the next lines will define the filter. So begin reading them
                        var result = ReadDirectFormI_or_II_SecondOrderSectionsOnly(textReader);
                        // stable was assigned just above, so .Value cannot throw. The section
                        // reader leaves these two fields at their defaults, so they are copied in
                        // here.
                        result.Stable = stable.Value;
                        result.DspFilterDefinedByCoefficientsType = dspFilterDefinedByCoefficientsType;
                        return result;
                    }
                    else
                        throw new FilterFormatException($"Line '{line}' cannot be interpreted right");
                }
            }
            // Reached when the input ends without a "% stable" line, even if a structure line was
            // found.
            throw new FilterFormatException($"File does not contain the expected line that starts with 'Stable'");
        }

        /// <summary>
        /// Scans the remaining lines with two modes. "sos matrix:" switches to row mode, "scale
        /// values:" switches to scale mode, and a blank line returns to searching. Other lines
        /// outside both blocks are ignored. Whatever was collected is returned when input ends, and
        /// the lists may be empty.
        /// </summary>
        private static DirectFormSecondOrderSections ReadDirectFormI_or_II_SecondOrderSectionsOnly(System.IO.TextReader textReader)
        {
            var scaleValues = new List<double>();
            var biQuadFilterSections = new List<BiQuadFilterSection>();

            bool readingFilterSections = false;
            bool readingScaleValues = false;

            string line;
            while ((line = textReader.ReadLine()) != null)
            {
                line = line.Trim();
                line = line.ToLowerInvariant();

                // In row mode every non-blank line must be a section row. A header that follows
                // without a blank line in between is treated as a row and fails the six-number
                // check.
                if (readingFilterSections)
                {
                    if (string.IsNullOrEmpty(line))
                    {
                        readingFilterSections = false;
                        continue;
                    }

                    // Numbers are split on spaces only, so a tab-separated row counts as fewer
                    // fields.
                    var numberStrings = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (numberStrings.Length != 6)
                        throw new FilterCoefficientsException($"Expecting {6} doubles in line '{line}' but parsed {numberStrings.Length}");
                    var numbers = new List<double>();
                    foreach (var numberString in numberStrings)
                    {
                        double value;
                        // Float style with the invariant culture accepts exponent forms such as
                        // "-8.2472675240128370e-0001", which is lowercase here.
                        if (double.TryParse(numberString, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                            numbers.Add(value);
                        else
                            throw new FilterCoefficientsException($"Could not parse string '{numberString}' as a double");
                    }

                    var biQuadFilter = new BiQuadFilterSection();

                    // i runs from 0 to 5 across both loops. The first three numbers become b0, b1,
                    // b2 and the last three become a0, a1, a2.
                    int i = 0;
                    for (int j = 0; j < biQuadFilter.numerator.Length; ++j)
                    {
                        biQuadFilter.numerator[j] = numbers[i];
                        ++i;
                    }
                    for (int j = 0; j < biQuadFilter.denominator.Length; ++j)
                    {
                        biQuadFilter.denominator[j] = numbers[i];
                        ++i;
                    }
                    biQuadFilterSections.Add(biQuadFilter);
                }
                else if (readingScaleValues)
                {
                    if (string.IsNullOrEmpty(line))
                    {
                        readingScaleValues = false;
                        continue;
                    }
                    double value;
                    // Lines in the scale block that do not parse are skipped without error, so the
                    // list can be shorter than the block.
                    if (double.TryParse(line, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    {
                        scaleValues.Add(value);
                    }
                }
                else if (line.StartsWith("sos matrix:"))
                {
                    readingFilterSections = true;
                }
                else if (line.StartsWith("scale values:"))
                {
                    readingScaleValues = true;
                }
            }
            // Type and Stable keep their defaults here; the calling reader fills them.
            return new DirectFormSecondOrderSections()
            {
                ScaleValues = scaleValues,
                BiQuadFilterSections = biQuadFilterSections
            };
        }

        /// <summary>
        /// Formats the type and stability separated by ';', two newlines, a header, and then each
        /// section's ToString followed by ';' and a newline.
        /// </summary>
        private static string ToStringWithoutScaleValues(
            DspFilterDefinedByCoefficientsType dspFilterDefinedByCoefficientsType,
            bool stable,
            IEnumerable<BiQuadFilterSection> scaledBiQuadFilterSection
            )
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(dspFilterDefinedByCoefficientsType);
            sb.Append(';');
            sb.Append(stable);
            sb.Append(';');
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            sb.Append("Scaled biQuad filter sections: ");
            foreach (var biQuad in scaledBiQuadFilterSection)
            {
                sb.Append(biQuad);
                sb.Append(';');
                sb.Append(Environment.NewLine);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Multiplies each section's numerator by the scale value with the same index. Scale values
        /// beyond the section count are ignored here; with four scale values and three sections, the
        /// fourth one is applied to the output by Apply. Missing scale values count as 1.
        /// </summary>
        private static List<BiQuadFilterSection> Convert(IList<BiQuadFilterSection> biQuadFilterSections, IList<double> scaleValues)
        {
            var result = new List<BiQuadFilterSection>();
            // Example: with scale values {0.5, 2} and three sections, the numerators are
            // multiplied by 0.5, 2 and 1.
            for (int i = 0; i < biQuadFilterSections.Count; ++i)
            {
                var inBiQuad = biQuadFilterSections[i];
                // New section objects are built, so the stored sections keep their unscaled
                // numerators.
                var outBiQuad = new BiQuadFilterSection();
                double scaleValue;

                // not all filters have scaleValues
                if (i < scaleValues.Count)
                {
                    scaleValue = scaleValues[i];
                }
                else
                {
                    scaleValue = 1;
                }

                for (int j = 0; j < inBiQuad.numerator.Length; ++j)
                {
                    outBiQuad.numerator[j] = scaleValue * inBiQuad.numerator[j];
                }
                // Denominators are copied unchanged; scaling only changes each section's gain.
                for (int j = 0; j < inBiQuad.denominator.Length; ++j)
                {
                    outBiQuad.denominator[j] = inBiQuad.denominator[j];
                }
                result.Add(outBiQuad);
            }
            return result;
        }

        #region ApplyFilter
        /// <summary>
        /// The scaled sections are rebuilt on every call. Each section returns a new array, so
        /// source is never written. With no sections and no extra scale value, the source array
        /// itself is returned.
        /// </summary>
        public double[] Apply(double[] source)
        {
            var scaledBiQuadFilterSections = Convert(BiQuadFilterSections, ScaleValues);

            double[] result = source;
            double[] dest = source;

            for (int i = 0; i < scaledBiQuadFilterSections.Count; ++i)
            {
                // The output of section i becomes the input of section i+1, and each section
                // starts from its own seeded state.
                result = dest = scaledBiQuadFilterSections[i].Apply(result);
            }
            // The scale value at the index equal to the section count is an output gain, and any
            // later values are not used. With the sample's four values and three sections, the
            // fourth multiplies every output sample.
            if (ScaleValues.Count > scaledBiQuadFilterSections.Count)
            {
                double outputGain = ScaleValues[scaledBiQuadFilterSections.Count];
                dest = Array.ConvertAll(dest, value => value * outputGain);
            }
            return dest;
        }
        #endregion

        #region equals + GetHashCode + ToString

        public override bool Equals(object other)
        {
            if (!(other is DirectFormSecondOrderSections))
            {
                return false;
            }
            return Equals((DirectFormSecondOrderSections)other);
        }

        public bool Equals(DirectFormSecondOrderSections other)
        {
            // The cheap scalar fields are compared before the two lists.
            if (this.DspFilterDefinedByCoefficientsType != other.DspFilterDefinedByCoefficientsType)
            {
                return false;
            }
            if (this.Stable != other.Stable)
            {
                return false;
            }
            if (!Utils.CompareLists(this.ScaleValues, other.ScaleValues))
            {
                return false;
            }
            if (!Utils.CompareLists(this.BiQuadFilterSections, other.BiQuadFilterSections))
            {
                return false;
            }
            return true;
        }


        public override int GetHashCode()
        {
            // Combines the type, stability, scale values and section hashes with XOR.
            int hash_code = DspFilterDefinedByCoefficientsType.GetHashCode();
            hash_code ^= Stable.GetHashCode();
            if (ScaleValues != null)
            {
                foreach (var value in ScaleValues)
                {
                    hash_code ^= value.GetHashCode();
                }
            }
            if (BiQuadFilterSections != null)
            {
                foreach (var value in BiQuadFilterSections)
                {
                    hash_code ^= value.GetHashCode();
                }
            }
            return hash_code;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(DspFilterDefinedByCoefficientsType)}: {DspFilterDefinedByCoefficientsType};");
            sb.AppendLine($"{nameof(Stable)}: {Stable};");
            // The name is written directly before the values with no separator, for example
            // "ScaleValues0.5;2;".
            sb.Append(nameof(ScaleValues));
            foreach (var scaleValue in ScaleValues)
            {
                sb.Append(scaleValue.ToString("R", CultureInfo.InvariantCulture));
                sb.Append(';');
            }

            sb.Append(Environment.NewLine);
            sb.AppendLine("Sections:");
            // Each section is written on its own line using BiQuadFilterSection.ToString.
            foreach (var section in BiQuadFilterSections)
            {
                sb.Append(section);
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }
        #endregion

    }
    #pragma warning disable CS0612 // Type or member is obsolete
    [Obsolete]
    public class DspFilter : CondorSigma.IDspFilter, System.Xml.Serialization.IXmlSerializable, IEquatable<DspFilter>
    {
        public FilterType FilterType { get; set; }
        public uint Order { get; set; }
        public double CutoffFrequency { get; set; }

        /// <summary>
        /// Reads the datamember out of the xml, placed here to make it re-usable
        /// for inherited classes
        /// </summary>
        /// <param name="elementName"></param>
        /// <param name="reader">to read the element's data if it is known and implemented</param>
        /// <returns>true if the elementName was known and handled</returns>
        protected bool ReadXMLElement(string elementName, System.Xml.XmlReader reader)
        {
            // Element names are matched case-sensitively. Values are parsed with the invariant
            // culture to match WriteXml. Enum.Parse, uint.Parse and double.Parse throw on text
            // they cannot read.
            switch (elementName)
            {
                case "FilterType":
                    FilterType = (FilterType)Enum.Parse(typeof(FilterType), reader.ReadString());
                    return true;

                case "Order":
                    Order = uint.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;

                case "CutoffFrequency":
                    CutoffFrequency = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;
            }
            // Names with no case are handed to the shared handler, and false tells callers in
            // derived classes that the element was not handled here.
            XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
            return false;
        }

        public System.Windows.UIElement GetUserControlFilter()
        {
            // The returned WPF control shows this instance through its DataContext.
            return new UserControlDspFilter() { DataContext = this };
        }

        #region IXmlSerializable
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returns null, following the IXmlSerializable convention.
            return null;
        }

        public virtual void ReadXml(System.Xml.XmlReader reader)
        {
            // Reads nodes until the first EndElement the loop sees. Empty elements such as
            // <Order/> are skipped, so their property keeps its current value.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        /* This is an element node and represents an XML element. */
                        if (!reader.IsEmptyElement)
                        {
                            ReadXMLElement(reader.Name, reader);
                        }
                        break;

                    case System.Xml.XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
            // The element names match the cases in ReadXMLElement, so written output can be read
            // back.
            writer.WriteElementString("FilterType", FilterType.ToString());
            writer.WriteElementString("Order", Order.ToString());
            // The "R" format with the invariant culture lets double.Parse in ReadXMLElement
            // recover the same value.
            writer.WriteElementString("CutoffFrequency", CutoffFrequency.ToString("R", CultureInfo.InvariantCulture));
        }
        #endregion

        #region Equals & GetHashCode
        public bool Equals(DspFilter other)
        {
            if (FilterType != other.FilterType)
            {
                return false;
            }
            if (Order != other.Order)
            {
                return false;
            }
            // Cutoff frequencies are compared exactly, so values that differ in the last bit are
            // unequal.
            if (CutoffFrequency != other.CutoffFrequency)
            {
                return false;
            }
            return true;
        }

        public override bool Equals(object other)
        {
            if (!(other is DspFilter))
            {
                return false;
            }
            return Equals((DspFilter)other);
        }

        public override int GetHashCode()
        {
            // The three field hashes are combined with XOR.
            return FilterType.GetHashCode() ^ Order.GetHashCode() ^ CutoffFrequency.GetHashCode();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(FilterType);
            sb.Append(';');
            sb.Append(Order);
            sb.Append(';');
            // Formats the cutoff with the current culture, unlike WriteXml.
            sb.Append(CutoffFrequency);
            return sb.ToString();
        }
        #endregion

        #region InterfaceConversion
        /// <summary>
        /// Maps a CondorSigma.IDspFilter to an WELRORA.Dsp.IDigitalFilter
        /// Usually this is to convert a WELRORA.SharedClasses.Dspfilter
        /// 
        /// The difference is that an IDigitalFilter is: intialized, so 'Apply' can be called immediately
        /// An IDspFilter is on the same address space as the DSP, so that address space can be read / changed
        /// </summary>
        /// <param name="idspFilter">argument to convert into an WELRORA.Dsp.IDigitalFilter</param>
        /// <returns>the filter as an WELRORA.Dsp.IDigitalFilter or null if conversion failed</returns>
        public static IDigitalFilter DspFilterToDigitalFilter(CondorSigma.IDspFilter idspFilter)
        {
            // Only DspFilter instances convert; any other IDspFilter implementation, or null,
            // gives null.
            var xyztecfilter = idspFilter as WELRORA.SharedClasses.DspFilter;
            if (xyztecfilter != null)
            {
                switch (xyztecfilter.FilterType)
                {
                    case FilterType.None:
                        return new WELRORA.Dsp.NoFilter();
                    case FilterType.LowpassButterWorth:
                        {
                            // Order is cast from uint to int for the runtime filter.
                            return new WELRORA.Dsp.LowPassButterworthDirectForm2FiltFilt
                            {
                                CutoffFrequency = xyztecfilter.CutoffFrequency,
                                order = (int)xyztecfilter.Order,
                            };
                        }
                    case FilterType.LowpassFirstOrder:
                        {
                            return new WELRORA.Dsp.LowPassFilterFirstOrder
                            {
                                CutoffFrequency = xyztecfilter.CutoffFrequency,
                            };
                        }
                    default:
                        // Other filter types only log a message and then fall through to return
                        // null.
                        Trace.WriteLine($"Conversion of a {xyztecfilter.FilterType} to a IDigitalFilter has not yet been implemented");
                        break;
                }
            }
            return null;
        }
        #endregion
    }
    #pragma warning restore CS0612 // Type or member is obsolete
}
