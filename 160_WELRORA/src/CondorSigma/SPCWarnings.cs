/*
 * Keeps a list of SPC warning rules and checks test result values against them. Each single-value
 * check keeps only the rules whose TestResultType and action match, scales the value through
 * CalcValue, and ORs the answers of those rules, so once one rule reports true the remaining rules
 * are not asked. The list-level checks run the single-value check for each result with
 * StatisticsType.Value and return true at the first result that triggers. The fail-limit getters
 * scan only ConsiderFail rules, and ReadXml and WriteXml move the list to and from XML under a
 * Warnings element inside an element named after the type.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.SPCWarnings.ViewModels;
using WELRORA.SharedClasses.SPCWarnings.Views;

namespace WELRORA.CondorSigma
{
    public class SPCWarnings : IXmlSerializable
    {
        #region Properties
        /// <summary>
        /// Has no setter, so the same list instance lives as long as this object; ReadXml clears
        /// and refills it rather than replacing it.
        /// </summary>
        public List<SPCWarning> Warnings { get; } = new List<SPCWarning>();
        #endregion

        #region Methods
        public SPCWarnings()
        {
        }

        /// <summary>
        /// Each call returns a new view whose DataContext is a new view model built over this
        /// instance and the given method.
        /// </summary>
        public UIElement GetSPCWarningsUI(IMethod method)
        {
            var vm = new ViewModelSPCWarnings(this, method);
            return new ViewSPCWarnings { DataContext = vm };
        }

        /// <summary>
        /// Returns the value that rules compare against. Fails and Pass statistics pass unchanged;
        /// otherwise the factor is applied only for test types that support a correlation factor.
        /// Example: value 2.0 with factor 1.5, StatisticsType.Value and a supporting type gives
        /// 3.0, while the same call with StatisticsType.Fails gives 2.0.
        /// </summary>
        private double CalcValue(double value, double factor, TestResultType type, StatisticsType stattype)
        {

            if ((stattype == StatisticsType.Fails) || (stattype == StatisticsType.Pass))
                return value;

            if (TestResultTypeClass.TestTypeSupportsCorrelationFactor(type))
                return value * factor;

            return value;

        }

        /// <summary>
        /// True if any ConsiderFail rule for this type reports the scaled value as a fail; with no
        /// matching rule the result is false.
        /// </summary>
        public bool CheckIfValueIsFail(double val, double factor, TestResultType type, StatisticsType stattype)
        {
            bool rv = false;
            List<SPCWarning> l = Warnings.FindAll(delegate (SPCWarning w) { return ((w.TestResultType == type) && (w.Action == ENActions.ConsiderFail)); });
            if (l != null)
            {
                foreach (SPCWarning w in l)
                    rv = rv || w.CheckIfValueIsFail(CalcValue(val, factor, type, stattype), type, stattype);
            }
            return rv;
        }

        /// <summary>
        /// Same filtering and OR logic as the fail check, but over ConsiderWarning rules and each
        /// rule's warning test.
        /// </summary>
        public bool CheckIfValueIsWarning(double val, double factor, TestResultType type, StatisticsType stattype)
        {
            bool rv = false;
            List<SPCWarning> l = Warnings.FindAll(delegate (SPCWarning w) { return ((w.TestResultType == type) && (w.Action == ENActions.ConsiderWarning)); });
            if (l != null)
            {
                foreach (SPCWarning w in l)
                    rv = rv || w.CheckIfValueIsWarning(CalcValue(val, factor, type, stattype), type, stattype);
            }
            return rv;
        }

        /// <summary>
        /// Reports whether any ForceRemark rule for this type fires and names the first rule that
        /// did. Because rv stays true once set, the short-circuit skips later rules and the name is
        /// taken only once; when nothing fires the name stays null.
        /// </summary>
        private bool CheckIfValueIsForceRemark(double val, double factor, TestResultType type, StatisticsType stattype, out string warningname)
        {
            warningname = null;
            bool rv = false;
            List<SPCWarning> l = Warnings.FindAll(delegate (SPCWarning w) { return ((w.TestResultType == type) && (w.Action == ENActions.ForceRemark)); });
            if (l != null)
            {
                foreach (SPCWarning w in l)
                {
                    rv = rv || w.CheckIfValueIsForceRemark(CalcValue(val, factor, type, stattype), type);
                    if (rv && warningname == null)
                    {
                        warningname = w.WarningName;
                    }
                }
            }
            return rv;
        }

        private bool CheckIfValueIsUnlockByEngineer(double val, double factor, TestResultType type, StatisticsType stattype)
        {
            bool rv = false;
            List<SPCWarning> l = Warnings.FindAll(delegate (SPCWarning w) { return ((w.TestResultType == type) && (w.Action == ENActions.UnlockByEngineer)); });
            if (l != null)
            {
                foreach (SPCWarning w in l)
                {
                    // Like the other checks the value is scaled by the factor before it is
                    // compared for engineer unlock.
                    rv = rv || w.CheckIfValueIsUnlockByEngineer(CalcValue(val, factor, type, stattype), type, stattype);
                }
            }
            return rv;
        }

        /// <summary>
        /// The user is passed to each Reject rule, and each rule sets both out values itself. Once
        /// a rule returns true the short-circuit stops further calls, so warningname and skip hold
        /// what that rule wrote; if none fires they hold what the last evaluated rule wrote, or
        /// null and false when no Reject rule exists.
        /// </summary>
        private bool CheckIfValueIsReject(double val, double factor, TestResultType type, StatisticsType stattype, User user, out string warningname, out bool skip)
        {
            skip = false;
            warningname = null;
            bool rv = false;
            List<SPCWarning> l = Warnings.FindAll(delegate (SPCWarning w) { return ((w.TestResultType == type) && (w.Action == ENActions.Reject)); });
            if (l != null)
            {
                foreach (SPCWarning w in l)
                    rv = rv || w.CheckIfValueIsReject(CalcValue(val, factor, type, stattype), type, user, out warningname, out skip);
            }
            return rv;
        }

        /// <summary>
        /// Returns true at the first result that any ConsiderFail rule of its own type flags,
        /// leaving later results unchecked; null or empty input gives false.
        /// </summary>
        public bool CheckIfValuesAreFail(List<ITestResult> values, double factor)
        {
            if (values != null)
            {
                foreach (ITestResult r in values)
                {
                    // Remark: we always take the value, CalcValue does the magic, therewith we want
                    //        statistisches did pass / fail remark as well
                    if (CheckIfValueIsFail(r.Value, factor, r.TestResultType, StatisticsType.Value))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true at the first result that triggers a ForceRemark rule, with warningname
        /// naming that rule. Each checked result resets the out value, so on false it ends null.
        /// </summary>
        public bool CheckIfValuesForceRemark(List<ITestResult> values, double factor, out string warningname)
        {
            warningname = null;
            if (values != null)
            {
                foreach (ITestResult r in values)
                {
                    // Remark: we always take the value, CalcValue does the magic, therewith we want
                    //        statistisches did pass / fail remark as well
                    if (CheckIfValueIsForceRemark(r.Value, factor, r.TestResultType, StatisticsType.Value, out warningname))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// On true, warningname and skip come from the result that fired; on false they carry what
        /// the check of the last result wrote, or null and false for null or empty input.
        /// </summary>
        public bool CheckIfValuesAreReject(List<ITestResult> values, double factor, User user, out string warningname, out bool skip)
        {
            skip = false;
            warningname = null;
            if (values != null)
            {
                foreach (ITestResult r in values)
                {
                    // Remark: we always take the value, CalcValue does the magic, therewith we want
                    //        statistisches did pass / fail remark as well
                    if (CheckIfValueIsReject(r.Value, factor, r.TestResultType, StatisticsType.Value, user, out warningname, out skip))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes any sequence, unlike the other list checks, and returns true at the first result
        /// that triggers an UnlockByEngineer rule.
        /// </summary>
        public bool CheckIfValuesUnlockByEngineer(IEnumerable<ITestResult> values, double factor)
        {
            if (values != null)
            {
                foreach (ITestResult r in values)
                {
                    if (CheckIfValueIsUnlockByEngineer(r.Value, factor, r.TestResultType, StatisticsType.Value))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// gets the lower fail limit out of all available SPCWarnings of this measurement
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public double? GetLowerFailLimit(TestResultType type)
        {
            // Null means no ConsiderFail rule with a Smaller or SmallerOrEqual comparer exists for
            // this type; otherwise the smallest rule value wins, so rules at 5 and 3 give 3.
            // Values are returned as stored, without the correlation factor.
            double? rv = null;
            List<SPCWarning> l = Warnings.FindAll(delegate (SPCWarning w) { return ((w.TestResultType == type) && (w.Action == ENActions.ConsiderFail)
                                                                                    && ((w.ValueComparer == ENComparers.Smaller) || (w.ValueComparer == ENComparers.SmallerOrEqual))); });
            if (l != null)
            {
                foreach (SPCWarning w in l)
                {
                    if (!rv.HasValue || rv > w.Value)
                    {
                        rv = w.Value;
                    }
                }
            }
            return rv;
        }

        /// <summary>
        /// gets the upper fail limit out of all available SPCWarnings of this measurement
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public double? GetUpperFailLimit(TestResultType type)
        {
            // Mirror of the lower limit: keeps the largest value among Larger or LargerOrEqual
            // fail rules, so rules at 7 and 9 give 9, and null when there is none.
            double? rv = null;
            List<SPCWarning> l = Warnings.FindAll(delegate (SPCWarning w) { return ((w.TestResultType == type) && (w.Action == ENActions.ConsiderFail)
                                                                                    && ((w.ValueComparer == ENComparers.Larger) || (w.ValueComparer == ENComparers.LargerOrEqual))); });
            if (l != null)
            {
                foreach (SPCWarning w in l)
                {
                    if (!rv.HasValue || rv < w.Value)
                    {
                        rv = w.Value;
                    }
                }
            }
            return rv;
        }

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads nodes until the closing SPCWarnings tag, which it consumes before returning;
        /// elements with other names are passed over.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // A Warnings element clears the list, so reading replaces the held
                            // rules instead of adding to them.
                            case "Warnings":
                                Warnings.Clear();
                                break;
                            // Each SPCWarning element is read into a new rule and appended in
                            // document order.
                            case "SPCWarning":
                                SPCWarning sw = new SPCWarning();
                                sw.ReadXml(reader);
                                Warnings.Add(sw);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // End tags with other names are ignored and reading continues.
                        if (reader.Name == "SPCWarnings")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // The wrapping element is named after the runtime type, which for this class is
            // SPCWarnings, the end tag ReadXml waits for.
            writer.WriteStartElement(GetType().Name);
            {
                // write warnings list
                if (Warnings != null)
                {
                    writer.WriteStartElement("Warnings");
                    foreach (SPCWarning sw in Warnings)
                    {
                        sw.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
        #endregion
        #endregion
    }
}
