/*
 * Holds one configurable SPC limit, tests values against it and stores it as XML. Each
 * CheckIfValueIs method first matches the warning's action, test result type and statistics type
 * through Applies, and only then compares the value through IsHit, so a warning answers true only
 * for the one action it carries. The remark and reject checks fix the statistics type to Value.
 * Every property setter raises a change notification only when the value really changes. WriteXml
 * and ReadXml exchange the six settings as named child elements, and Equals compares all six.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SharedClasses.SPCWarnings;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// One SPC limit of a method: a value of one test result type (or of its statistics) compared
    /// against Value with ValueComparer; when the comparison holds, the Action applies (fail,
    /// warning, remark, engineer unlock or reject). For example Smaller with Value 5 makes 4.9 a
    /// hit and 5 not.
    /// </summary>
    public class SPCWarning : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<SPCWarning>
    {
        private string _warningName;
        private TestResultType _testResultType;
        private StatisticsType _statisticsType;
        private ENComparers _valueComparer;
        private ENActions _action;
        private double _value;

        public string WarningName
        {
            get { return _warningName; }
            set { if (_warningName != value) { _warningName = value; OnPropertyChanged(); } }
        }

        public TestResultType TestResultType
        {
            get { return _testResultType; }
            set { if (_testResultType != value) { _testResultType = value; OnPropertyChanged(); } }
        }

        public StatisticsType StatisticsType
        {
            get { return _statisticsType; }
            set { if (_statisticsType != value) { _statisticsType = value; OnPropertyChanged(); } }
        }

        public ENComparers ValueComparer
        {
            get { return _valueComparer; }
            set { if (_valueComparer != value) { _valueComparer = value; OnPropertyChanged(); } }
        }

        public ENActions Action
        {
            get { return _action; }
            set { if (_action != value) { _action = value; OnPropertyChanged(); } }
        }

        public double Value
        {
            get { return _value; }
            set { if (_value != value) { _value = value; OnPropertyChanged(); } }
        }

        public UIElement GetSPCWarningUI(List<TestResultDefinition> testResultDefinitions, User user)
        {
            return new UserControlSPCWarning(this, testResultDefinitions, user);
        }

        /// <summary>
        /// True when val lies beyond the limit in the direction of the comparer.
        /// </summary>
        public bool IsHit(double val)
        {
            // An enum value outside the four comparers never hits. A NaN in val or Value never
            // hits either, because every comparison with NaN is false.
            switch (ValueComparer)
            {
                case ENComparers.Smaller: return val < Value;
                case ENComparers.SmallerOrEqual: return val <= Value;
                case ENComparers.Larger: return val > Value;
                case ENComparers.LargerOrEqual: return val >= Value;
                default: return false;
            }
        }

        private bool Applies(ENActions action, TestResultType type, StatisticsType stattype)
        {
            // All three must match exactly. A ConsiderFail warning set on one statistics type
            // never fires for a value of another statistics type, however far beyond the limit the
            // value is.
            return Action == action && TestResultType == type && StatisticsType == stattype;
        }

        public bool CheckIfValueIsFail(double val, TestResultType type, StatisticsType stattype)
        {
            // The fail, warning and unlock checks share one pattern: with && the value comparison
            // runs only after action, type and statistics type all match.
            return Applies(ENActions.ConsiderFail, type, stattype) && IsHit(val);
        }

        public bool CheckIfValueIsWarning(double val, TestResultType type, StatisticsType stattype)
        {
            return Applies(ENActions.ConsiderWarning, type, stattype) && IsHit(val);
        }

        /// <summary>
        /// A remark is forced for a single result value beyond the limit.
        /// </summary>
        public bool CheckIfValueIsForceRemark(double val, TestResultType type)
        {
            // The statistics type is fixed to Value here, so a ForceRemark warning set on any
            // other statistics type never forces a remark.
            return Applies(ENActions.ForceRemark, type, StatisticsType.Value) && IsHit(val);
        }

        public bool CheckIfValueIsUnlockByEngineer(double val, TestResultType type, StatisticsType stattype)
        {
            return Applies(ENActions.UnlockByEngineer, type, stattype) && IsHit(val);
        }

        /// <summary>
        /// A single result value beyond a reject limit rejects the measurement for every user; the
        /// name of this warning is returned for the message. skip stays false: the rejected
        /// measurement gives back its number.
        /// </summary>
        public bool CheckIfValueIsReject(double val, TestResultType type, User user, out string warningname, out bool skip)
        {
            // Both out values are set before any test, as C# requires on every return path.
            // warningname stays null unless the limit is hit.
            skip = false;
            warningname = null;
            if (Applies(ENActions.Reject, type, StatisticsType.Value) && IsHit(val))
            {
                warningname = WarningName;
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            // Invariant culture prints Value with a point as the decimal separator, for example
            // 2.5 and not 2,5.
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1} {2} {3} {4} -> {5}", WarningName, TestResultType, StatisticsType, ValueComparer, Value, Action);
        }

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the values written by WriteXml until the end of the SPCWarning element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // MoveToElement returns from an attribute to its owner element, so Depth and
            // IsEmptyElement describe the element itself. An empty element leaves every property
            // unchanged.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // The loop stops at the end tag on this depth. Names are matched at any depth below
            // it, so the values are found inside the SPCWarning element that WriteXml adds, and
            // unknown elements are passed over.
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    return;
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                switch (reader.Name)
                {
                    // ReadString leaves the reader on the child's end tag, one level deeper, so
                    // that tag does not end the loop. Enum.Parse and double.Parse throw on text
                    // that is not a member name or a number, and values read before that stay set.
                    case "WarningName": WarningName = reader.ReadString(); break;
                    case "TestResultType": TestResultType = (TestResultType)Enum.Parse(typeof(TestResultType), reader.ReadString()); break;
                    case "StatisticsType": StatisticsType = (StatisticsType)Enum.Parse(typeof(StatisticsType), reader.ReadString()); break;
                    case "ValueComparer": ValueComparer = (ENComparers)Enum.Parse(typeof(ENComparers), reader.ReadString()); break;
                    case "Action": Action = (ENActions)Enum.Parse(typeof(ENActions), reader.ReadString()); break;
                    case "Value": Value = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The settings are nested inside an SPCWarning element within whatever element the
            // caller has open. Value uses the round-trip format "R" in invariant culture, so
            // ReadXml parses back exactly the same double.
            writer.WriteStartElement("SPCWarning");
            writer.WriteElementString("WarningName", WarningName ?? string.Empty);
            writer.WriteElementString("TestResultType", TestResultType.ToString());
            writer.WriteElementString("StatisticsType", StatisticsType.ToString());
            writer.WriteElementString("ValueComparer", ValueComparer.ToString());
            writer.WriteElementString("Action", Action.ToString());
            writer.WriteElementString("Value", Value.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
        #endregion

        public bool Equals(SPCWarning other)
        {
            if ((object)other == null)
                return false;
            return WarningName == other.WarningName && TestResultType == other.TestResultType && StatisticsType == other.StatisticsType
                && ValueComparer == other.ValueComparer && Action == other.Action && Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SPCWarning);
        }

        public override int GetHashCode()
        {
            // The hash uses a subset of the fields that Equals compares, so equal warnings still
            // share a hash. Warnings that differ only in statistics type or comparer collide.
            return (WarningName ?? string.Empty).GetHashCode() ^ TestResultType.GetHashCode() ^ Action.GetHashCode() ^ Value.GetHashCode();
        }
    }
}
