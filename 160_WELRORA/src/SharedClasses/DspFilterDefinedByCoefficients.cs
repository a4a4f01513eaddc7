/*
 * Holds a digital filter as one numerator and one denominator coefficient list, plus its structure
 * type, a description and a stability flag, and raises change notifications so a WPF control can
 * bind to it. Definitions come from MATLAB output: .h files go through the header reader, which
 * yields the two lists directly, while every other file, and any stream, goes through
 * DirectFormSecondOrderSections, whose sections are multiplied out into a single pair of
 * polynomials. ReadXml and WriteXml round-trip the same five values as child elements, and Equals,
 * GetHashCode and ToString are built on those values too.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;
using WELRORA.CondorSigma;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.TesterInterface;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// The base class supplies OnPropertyChanged, which each notifying setter calls with the
    /// property name as a string literal, so renaming a property means changing that string as
    /// well.
    /// </summary>
    public class DspFilterDefinedByCoefficients :
        SimpleINotifyPropertyChangedImplementation,
        IDspFilter,
        IXmlSerializable,
        IEquatable<DspFilterDefinedByCoefficients>
    {
        private DspFilterDefinedByCoefficientsType _dspFilterDefinedByCoefficientsType;
        /// <summary>
        /// Setting the same value again raises no PropertyChanged event; the Unknown value makes
        /// IsValidFilter reject the filter.
        /// </summary>
        public DspFilterDefinedByCoefficientsType DspFilterDefinedByCoefficientsType
        {
            get { return _dspFilterDefinedByCoefficientsType; }
            set
            {
                if (_dspFilterDefinedByCoefficientsType != value)
                {
                    _dspFilterDefinedByCoefficientsType = value;
                    OnPropertyChanged("DspFilterDefinedByCoefficientsType");
                }
            }
        }

        private string _description;
        /// <summary>
        /// String inequality compares text, so only a real change of text raises a notification.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, this auto-property raises no change notification when it is
        /// set.
        /// </summary>
        public bool Stable { get; set; }

        private ObservableCollection<double> _numerator;
        /// <summary>
        /// The setter compares references, so assigning a new collection notifies even if its
        /// contents match; adding to or clearing the existing collection is reported by
        /// ObservableCollection itself instead.
        /// </summary>
        public ObservableCollection<double> Numerator
        {
            get { return _numerator; }
            set
            {
                if (_numerator != value)
                {
                    _numerator = value;
                    OnPropertyChanged("Numerator");
                }
            }
        }

        private ObservableCollection<double> _denominator;
        /// <summary>
        /// Same rules as Numerator; the file loaders clear and refill this instance, while ReadXml
        /// replaces it with a new one.
        /// </summary>
        public ObservableCollection<double> Denominator
        {
            get { return _denominator; }
            set
            {
                if (_denominator != value)
                {
                    _denominator = value;
                    OnPropertyChanged("Denominator");
                }
            }
        }

        /// <summary>
        /// Both lists start empty rather than null, which the loaders rely on when they call Clear
        /// and Add, and which MultiplyPolynomial treats as the value 1.
        /// </summary>
        public DspFilterDefinedByCoefficients()
        {
            Numerator = new ObservableCollection<double>();
            Denominator = new ObservableCollection<double>();
        }

        #region methods to read filter definition list
        /// <summary>
        /// Reads a filter definition file written in Matlab 2013a format for fixed point systems (with or without OpenCL target)
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static DspFilterDefinedByCoefficients ReadFilterDefinition(String fileName)
        {
            // Builds a fresh instance and fills it; an exception from the reader propagates, so no
            // partly filled object is returned.
            DspFilterDefinedByCoefficients result = new DspFilterDefinedByCoefficients();
            result.Read_MATLAB_FilterDefinition(fileName);
            return result;
        }

        /// <summary>
        /// Reads a filter definition file written in Matlab 2013a format for fixed point systems (with or without OpenCL target)
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static DspFilterDefinedByCoefficients ReadFilterDefinition(Stream stream)
        {
            DspFilterDefinedByCoefficients result = new DspFilterDefinedByCoefficients();
            result.Read_MATLAB_FilterDefinition(stream);
            return result;
        }

        /// <summary>
        /// Reads a Matlab filter definition format filter definition file into a list of BiQuadFilter
        /// (see C:\Projects\BiNode\Documentation\DSP\Matlab_FilterCoefficients.docx)
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public void Read_MATLAB_FilterDefinition(String fileName)
        {
            Trace.WriteLine(String.Format("ReadFilterDefinition('{0}')", fileName));

            // A missing file fails here with FilterFormatException before any parser runs.
            if (!File.Exists(fileName))
            {
                throw new FilterFormatException(String.Format("Cannot open the filter definition file '{0}'", fileName));
            }

            // Extensions are compared after ToLower, so .FCF matches .fcf; .fcf and every
            // extension other than .h take the same second-order-section path, and only .h goes to
            // the header parser.
            if (Path.GetExtension(fileName).ToLower().Equals(".fcf"))
            {
                // filter definition file written by Matlab
                DirectFormSecondOrderSections directFormSecondOrderSections = DirectFormSecondOrderSections.From_MATLAB_FilterDefinition(fileName);
                FromDirectFormSecondOrderSections(directFormSecondOrderSections);
                // The description is the bare file name, e.g. lowpass.fcf gives lowpass.
                Description = Path.GetFileNameWithoutExtension(fileName);
            }
            else if (Path.GetExtension(fileName).ToLower().Equals(".h"))
            {
                Read_MATLAB_FilterDefinition_FromHeaderFile(fileName);
            }
            else
            {
                // default
                DirectFormSecondOrderSections directFormSecondOrderSections = DirectFormSecondOrderSections.From_MATLAB_FilterDefinition(fileName);
                FromDirectFormSecondOrderSections(directFormSecondOrderSections);
                Description = Path.GetFileNameWithoutExtension(fileName);
            }
        }

        /// <summary>
        /// Reads a Matlab filter definition format filter definition file into a list of BiQuadFilter
        /// (see C:\Projects\BiNode\Documentation\DSP\Matlab_FilterCoefficients.docx)
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public void Read_MATLAB_FilterDefinition(Stream stream)
        {
            Trace.WriteLine(String.Format("ReadFilterDefinition(stream)"));

            // A stream carries no extension, so it is always parsed as second-order sections.
            DirectFormSecondOrderSections directFormSecondOrderSections = DirectFormSecondOrderSections.From_MATLAB_FilterDefinition(stream);
            FromDirectFormSecondOrderSections(directFormSecondOrderSections);
            // The literal has no dot, so Path.GetFileNameWithoutExtension returns it unchanged and
            // stream-loaded filters are described as From resource.
            Description = Path.GetFileNameWithoutExtension("From resource");
        }

        /// <summary>
        /// Replaces type, stability and both coefficient lists from the sections. The lists become
        /// the products (convolutions) of the sections' numerators and of their denominators.
        /// </summary>
        private void FromDirectFormSecondOrderSections(DirectFormSecondOrderSections directFormSecondOrderSections)
        {
            // Type and stability are assigned before the scale check below, so if that check
            // throws, they already hold the new values while both lists keep the old ones.
            Stable = directFormSecondOrderSections.Stable;
            DspFilterDefinedByCoefficientsType = directFormSecondOrderSections.DspFilterDefinedByCoefficientsType;
            List<double> scaleValues = directFormSecondOrderSections.ScaleValues;
            List<BiQuadFilterSection> biQuadFilterSections = directFormSecondOrderSections.BiQuadFilterSections;

            // Fewer scale values than sections is allowed; each section past the end of the list
            // uses 1.0.
            if (scaleValues.Count > biQuadFilterSections.Count)
            {
                throw new FilterCoefficientsException(String.Format("Cannot handle a DirectFormSecondOrderSections with {0} ScaleValues and {1} sections", scaleValues.Count, biQuadFilterSections.Count));
            }

            // Emptying the lists makes the first MultiplyPolynomial call start from 1, so the
            // result is the product of these sections only; with zero sections both lists stay
            // empty and IsValidFilter later rejects the filter.
            Numerator.Clear();
            Denominator.Clear();

            // convert the direct form second order sections into a filter definition in Direct Form
            // So seen from Direct Form, the total filter is one section
            // the following loop implements: Convolution<double>[IEnumerable<double>[]] operator 
            for (int i = 0; i < biQuadFilterSections.Count; i++)
            {
                BiQuadFilterSection biQuadFilterSection = biQuadFilterSections[i];

                double scaleValue;
                if (i < scaleValues.Count)
                {
                    scaleValue = scaleValues[i];
                }
                else
                {
                    scaleValue = 1.0;
                }

                // The scale value multiplies only the numerator. Denominator coefficients are
                // taken unchanged. Example: scale 0.5 with section numerator 2, 4, 2 multiplies by
                // 1, 2, 1.
                MultiplyPolynomial(Numerator, biQuadFilterSection.numerator, scaleValue);
                // Worked two-section case: numerator 1, 2, 1 with scale 0.5 gives 0.5, 1, 0.5,
                // then numerator 1, 1 with no scale value gives 0.5, 1.5, 1.5, 0.5; a degree-2 and
                // a degree-1 section make a degree-3 polynomial of four coefficients.
                MultiplyPolynomial(Denominator, biQuadFilterSection.denominator, 1.0);
            }
        }

        /// <summary>
        /// Replaces the coefficients in product by their convolution with scale times factor; an
        /// empty product counts as 1. Example: 1, 1 times 1, 2, 1 gives 1, 3, 3, 1.
        /// </summary>
        internal static void MultiplyPolynomial(IList<double> product, IList<double> factor, double scale)
        {
            // A copy of the old coefficients is needed because product is cleared and rebuilt in
            // place; when product is empty the copy is the single coefficient 1, so the first call
            // stores scale times factor.
            List<double> old = product.Count == 0 ? new List<double> { 1.0 } : new List<double>(product);
            product.Clear();
            // The result has old.Count + factor.Count - 1 slots, zero-filled so the nested loop
            // can accumulate into them.
            for (int k = 0; k < old.Count + factor.Count - 1; k++)
            {
                product.Add(0.0);
            }
            for (int j = 0; j < old.Count; j++)
            {
                for (int k = 0; k < factor.Count; k++)
                {
                    // Each pair of terms adds into the slot of their combined power; e.g. old 1, 1
                    // and factor 1, 2, 1 put 2 + 1 into slot 1 and 1 + 2 into slot 2.
                    product[j + k] += old[j] * scale * factor[k];
                }
            }
        }

        private void Read_MATLAB_FilterDefinition_FromHeaderFile(String fileName)
        {
            Double[] num, den;
            // This local shares the property's name, which is why the assignment below goes
            // through this. to reach the property.
            DspFilterDefinedByCoefficientsType DspFilterDefinedByCoefficientsType;
            bool stable;

            // The using block closes the file before any property changes, so an exception from
            // the parser leaves this instance untouched.
            using (StreamReader reader = new StreamReader(fileName))
            {
                Read_MATLAB_FilterDefinition_h.Read_MATLAB_FilterDefinition(reader, out num, out den, out DspFilterDefinedByCoefficientsType, out stable);
            }

            this.DspFilterDefinedByCoefficientsType = DspFilterDefinedByCoefficientsType;
            Stable = stable;
            // The existing collections are cleared and refilled rather than replaced, so the
            // Numerator and Denominator properties raise no change event here; the collections'
            // own events report the edits.
            Numerator.Clear();
            foreach (double d in num)
            {
                Numerator.Add(d);
            }
            Denominator.Clear();
            foreach (double d in den)
            {
                Denominator.Add(d);
            }
            Description = Path.GetFileNameWithoutExtension(fileName);

        }
        #endregion
        /// <summary>
        /// Only type and numerator decide validity: Unknown type or a null or empty numerator
        /// returns false, the denominator is not checked, and an unstable filter is only traced and
        /// still counts as valid.
        /// </summary>
        public bool IsValidFilter()
        {
            if (DspFilterDefinedByCoefficientsType == DspFilterDefinedByCoefficientsType.Unknown)
            {
                Trace.WriteLine(String.Format("A '{0}' filter is not valid", DspFilterDefinedByCoefficientsType));
                return false;
            }
            if (Numerator == null || Numerator.Count == 0)
            {
                Trace.WriteLine(String.Format("This '{0}' filter is not valid since it has no numerator", DspFilterDefinedByCoefficientsType));
                return false;
            }
            if (!Stable)
            {
                Trace.WriteLine(String.Format("This '{0}' filter is not stable!", DspFilterDefinedByCoefficientsType));
            }
            return true;
        }

        /// <summary>
        /// Gets a UserControl with a graphical user interface so that the user can define a filter
        /// the binding for this filter is dynamic, so whenever an UserControl is created, you need to convert that
        /// into a DspFilterDefinedByCoefficients
        /// </summary>
        /// <returns></returns>
        public System.Windows.UIElement GetUserControlFilter()
        {
            // The control receives this instance as its binding source, so loading a file through
            // the control changes this object.
            return new UserControlDspFilterDefinedByCoefficients(this);
        }

        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // No schema is supplied, which IXmlSerializable implementations express by returning
            // null.
            return null;
        }
        //Read Xml
        public virtual void ReadXml(XmlReader reader)
        {
            // Reads nodes until an end element other than Numerator, Nominator or Denominator
            // appears, then returns; elements with unrecognized names fall through the switch, so
            // unknown content is skipped rather than rejected.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Self-closing elements carry no text and change nothing, so an empty
                        // Numerator element keeps whatever list the object already had.
                        if (reader.IsEmptyElement)
                        {
                            switch (reader.Name)
                            {
                                case "Description":
                                case "Nominator":
                                case "Denominator":
                                case "Numerator":
                                    // no empty elements are expected
                                    break;
                            }
                        }
                        else
                        {
                            switch (reader.Name)
                            {
                                case "DspFilterDefinedByCoefficientsType":
                                    // Enum.Parse expects the member name as written by WriteXml; a
                                    // name that is not a member throws ArgumentException.
                                    DspFilterDefinedByCoefficientsType = (DspFilterDefinedByCoefficientsType)Enum.Parse(typeof(DspFilterDefinedByCoefficientsType), reader.ReadString());
                                    break;
                                case "Description":
                                    Description = reader.ReadString();
                                    break;
                                case "Stable":
                                    // Boolean.Parse accepts the True or False text that
                                    // bool.ToString writes.
                                    Stable = Boolean.Parse(reader.ReadString());
                                    break;
                                // Nominator is accepted as an alternative spelling on read, though
                                // WriteXml writes only Numerator; either start tag replaces the
                                // collection with a new empty one, so the N elements that follow
                                // build a fresh list.
                                case "Nominator":
                                case "Numerator":
                                    Numerator = new ObservableCollection<double>();
                                    break;
                                case "N":
                                    // Values are parsed with the invariant culture to match
                                    // WriteXml, so a decimal point is expected whatever the system
                                    // locale, and each one is appended to whichever Numerator
                                    // collection is current.
                                    double n = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    Numerator.Add(n);
                                    break;
                                case "Denominator":
                                    Denominator = new ObservableCollection<double>();
                                    break;
                                case "D":
                                    double d = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    Denominator.Add(d);
                                    break;
                            }
                        }
                        break;

                    // Closing a coefficient list keeps the loop going; any other end element
                    // returns.
                    case XmlNodeType.EndElement:
                        switch (reader.Name)
                        {
                            case "Nominator":
                            case "Numerator":
                            case "Denominator":
                                break;

                            default:
                                return;
                        }
                        break;
                }
            }
        }

        //Write Xml
        public virtual void WriteXml(XmlWriter writer)
        {
            // Values are written as child elements of the current element; ReadXml finds them by
            // name, so their order does not matter on read.
            writer.WriteElementString("DspFilterDefinedByCoefficientsType", this.DspFilterDefinedByCoefficientsType.ToString());
            writer.WriteElementString("Description", this.Description);
            writer.WriteElementString("Stable", this.Stable.ToString());

            // A null list is left out entirely, and ReadXml then leaves that list as it was.
            if (Numerator != null)
            {
                writer.WriteStartElement("Numerator");
                {
                    foreach (double d in Numerator)
                    {
                        // The R format writes enough digits for double.Parse to return the
                        // identical value, so coefficients survive the round trip without
                        // rounding.
                        writer.WriteElementString("N", d.ToString("R", CultureInfo.InvariantCulture));
                    }
                }
                writer.WriteEndElement();
            }
            if (Denominator != null)
            {
                writer.WriteStartElement("Denominator");
                {
                    foreach (double d in Denominator)
                    {
                        writer.WriteElementString("D", d.ToString("R", CultureInfo.InvariantCulture));
                    }
                }
                writer.WriteEndElement();
            }
        }
        #endregion

        /// <summary>
        /// Compares the five serialized values in turn and stops at the first difference; the
        /// coefficient lists are compared with Utils.CompareLists.
        /// </summary>
        public bool Equals(DspFilterDefinedByCoefficients other)
        {
            if (this.DspFilterDefinedByCoefficientsType != other.DspFilterDefinedByCoefficientsType)
            {
                return false;
            }
            if (this.Description != other.Description)
            {
                return false;
            }
            if (this.Stable != other.Stable)
            {
                return false;
            }
            if (!Utils.CompareLists(this.Numerator, other.Numerator))
            {
                return false;
            }
            if (!Utils.CompareLists(this.Denominator, other.Denominator))
            {
                return false;
            }
            return true;
        }

        public override bool Equals(Object other)
        {
            // The is test is false for null and for other types, so those return false without
            // reaching the typed overload.
            if (!(other is DspFilterDefinedByCoefficients))
            {
                return false;
            }
            return Equals((DspFilterDefinedByCoefficients)other);
        }

        public override int GetHashCode()
        {
            // Combines the values Equals looks at with XOR; because XOR ignores order, swapping
            // two coefficients does not change the hash.
            int hasCode = DspFilterDefinedByCoefficientsType.GetHashCode();
            if (Description != null)
            {
                hasCode ^= Description.GetHashCode();
            }
            hasCode ^= Stable.GetHashCode();
            if (Numerator != null)
            {
                foreach (double d in Numerator)
                {
                    hasCode ^= d.GetHashCode();
                }
            }
            if (Denominator != null)
            {
                foreach (double d in Denominator)
                {
                    hasCode ^= d.GetHashCode();
                }
            }
            return hasCode;
        }

        public override string ToString()
        {
            // Produces type;'description';stability;Numerator: values;Denominator: values; with
            // invariant-culture numbers, e.g. Direct_Form_II;'lp';True;Numerator:
            // 1;0.5;Denominator: 1;
            StringBuilder sb = new StringBuilder();
            sb.Append(DspFilterDefinedByCoefficientsType);
            sb.Append(';');
            if (Description != null)
            {
                sb.AppendFormat("'{0}'", Description);
            }
            sb.Append(';');
            sb.Append(Stable);
            sb.Append(';');
            if (Numerator != null)
            {
                sb.Append("Numerator: ");
                foreach (double d in Numerator)
                {
                    sb.Append(d.ToString(CultureInfo.InvariantCulture));
                    sb.Append(';');
                }
            }
            if (Denominator != null)
            {
                sb.Append("Denominator: ");
                foreach (double d in Denominator)
                {
                    sb.Append(d.ToString(CultureInfo.InvariantCulture));
                    sb.Append(';');
                }
            }
            return sb.ToString();
        }
    }
}
