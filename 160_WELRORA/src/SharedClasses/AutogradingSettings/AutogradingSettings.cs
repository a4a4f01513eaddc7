/*
 * Holds the autograding configuration: on/off flags, start and end picture offsets, output result
 * slots, selectable classifications, grading rules keyed by result code index, and a script model.
 * The script model's NrOfOutputs decides how many result slots setAutogradingResults keeps.
 * VerifyAutogradingTestResultTypes rebuilds the classifications and then maps each enabled one
 * onto a Custom test result type. The first two result names are pushed into TestResultUtils
 * whenever the result collection is replaced, or grows while being read. ReadXml and WriteXml
 * store everything as flat child elements of one wrapper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.AutogradingSettings
{
    public class AutogradingSettings : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
    {
        public int _nrOfOutputs = 2;
        /// <summary>
        /// This starts true, so data read from XML without an AutogradeWhenClosingSample element
        /// leaves the option on.
        /// </summary>
        private bool _autogradeWhenClosingSample = true;

        bool _enableAutograding;
        public bool EnableAutograding
        {
            get { return _enableAutograding; }
            set
            {
                if (_enableAutograding != value)
                {
                    _enableAutograding = value;
                    OnPropertyChanged("EnableAutograding");
                }
            }
        }

        public bool AutogradeWhenClosingSample
        {
            get { return _autogradeWhenClosingSample; }
            set
            {
                if (_autogradeWhenClosingSample != value)
                {
                    _autogradeWhenClosingSample = value;
                    OnPropertyChanged("AutogradeWhenClosingSample");
                }
            }
        }

        bool _offlineGrading;
        public bool OfflineGrading
        {
            get { return _offlineGrading; }
            set
            {
                if (_offlineGrading != value)
                {
                    _offlineGrading = value;
                    OnPropertyChanged("OfflineGrading");
                }
            }
        }

        bool _isPullMethod;
        public bool IsPullMethod
        {
            get { return _isPullMethod; }
            set
            {
                if (_isPullMethod != value)
                {
                    _isPullMethod = value;
                    OnPropertyChanged("IsPullMethod");
                }
            }
        }

        bool _autofocus;
        public bool Autofocus
        {
            get { return _autofocus; }
            set
            {
                if (_autofocus != value)
                {
                    _autofocus = value;
                    OnPropertyChanged("Autofocus");
                }
            }
        }

        ObservableCollection<PictureOffset> _startpictureoffset;
        public ObservableCollection<PictureOffset> StartPictureOffset
        {
            get => _startpictureoffset;
            set
            {
                if (_startpictureoffset != value)
                {
                    _startpictureoffset = value;
                    OnPropertyChanged("StartPictureOffset");
                }
            }
        }

        ObservableCollection<PictureOffset> _endpictureoffset;
        public ObservableCollection<PictureOffset> EndPictureOffset
        {
            get => _endpictureoffset;
            set
            {
                if (_endpictureoffset != value)
                {
                    _endpictureoffset = value;
                    OnPropertyChanged("EndPictureOffset");
                }
            }
        }

        ObservableCollection<AutogradingResult> _autogradingResults;
        public ObservableCollection<AutogradingResult> AutogradingResults
        {
            get => _autogradingResults;
            set
            {
                if (_autogradingResults != value)
                {
                    _autogradingResults = value;
                    OnPropertyChanged("AutogradingResults");
                    // Only replacing the whole collection republishes the names here. Adding items
                    // does not go through this setter, which is why ReadXml calls
                    // SetAutogradingResultNameInUtils itself after each Add.
                    SetAutogradingResultNameInUtils();
                }
            }
        }

        /// <summary>
        /// StartPicOffset and EndPicOffset hold the plain offsets of StartPictureOffset and
        /// EndPictureOffset. WriteXml clears and refills them from those collections before writing
        /// them.
        /// </summary>
        public List<double> StartPicOffset { get; set; }
        public List<double> EndPicOffset { get; set; }
        public int ResultCodeGroupNr { get; set; }
        /// <summary>
        /// The minimum is two because SetAutogradingResultNameInUtils reads indexes 0 and 1.
        /// </summary>
        private const int minimumAmountOfAutogradingResults = 2;

        public ObservableCollection<AutogradingClassification> AvailableClassifications { get; set; }
        /// <summary>
        /// This is evaluated again on each enumeration, so it always reflects whatever collection
        /// AvailableClassifications holds at that moment.
        /// </summary>
        public IEnumerable<AutogradingClassification> EnabledClassifications => AvailableClassifications.Where(a => a.Enabled);

        public Dictionary<int, GradingRule> ResultcodeRulesDictionary { get; set; }

        public HalconScriptModel HalconScriptModel { get; set; }

        public AutogradingSettings()
        {
            ResultcodeRulesDictionary = new Dictionary<int, GradingRule>();
            StartPictureOffset = new ObservableCollection<PictureOffset>();
            EndPictureOffset = new ObservableCollection<PictureOffset>();
            HalconScriptModel = new HalconScriptModel();
            StartPicOffset = new List<double>();
            EndPicOffset = new List<double>();
            // This assignment goes through the setter, but the new collection is empty, so nothing
            // is published to TestResultUtils.
            AutogradingResults = new ObservableCollection<AutogradingResult>();
            // These four defaults start disabled. ReadXml matches saved classifications to them by
            // name and updates their Enabled flag rather than adding duplicates.
            AvailableClassifications = new ObservableCollection<AutogradingClassification>
            {
                new AutogradingClassification {Name = "Bond 1 Bond", Enabled = false},
                new AutogradingClassification {Name = "Bond 1 Wire", Enabled = false},
                new AutogradingClassification {Name = "Bond 2 Bond", Enabled = false},
                new AutogradingClassification {Name = "Bond 2 Wire", Enabled = false}
            };
        }

        /// <summary>
        /// Sizes AutogradingResults to the script's NrOfOutputs. Example with 3 outputs and no
        /// existing slots: "Gold percentage", then "Padlift percentage", then "AutogradingResult 3"
        /// with an empty name. With 2 slots and 4 outputs, the loop at the end appends
        /// "AutogradingResult 3" and "AutogradingResult 4" and keeps the existing names.
        /// </summary>
        public void setAutogradingResults()
        {
            int outputs = HalconScriptModel.HalconScriptConfigModel.NrOfOutputs;
            if (AutogradingResults.Count == 0)
            {
                for (int i = 0; i < outputs; i++)
                {
                    if (i == 0)
                    {
                        AutogradingResult autogradingResult1 = new AutogradingResult()
                        {
                            Discription = "AutogradingResult " + 1,
                            Name = "Gold percentage"
                        };
                        AutogradingResults.Add(autogradingResult1);
                    }
                    else if (i == 1)
                    {
                        AutogradingResult autogradingResult2 = new AutogradingResult()
                        {
                            Discription = "AutogradingResult " + 2,
                            Name = "Padlift percentage"
                        };
                        AutogradingResults.Add(autogradingResult2);
                    }
                    else
                    {
                        AutogradingResult autogradingResult = new AutogradingResult()
                        {
                            Discription = $"AutogradingResult {i + 1}",
                            Name = ""
                        };
                        AutogradingResults.Add(autogradingResult);
                    }
                }
                return;
            }
            else if (AutogradingResults.Count > HalconScriptModel.HalconScriptConfigModel.NrOfOutputs)
            {
                AutogradingResults.Clear();
                setAutogradingResults();
            }
            while (AutogradingResults.Count < HalconScriptModel.HalconScriptConfigModel.NrOfOutputs)
            {
                AutogradingResult AG1 = new AutogradingResult()
                {
                    Discription = $"AutogradingResult {AutogradingResults.Count + 1}",
                    Name = ""
                };
                AutogradingResults.Add(AG1);
            }
        }

        /// <summary>
        /// With autograding on, the i-th enabled classification supplies the description for the
        /// i-th Custom type counted from the start type, and Custom types past the last
        /// classification are removed. Example: pull method with its four classifications gives
        /// Custom3 to Custom6 the names "Bond 1 Bond" to "Bond 2 Wire", and removes Custom7 to
        /// Custom9 along with Custom1 and Custom2. This stepping with ++ relies on Custom1 through
        /// Custom9 being consecutive enum values.
        /// </summary>
        public void VerifyAutogradingTestResultTypes(List<TestResultDefinition> TestResultDefinitions)
        {
            if (EnableAutograding)
            {
                // The classifications are rebuilt first, so the list taken below comes from the
                // current method and result slots rather than from values read from XML.
                EnableCorrectTestResultTypes();

                List<AutogradingClassification> results = EnabledClassifications?.ToList();
                if (results != null)
                {
                    int count = results.Count;
                    int index = 0;
                    TestResultType testresulttype = TestResultType.Custom1;

                    // Pull mode starts at Custom3 and drops Custom1 and Custom2 definitions,
                    // leaving those two types with no definition.
                    if (IsPullMethod)
                    {
                        testresulttype = TestResultType.Custom3;
                        TestResultDefinitions.RemoveAll(t => t.TestResultType == TestResultType.Custom1);
                        TestResultDefinitions.RemoveAll(t => t.TestResultType == TestResultType.Custom2);
                    }

                    while (testresulttype <= TestResultType.Custom9)
                    {
                        try
                        {
                            if (count > index)
                            {
                                AutogradingClassification autogradingClassification = results[index];
                                TestResultDefinition testResult = TestResultDefinitions.Find(t => t.TestResultType == testresulttype);
                                // A missing definition is created with FilterResult false and
                                // fresh SPCParameters. An existing one only gets its Description
                                // overwritten and keeps its other settings.
                                if (testResult == null)
                                {
                                    TestResultDefinitions.Add(new TestResultDefinition
                                    {
                                        TestResultType = testresulttype,
                                        FilterResult = false,
                                        Description = autogradingClassification.Name,
                                        SPCParameters = new SPCParameters()
                                    });
                                }
                                else
                                {
                                    testResult.Description = autogradingClassification.Name;
                                }
                            }
                            else
                            {
                                TestResultDefinitions.RemoveAll(t => t.TestResultType == testresulttype);
                            }
                        }
                        finally
                        {
                            // The finally advances type and index together on every pass, keeping
                            // each classification paired with its type.
                            ++testresulttype;
                            ++index;
                        }
                    }
                }
            }
            else
            {
                // With autograding off, every Custom1 to Custom9 definition is removed, whichever
                // method is selected.
                TestResultDefinitions.RemoveAll(t => t.TestResultType >= TestResultType.Custom1 && t.TestResultType <= TestResultType.Custom9);
            }
        }

        /// <summary>
        /// Replaces AvailableClassifications with a new collection in which every entry is enabled.
        /// For the pull method, these are the four fixed bond/wire entries. Otherwise there is one
        /// entry per result slot, named after it, including slots whose name is empty.
        /// </summary>
        private void EnableCorrectTestResultTypes()
        {
            if (IsPullMethod)
            {
                AvailableClassifications = new ObservableCollection<AutogradingClassification>
                {
                    new AutogradingClassification {Name = "Bond 1 Bond", Enabled = true},
                    new AutogradingClassification {Name = "Bond 1 Wire", Enabled = true},
                    new AutogradingClassification {Name = "Bond 2 Bond", Enabled = true},
                    new AutogradingClassification {Name = "Bond 2 Wire", Enabled = true}
                };
            }
            else
            {
                AvailableClassifications = new ObservableCollection<AutogradingClassification>();

                foreach (var AnalysisResult in AutogradingResults)
                {
                    AvailableClassifications.Add(new AutogradingClassification
                    {
                        Name = AnalysisResult.Name,
                        Enabled = true
                    });
                }
            }
        }

        /// <summary>
        /// With fewer than two results, TestResultUtils keeps whatever names it held before.
        /// </summary>
        public void SetAutogradingResultNameInUtils()
        {
            if (AutogradingResults.Count >= minimumAmountOfAutogradingResults)
            {
                TestResultUtils.AutogradingCustom1 = AutogradingResults[0].Name;
                TestResultUtils.AutogradingCustom2 = AutogradingResults[1].Name;
            }
        }

        #region IXmlSerializable
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads flat child elements until the wrapper's end tag. Each value goes into the existing
        /// collections, so reading into a freshly constructed instance adds to its defaults.
        /// ReadString leaves the reader on the child's end tag, and the loop's next Read moves past
        /// it, so only the wrapper's own end tag reaches the EndElement case.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // One counter numbers start and end offsets together in document order. Two start
            // offsets followed by two end offsets get indexes 0 and 1, then 2 and 3.
            int pictureIndex = 0;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            string elementName = reader.Name;
                            switch (elementName)
                            {
                                case "EnableAutograding": EnableAutograding = bool.Parse(reader.ReadString()); break;
                                case "AutogradeWhenClosingSample": AutogradeWhenClosingSample = bool.Parse(reader.ReadString()); break;
                                case "OfflineGrading": OfflineGrading = bool.Parse(reader.ReadString()); break;
                                case "IsPullMethod": IsPullMethod = bool.Parse(reader.ReadString()); break;
                                case "Autofocus": Autofocus = bool.Parse(reader.ReadString()); break;
                                // If TryParse fails, elem is set to 0, so unreadable text stores 0
                                // instead of throwing.
                                case "ResultCodeGroupNr": int.TryParse(reader.ReadString(), out int elem); ResultCodeGroupNr = elem; break;
                                case "AutogradingClassification":
                                    AutogradingClassification autogradingClassification = new AutogradingClassification();
                                    autogradingClassification.ReadXml(reader);
                                    // A classification whose name matches an existing one only
                                    // copies its Enabled flag. New names are appended. If a name
                                    // appears twice in the file, the later flag wins.
                                    if (!AvailableClassifications.Any(i => i.Name == autogradingClassification.Name))
                                    {
                                        AvailableClassifications.Add(autogradingClassification);
                                    }
                                    else
                                    {
                                        AvailableClassifications.Where(i => i.Name == autogradingClassification.Name).FirstOrDefault().Enabled = autogradingClassification.Enabled;
                                    }
                                    break;

                                case "GradingRule":
                                    var gradingRule = new GradingRule();
                                    gradingRule.ReadXml(reader);
                                    // Dictionary.Add throws ArgumentException when a
                                    // ResulcodeIndex repeats, including when the dictionary
                                    // already held that key before reading.
                                    ResultcodeRulesDictionary.Add(gradingRule.ResulcodeIndex, gradingRule);
                                    break;

                                case "StartPictureOffset":
                                    PictureOffset startPictureOffset = new PictureOffset();
                                    startPictureOffset.Index = pictureIndex; pictureIndex++;
                                    // Parsing with the invariant culture matches the invariant "R"
                                    // format used in WriteXml, so values read back the same
                                    // whatever the user's culture.
                                    startPictureOffset.Offset = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                                    StartPictureOffset.Add(startPictureOffset);
                                    break;

                                case "StartPicOffset":
                                    double startPicOffset = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                                    StartPicOffset.Add(startPicOffset);
                                    break;

                                case "EndPictureOffset":
                                    PictureOffset endPictureOffset = new PictureOffset();
                                    endPictureOffset.Index = pictureIndex; pictureIndex++;
                                    endPictureOffset.Offset = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                                    EndPictureOffset.Add(endPictureOffset);
                                    break;

                                case "EndPicOffset":
                                    double endPicOffset = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                                    EndPicOffset.Add(endPicOffset);
                                    break;

                                case "HalconScriptModel":
                                    HalconScriptModel halconscriptmodel = new HalconScriptModel();
                                    halconscriptmodel.ReadXml(reader);
                                    // The saved model replaces the default, so
                                    // setAutogradingResults sizes the slots from the saved
                                    // NrOfOutputs.
                                    HalconScriptModel = halconscriptmodel;
                                    break;

                                // Each AutogradingResults element holds a single result, and
                                // repeated elements append in order.
                                case "AutogradingResults":
                                    AutogradingResult nextAutogradingResult = new AutogradingResult();
                                    nextAutogradingResult.ReadXml(reader);
                                    AutogradingResults.Add(nextAutogradingResult);
                                    // Names are published after each Add. TestResultUtils first
                                    // receives them once the second result has been read.
                                    SetAutogradingResultNameInUtils();
                                    break;

                                default: XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true); break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Writes the flags, classifications, grading rules, both forms of the picture offsets, the
        /// result slots and finally the script model. Each rule is written with its own
        /// ResulcodeIndex, so ReadXml can rebuild the dictionary keys from the rules.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("EnableAutograding", EnableAutograding.ToString());
            writer.WriteElementString("AutogradeWhenClosingSample", AutogradeWhenClosingSample.ToString());
            writer.WriteElementString("OfflineGrading", OfflineGrading.ToString());
            writer.WriteElementString("IsPullMethod", IsPullMethod.ToString());
            writer.WriteElementString("Autofocus", Autofocus.ToString());
            writer.WriteElementString("ResultCodeGroupNr", ResultCodeGroupNr.ToString());
            foreach (AutogradingClassification autogradingClassification in AvailableClassifications)
            {
                writer.WriteStartElement("AutogradingClassification");
                autogradingClassification.WriteXml(writer);
                writer.WriteEndElement();
            }
            foreach (var gradingRule in ResultcodeRulesDictionary.Values)
            {
                writer.WriteStartElement("GradingRule");
                gradingRule.WriteXml(writer);
                writer.WriteEndElement();
            }
            // StartPicOffset is rebuilt from StartPictureOffset while writing, so both element
            // lists carry the same values. Offsets 1.5 and 2 produce two StartPictureOffset
            // elements and then two StartPicOffset elements with those values. Writing therefore
            // changes this list.
            StartPicOffset.Clear();
            foreach (PictureOffset startPictureOffset in StartPictureOffset)
            {
                // The "R" round-trip format with the invariant culture writes a text that parses
                // back to the same double.
                writer.WriteElementString("StartPictureOffset", startPictureOffset.Offset.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                StartPicOffset.Add(startPictureOffset.Offset);
            }
            foreach (double startPicOffset in StartPicOffset)
            {
                writer.WriteElementString("StartPicOffset", startPicOffset.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            }
            EndPicOffset.Clear();
            foreach (PictureOffset endPictureOffset in EndPictureOffset)
            {
                writer.WriteElementString("EndPictureOffset", endPictureOffset.Offset.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                EndPicOffset.Add(endPictureOffset.Offset);
            }
            foreach (double endPicOffset in EndPicOffset)
            {
                writer.WriteElementString("EndPicOffset", endPicOffset.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            }

            foreach (var autogradingResult in AutogradingResults)
            {
                writer.WriteStartElement("AutogradingResults");
                autogradingResult.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteStartElement("HalconScriptModel");
            HalconScriptModel.WriteXml(writer);
            writer.WriteEndElement();
        }
        #endregion
    }
}
