/*
 * Holds one export token: how to get a value from its parent data dictionary and how to render
 * that value as text. It also raises change notifications for WPF binding and persists itself
 * through hand-written XML. Export calls Evaluate, which reads a variable straight from
 * Parent.Data or asks the shared SPCTokenFormatter.Evaluator. Export then picks the exception
 * text, the null text or the not-null template, and when a format is set it applies the token's
 * numeric settings through one static NumberFormatInfo. Evaluation, Format and the two value texts
 * are stored as byte arrays, converted through SPCTokenFormatter helpers and written to XML as
 * Base64.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCTokenExportFormatter.UserControls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCTokenExportFormatter
{
    public class Token : SimpleINotifyPropertyChangedImplementation, ISPCToken, IXmlSerializable
    {
        //Do not remove this constructor. It is necesary for XmlSerializer in order to create objects of class.
        public Token()
        {
        }

        /// <summary>
        /// Position of the token in its list; this setter and those of Name, Variable and Group
        /// notify only their own property, not Export.
        /// </summary>
        public int ListPos
        {
            get { return _listPos; }
            set
            {
                if (_listPos != value)
                {
                    _listPos = value;
                    OnPropertyChanged("ListPos");
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Variable
        {
            get { return _variable; }
            set
            {
                if (_variable != value)
                {
                    _variable = value;
                    OnPropertyChanged("Variable");
                }
            }
        }

        public string Group
        {
            get { return _group; }
            set
            {
                if (_group != value)
                {
                    _group = value;
                    OnPropertyChanged("Group");
                }
            }
        }

        /// <summary>
        /// Supplies the Data dictionary that Evaluate reads. WriteXml does not write it and Clone
        /// does not copy it, so a token that was read or cloned returns the exception text from
        /// Export until it gets a Parent with non-null Data.
        /// </summary>
        public ISPCDataDictionary Parent
        {
            get;
            set;
        }


        /// <summary>
        /// The text lives only as the byte array EvaluationObject. The setter stores the converted
        /// bytes and raises Evaluation and Export only when PropertyStringToByteArraySetter returns
        /// true; otherwise the old bytes stay and nothing is raised.
        /// </summary>
        public string Evaluation
        {
            get
            {
                return SPCTokenFormatter.PropertyByteArrayToStringGetter(EvaluationObject);
            }
            set
            {
                byte[] bEvaluationObject;

                if (SPCTokenFormatter.PropertyStringToByteArraySetter(value, EvaluationObject, out bEvaluationObject))
                {
                    EvaluationObject = bEvaluationObject;
                    OnPropertyChanged("Evaluation");
                    OnPropertyChanged("Export");
                }
            }
        }

        /// <summary>
        /// Composite format string applied to the value with the numeric settings, e.g. "{0:N}"; a
        /// bare specifier such as "N2" has no placeholder and comes out literally. When it is null,
        /// Export skips the number formatting pass.
        /// </summary>
        public string Format
        {
            get
            {
                return SPCTokenFormatter.PropertyByteArrayToStringGetter(FormatObject);
            }
            set
            {
                byte[] bFormatObject;

                if (SPCTokenFormatter.PropertyStringToByteArraySetter(value, FormatObject, out bFormatObject))
                {
                    FormatObject = bFormatObject;
                    OnPropertyChanged("Format");
                    OnPropertyChanged("Export");
                }
            }
        }

        /// <summary>
        /// Composite template in which {0} receives either the raw value or the already formatted
        /// value, e.g. "Temp: {0} C".
        /// </summary>
        public string ExportValueTextNotNull
        {
            get
            {
                return SPCTokenFormatter.PropertyByteArrayToStringGetter(ExportValueNotNullObject);
            }
            set
            {
                byte[] bExportValueNotNullObject;

                if (SPCTokenFormatter.PropertyStringToByteArraySetter(value, ExportValueNotNullObject, out bExportValueNotNullObject))
                {
                    ExportValueNotNullObject = bExportValueNotNullObject;
                    OnPropertyChanged("ExportValueTextNotNull");
                    OnPropertyChanged("Export");
                }
            }
        }


        /// <summary>
        /// Returned unchanged by Export when evaluation succeeds but yields null; no template or
        /// formatting is applied to it.
        /// </summary>
        public string ExportValueTextNull
        {
            get
            {
                return SPCTokenFormatter.PropertyByteArrayToStringGetter(ExportValueNullObject);
            }
            set
            {
                byte[] bExportValueNullObject = null;

                if (SPCTokenFormatter.PropertyStringToByteArraySetter(value, ExportValueNullObject, out bExportValueNullObject))
                {
                    ExportValueNullObject = bExportValueNullObject;
                    OnPropertyChanged("ExportValueTextNull");
                    OnPropertyChanged("Export");
                }
            }
        }

        /// <summary>
        /// Each Numeric* setting is copied into a NumberFormatInfo in Export, and each setter also
        /// raises Export so that a bound preview refreshes.
        /// </summary>
        public string NumericSeparator
        {
            get { return _numericSeparator; }
            set
            {
                if (_numericSeparator != value)
                {
                    _numericSeparator = value;
                    OnPropertyChanged("NumericSeparator");
                    OnPropertyChanged("Export");
                }
            }
        }

        public string NumericGroupSeparator
        {
            get { return _numericGroupSeparator; }
            set
            {
                if (_numericGroupSeparator != value)
                {
                    _numericGroupSeparator = value;
                    OnPropertyChanged("NumericGroupSeparator");
                    OnPropertyChanged("Export");
                }
            }
        }

        /// <summary>
        /// Used by specifiers that carry no precision, such as N in "{0:N}"; NumberFormatInfo
        /// rejects values outside 0 to 99, which Export turns into the exception text.
        /// </summary>
        public int NumericDecimalDigits
        {
            get { return _numericDecimalDigits; }
            set
            {
                if (_numericDecimalDigits != value)
                {
                    _numericDecimalDigits = value;
                    OnPropertyChanged("NumericDecimalDigits");
                    OnPropertyChanged("Export");
                }
            }
        }

        /// <summary>
        /// Becomes a one-element NumberGroupSizes array: 3 gives 1,234,567 and 0 turns grouping
        /// off. A value below 0 or above 9 throws inside Export's try block and yields the
        /// exception text.
        /// </summary>
        public int NumericGroupSize
        {
            get { return _numericGroupSize; }
            set
            {
                if (_numericGroupSize != value)
                {
                    _numericGroupSize = value;
                    OnPropertyChanged("NumericGroupSize");
                    OnPropertyChanged("Export");
                }
            }
        }

        /// <summary>
        /// NumberNegativePattern accepts only 0 to 4. With the defaults and "{0:N}", pattern 0
        /// renders -5 as (5.00); any other value throws in Export and falls back to the exception
        /// text.
        /// </summary>
        public int NumericUsedNegativePattern
        {
            get { return _numericUsedNegativePattern; }
            set
            {
                if (_numericUsedNegativePattern != value)
                {
                    _numericUsedNegativePattern = value;
                    OnPropertyChanged("NumericUsedNegativePattern");
                    OnPropertyChanged("Export");
                }
            }
        }

        /// <summary>
        /// Plain string returned when evaluation fails or formatting throws; unlike the other texts
        /// it is stored as a string, not as bytes.
        /// </summary>
        public string ExportValueTextException
        {
            get
            {
                return _exportValueTextException;
            }
            set
            {
                if (_exportValueTextException != value)
                {
                    _exportValueTextException = value;
                    OnPropertyChanged("ExportValueTextException");
                    OnPropertyChanged("Export");
                }
            }
        }

        public string Export
        {
            get
            {
                bool bOk;
                object oValue;

                (bOk, oValue) = Evaluate();

                // Evaluation fails when Parent data is missing, when no evaluator is registered or
                // when TryEval fails; the failure is traced and mapped to the exception text.
                if (!bOk)
                {
                    Trace.WriteLine("Token with name '" + this.Name + "': Cannot evaluate '" + this.Evaluation + "'");
                    return ExportValueTextException;
                }

                // A null value gets the null text with no formatting.
                if (oValue == null)
                {
                    return ExportValueTextNull;
                }

                string sFormat = Format;

                try
                {
                    // Without Format the raw value goes straight into the template, formatted by
                    // String.Format with the current culture.
                    if (sFormat == null)
                    {
                        return String.Format(ExportValueTextNotNull, oValue);
                    }
                    else
                    {
                        // The shared instance gets all five numeric settings overwritten on every
                        // call, so nothing from a previously exported token carries over; any of
                        // these assignments can throw for an out-of-range value.
                        numberFormatInfoForExport.NumberDecimalSeparator = NumericSeparator;
                        numberFormatInfoForExport.NumberGroupSeparator = NumericGroupSeparator;
                        numberFormatInfoForExport.NumberDecimalDigits = NumericDecimalDigits;
                        numberFormatInfoForExport.NumberGroupSizes = new[] { NumericGroupSize };
                        numberFormatInfoForExport.NumberNegativePattern = NumericUsedNegativePattern;

                        // Two passes: Format renders the value with the custom separators, then
                        // the result is inserted as a string into the template. E.g. value 1234.5,
                        // Format "{0:N}", decimal ",", group ".", 2 digits and group size 3 give
                        // "1.234,50", and the template "Value={0}" turns that into
                        // "Value=1.234,50".
                        return String.Format(ExportValueTextNotNull, String.Format(numberFormatInfoForExport, sFormat, oValue));
                    }
                }
                catch (Exception ex)
                {
                    // A malformed template or a rejected numeric setting lands here. It goes to
                    // HandleException, the value, its type and both format strings are traced
                    // (oValue is non-null on this path), and the exception text is returned.
                    ex.HandleException(false);
                    Trace.WriteLine(string.Format("Error formatting '{0}' with type '{1}'", oValue, oValue.GetType()));
                    Trace.WriteLine("Format: '" + sFormat + "'");
                    Trace.WriteLine("Export value text: '" + ExportValueTextNotNull + "'");
                    return ExportValueTextException;
                }
            }
        }

        //The NumberFormatInfo for export has invariant culture and it MUST NOT change.
        private static readonly NumberFormatInfo numberFormatInfoForExport = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();

        /// <summary>
        /// Returns (false, null) when Parent or its Data is missing or no evaluator is registered.
        /// With an empty Evaluation it reads Variable directly from Parent.Data; otherwise it hands
        /// the expression and Parent to SPCTokenFormatter.Evaluator.TryEval.
        /// </summary>
        private (bool bOk, object oValue) Evaluate()
        {
            if (Parent?.Data == null)
            {
                return (false, null);
            }

            if (string.IsNullOrEmpty(Evaluation))
            {
                return (true, Parent.Data[this.Variable]);
            }

            return SPCTokenFormatter.Evaluator?.TryEval(Parent, Evaluation) ?? (false, null);
        }


        /// <summary>
        /// Copies every setting that affects Export, including Evaluation and the Numeric* settings.
        /// </summary>
        public ISPCToken Clone()
        {
            // The byte arrays are assigned by reference, so the clone shares them with this token;
            // they are set as fields, so no notifications are raised for them.
            return new Token()
            {
                ListPos = ListPos,
                Name = Name,
                Variable = Variable,
                Group = Group,
                EvaluationObject = EvaluationObject,
                FormatObject = FormatObject,
                NumericSeparator = NumericSeparator,
                NumericGroupSeparator = NumericGroupSeparator,
                NumericDecimalDigits = NumericDecimalDigits,
                NumericGroupSize = NumericGroupSize,
                NumericUsedNegativePattern = NumericUsedNegativePattern,
                ExportValueNotNullObject = ExportValueNotNullObject,
                ExportValueNullObject = ExportValueNullObject,
                ExportValueTextException = ExportValueTextException
            };
        }


        /// <summary>
        /// Each call creates a new editor that uses this instance as its DataContext.
        /// </summary>
        public UIElement GetUIElement()
        {
            return new UserControlToken(this);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }



        /// <summary>
        /// Reads child elements until the closing Token element and assigns each known name through
        /// its property or field. Unknown elements are skipped, and absent elements keep their
        /// current values, so defaults such as "." and 2 survive. int.Parse and Base64 decoding
        /// throw on malformed text.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "ListPos":
                                ListPos = int.Parse(reader.ReadString());
                                break;
                            case "Name":
                                Name = reader.ReadString();
                                break;
                            case "Variable":
                                Variable = reader.ReadString();
                                break;
                            case "Group":
                                Group = reader.ReadString();
                                break;
                            case "EvaluationObject":
                                EvaluationObject = Convert.FromBase64String(reader.ReadString());
                                break;
                            case "FormatObject":
                                FormatObject = Convert.FromBase64String(reader.ReadString());
                                break;
                            case "NumericSeparator":
                                NumericSeparator = reader.ReadString();
                                break;
                            case "NumericGroupSeparator":
                                NumericGroupSeparator = reader.ReadString();
                                break;
                            case "NumericDecimalDigits":
                                NumericDecimalDigits = int.Parse(reader.ReadString());
                                break;
                            case "NumericGroupSize":
                                NumericGroupSize = int.Parse(reader.ReadString());
                                break;
                            case "NumericUsedNegativePattern":
                                NumericUsedNegativePattern = int.Parse(reader.ReadString());
                                break;
                            case "ExportValueNotNullObject":
                                ExportValueNotNullObject = Convert.FromBase64String(reader.ReadString());
                                break;
                            case "ExportValueNullObject":
                                ExportValueNullObject = Convert.FromBase64String(reader.ReadString());
                                break;
                            case "ExportValueTextException":
                                ExportValueTextException = reader.ReadString();
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        // Returning on the Token end tag leaves the reader positioned on that tag.
                        if (reader.Name == "Token")
                        {
                            return;
                        }
                        break;
                }
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // The wrapper element takes the runtime type name, which for this class matches the
            // Token end tag that ReadXml waits for.
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteElementString("ListPos", ListPos.ToString());
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("Variable", Variable);
            writer.WriteElementString("Group", Group);

            // Null byte arrays are left out rather than written empty, so after ReadXml into a new
            // Token they stay null.
            if (EvaluationObject != null)
            {
                writer.WriteElementString("EvaluationObject", Convert.ToBase64String(EvaluationObject));
            }

            if (FormatObject != null)
            {
                writer.WriteElementString("FormatObject", Convert.ToBase64String(FormatObject));
            }

            writer.WriteElementString("NumericSeparator", NumericSeparator);
            writer.WriteElementString("NumericGroupSeparator", NumericGroupSeparator);
            writer.WriteElementString("NumericDecimalDigits", NumericDecimalDigits.ToString());
            writer.WriteElementString("NumericGroupSize", NumericGroupSize.ToString());
            writer.WriteElementString("NumericUsedNegativePattern", NumericUsedNegativePattern.ToString());

            if (ExportValueNotNullObject != null)
            {
                writer.WriteElementString("ExportValueNotNullObject", Convert.ToBase64String(ExportValueNotNullObject));
            }
            if (ExportValueNullObject != null)
            {
                writer.WriteElementString("ExportValueNullObject", Convert.ToBase64String(ExportValueNullObject));
            }
            if (ExportValueTextException != null)
            {
                writer.WriteElementString("ExportValueTextException", ExportValueTextException);
            }

            writer.WriteEndElement();
        }


        private int _listPos;
        private string _name;
        private string _variable;
        private string _group;
        /// <summary>
        /// Backing storage for Evaluation, Format and the two value texts; XML and Clone carry
        /// these arrays, not the strings.
        /// </summary>
        private byte[] EvaluationObject;
        private byte[] FormatObject;
        private byte[] ExportValueNotNullObject;
        private byte[] ExportValueNullObject;

        /// <summary>
        /// These defaults give invariant-style output, e.g. 1234.5 with "{0:N}" becomes 1,234.50.
        /// </summary>
        private string _numericSeparator = ".";
        private string _numericGroupSeparator = ",";
        private int _numericDecimalDigits = 2;
        private int _numericGroupSize = 3;
        private int _numericUsedNegativePattern = 0; //Parentheses, not including spaces (n)
        private string _exportValueTextException = "";
    }
}
