/*
 * Holds the peak-finder settings (an on/off switch, a count of maxima and a count of minima, each
 * 0 to 10, and two thresholds), raises change notifications for them and saves and loads them as
 * XML. The counts and the switch also decide which peak entries a list of TestResultDefinition
 * holds. GetTestResultTypesForPeakFinder builds that list from scratch,
 * VerifyTestResultsforPeakFinder trims or extends an existing list in place, and
 * SyncPeakTestResults copies another finder's counts and thresholds before merging its list. All
 * three walk TestResultType by adding 1, from MaxPeak01 up to MinPeak10, so the maxima and minima
 * must sit in that contiguous order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection.Emit;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses.PeakFinder;

namespace WELRORA.CondorSigma
{
    public class GraphPeakFinder : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<GraphPeakFinder>
    {
        #region backing variables
        private bool _enablePeakFinder;
        private int _maxNrPeaks;
        private int _minNrPeaks;
        /// <summary>
        /// Thresholds start at the ends of the double range until they are set or read from XML.
        /// </summary>
        private double _maxPeakThreshold = double.MaxValue;
        private double _minPeakThreshold = double.MinValue;
        #endregion

        #region properties
        public bool EnablePeakFinder
        {
            get
            {
                return _enablePeakFinder;
            }
            set
            {
                if (_enablePeakFinder != value)
                {                   
                    _enablePeakFinder = value;
                    OnPropertyChanged("EnablePeakFinder");
                   
                }

            }
        }
        public int MaxNrPeaks
        {
            get
            {
                return _maxNrPeaks;
            }
            set
            {
                if (_maxNrPeaks !=value)
                {
                    // Only 0 to 10 is accepted, matching the ten MaxPeak types; any other value is
                    // dropped silently with no notification, so setting 11 keeps the previous
                    // count.
                    if( value >= 0 && value < 11)
                    {
                        _maxNrPeaks = value;
                        OnPropertyChanged("MaxNrPeaks");
                    }
                }
            }
        }

        public int MinNrPeaks
        {
            get { return _minNrPeaks; }
            set
            {
                if (_minNrPeaks != value)
                {
                    // Same 0 to 10 limit as MaxNrPeaks, matching MinPeak01 to MinPeak10.
                    if (value >= 0 && value < 11)
                    {
                        _minNrPeaks = value;
                        OnPropertyChanged("MinNrPeaks");
                    }
                }
            }
        }


        public double MaxPeakThreshold
        {
            get { return _maxPeakThreshold; }
            set
            {
                if(_maxPeakThreshold != value)
                {
                    _maxPeakThreshold = value;
                    OnPropertyChanged("MaxPeakThreshold");
                }
            }
        }
       

        public double MinPeakThreshold
        {
            get { return _minPeakThreshold; }
            set
            {
                if (_minPeakThreshold != value)
                {
                    _minPeakThreshold = value;
                    OnPropertyChanged("MinPeakThreshold");
                }
            }
        }

        #endregion

        #region methods public
        public UIElement GetUserControl()
        {
            // The control gets this instance, so edits made there land on these properties.
            return new UserControlPeakFinder(this);
        }
        //this method will return all the possible peak TestResult types
        //filled with new SPC parameters
        public List<TestResultDefinition> GetTestResultTypesForPeakFinder()
        {
            // Stays empty when the finder is disabled or both counts are 0.
            List<TestResultDefinition> testresults = new List<TestResultDefinition>();   // the testResults to filled and return

            if (EnablePeakFinder)
            {
                if (MaxNrPeaks > 0)
                {
                    //enumerrate all the maxpeaks journals
                    int count = 0;
                    // Only the first MaxNrPeaks types are added; with MaxNrPeaks = 3 the result
                    // holds MaxPeak01, MaxPeak02 and MaxPeak03, each with default SPCParameters.
                    for (TestResultType rtype = TestResultType.MaxPeak01; rtype <= TestResultType.MaxPeak10; rtype += 1)
                    {
                        if (count < MaxNrPeaks)
                        {
                            testresults.Add(new TestResultDefinition() { TestResultType = rtype, SPCParameters = new SPCParameters() });  //include spc default parameters
                        }

                        count++;
                    }
                }
                
                if (MinNrPeaks > 0)
                {
                    //enumerrate all the min peaks journals
                    int count = 0;
                    // Minima follow the maxima in the result, so MaxNrPeaks = 2 and MinNrPeaks = 1
                    // gives MaxPeak01, MaxPeak02, MinPeak01.
                    for (TestResultType rtype = TestResultType.MinPeak01; rtype <= TestResultType.MinPeak10; rtype += 1)
                    {
                        if (count < MinNrPeaks)
                        {
                            testresults.Add(new TestResultDefinition() { TestResultType = rtype, SPCParameters = new SPCParameters() });  //include spc default parameters
                        }

                        count++;
                    }
                }
            }
            return testresults;
        }

        public void SyncPeakTestResults(GraphPeakFinder peakFinder, List<TestResultDefinition> curresults, List<TestResultDefinition> newresults)
        {
            // The counts and thresholds go through the setters, so a count outside 0 to 10 is not
            // copied. EnablePeakFinder is not copied here.
            this.MaxNrPeaks = peakFinder.MaxNrPeaks;
            this.MinNrPeaks = peakFinder.MinNrPeaks;
            this.MaxPeakThreshold = peakFinder.MaxPeakThreshold;
            this.MinPeakThreshold = peakFinder.MinPeakThreshold;

            //itterate thrugh all peak results to check which peak result is in new list and current list
            //disregard SPC parameters
            
            for (TestResultType rtype = TestResultType.MaxPeak01; rtype <= TestResultType.MinPeak10; rtype += 1)
            {
                // Find returns the first match, so when a type appears twice, one pass handles
                // only one of the entries.
                TestResultDefinition curtrd = curresults.Find(t => t.TestResultType == rtype);
                TestResultDefinition newtrd = newresults.Find(t => t.TestResultType == rtype);

                if(curtrd == null && newtrd != null)
                {
                    // A type found only in the new list is appended to the end of the current
                    // list.
                    curresults.Add(newtrd);
                }else if (curtrd != null && newtrd != null)
                {
                    curtrd = newtrd;
                }else if(curtrd != null && newtrd == null)
                {
                    //remove it since we doent need it anymore
                    curresults.Remove(curtrd);
                }
            }

        }


        //this method will re check the peak results and remove them or add them accordingly
        public void VerifyTestResultsforPeakFinder(List<TestResultDefinition> results)
        {
            // Makes the list match the current settings: types below the count are added if
            // missing, types at or above it are removed, and entries that already exist keep their
            // own SPCParameters.
            if (EnablePeakFinder)
            {
                if (MaxNrPeaks > 0)
                {
                    int count = 0;
                    for (TestResultType rtype = TestResultType.MaxPeak01; rtype <= TestResultType.MaxPeak10; rtype += 1)
                    {
                        // Find and Remove each act on the first matching entry only, so a
                        // duplicate of a type survives one pass.
                        TestResultDefinition trd = results.Find(t => t.TestResultType == rtype);

                        if (count < MaxNrPeaks)
                        {
                            if (trd == null)
                            {
                                // Missing entries are appended, so after several calls the peak
                                // entries need not be in type order.
                                results.Add(new TestResultDefinition() { TestResultType = rtype, SPCParameters = new SPCParameters() });  //include spc default parameters
                            }
                        }
                        else
                        {
                            if (trd != null)
                            {
                                results.Remove(trd);
                            }
                        }

                        count++;
                    }
                }
                else
                {
                    //RTtype can only apear if maxnrPeak is bigger then 0
                    results.RemoveAll(t => t.TestResultType >= TestResultType.MaxPeak01 && t.TestResultType < TestResultType.MinPeak01);
                }
                if (MinNrPeaks > 0)
                {
                    int count = 0;
                    for (TestResultType rtype = TestResultType.MinPeak01; rtype <= TestResultType.MinPeak10; rtype += 1)
                    {
                        TestResultDefinition trd = results.Find(t => t.TestResultType == rtype);

                        if (count < MinNrPeaks)
                        {
                            if (trd == null)
                            {
                                results.Add(new TestResultDefinition() { TestResultType = rtype, SPCParameters = new SPCParameters() });  //include spc default parameters
                            }
                        }
                        else
                        {
                            if (trd != null)
                            {
                                results.Remove(trd);
                            }
                        }

                        count++;
                    }
                }
                else
                {
                    //RTtype can only apear if minnrPeak is bigger then 0
                    results.RemoveAll(t => t.TestResultType >= TestResultType.MinPeak01);
                }
            }
            else
            {
                //ResultsType of the peak finder only appear when the peakfinder is enabled!
                results.RemoveAll(t => t.TestResultType >= TestResultType.MaxPeak01);
            }

        }

        #endregion methods public

        // --- Serialization ---
        // not using the simpleserializer
        // because this way we have full control over the xml output
        #region Serialization
        public XmlSchema GetSchema() { return null; }

        public void ReadXml(XmlReader reader)
        {
            // Reads child elements until the end tag named GraphPeakFinder, so it works whether
            // the reader starts on that start tag or just inside it.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case (XmlNodeType.Element):
                        #region XmlNodeType.Element
                        string n = reader.Name;
                        if (n == nameof(GraphPeakFinder))
                        {
                            // Skips the wrapper that WriteXml writes around the values.
                            continue;
                        }
                        else if (n == nameof(EnablePeakFinder))
                        {
                            // Values pass through the setters, so each change raises
                            // PropertyChanged and a count outside 0 to 10 is ignored. Text that
                            // does not parse throws a FormatException.
                            EnablePeakFinder = bool.Parse(reader.ReadString());
                        }
                        else if (n == nameof(MaxNrPeaks))
                        {
                            MaxNrPeaks = int.Parse(reader.ReadString());
                        }
                        else if (n == nameof(MinNrPeaks))
                        {
                            MinNrPeaks = int.Parse(reader.ReadString());
                        }
                        else if (n == nameof(MaxPeakThreshold))
                        {
                            // Invariant culture matches the "R" invariant text WriteXml writes, so
                            // a value such as 0.1 or double.MaxValue reads back exactly.
                            MaxPeakThreshold = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                        }
                        else if (n == nameof(MinPeakThreshold))
                        {
                            MinPeakThreshold = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // Any element not named above goes to XmlUtils.HandleUnhandledElement.
                            XmlUtils.HandleUnhandledElement(reader, n, GetType());
                        }
                        break;
                        #endregion
                    case (XmlNodeType.EndElement):
                        #region XmlNodeType.EndElement
                        if (reader.Name == nameof(GraphPeakFinder))
                        {
                            return;
                        }

                        break;
                        #endregion
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes its own wrapper element named after the runtime type, which ReadXml expects
            // to end with the name GraphPeakFinder.
            writer.WriteStartElement(GetType().Name);
            {
                writer.WriteElementString(nameof(EnablePeakFinder), EnablePeakFinder.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString(nameof(MaxNrPeaks), MaxNrPeaks.ToString());
                writer.WriteElementString(nameof(MinNrPeaks), MinNrPeaks.ToString());
                writer.WriteElementString(nameof(MaxPeakThreshold), MaxPeakThreshold.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteElementString(nameof(MinPeakThreshold), MinPeakThreshold.ToString("R", CultureInfo.InvariantCulture));
            }
            writer.WriteEndElement();
        }

        #endregion
        // --- Serialization ---

        #region IEquatable
        public bool Equals(GraphPeakFinder other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (this.EnablePeakFinder != other.EnablePeakFinder)
                return false;
            if (this.MaxNrPeaks != other.MaxNrPeaks)
                return false;
            if (this.MinNrPeaks != other.MinNrPeaks)
                return false;
            // Exact double comparison: a NaN threshold makes an instance unequal even to itself.
            if (this.MaxPeakThreshold != other.MaxPeakThreshold)
                return false;
            if (this.MinPeakThreshold != other.MinPeakThreshold)
                return false;
            return true;
        }
        #endregion

        #region overrides

        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ EnablePeakFinder.GetHashCode()
                ^ MaxNrPeaks.GetHashCode()
                ^ MinNrPeaks.GetHashCode()
                ^ MaxPeakThreshold.GetHashCode()
                ^ MinPeakThreshold.GetHashCode();
        }

        public override string ToString()
        {
            // Thresholds are formatted through the force formatter and followed by the force unit
            // in brackets. The numbers are joined with a non-breaking space after each colon.
            var forceFormatter = new FormatterForceToUserPreference();
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Enable peak finder :\u00A0{0}", EnablePeakFinder.ToString()));
            // Counts and thresholds appear only when the finder is enabled. The minimum settings
            // are labelled as troughs.
            if (EnablePeakFinder)
            {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Max Nr peaks :\u00A0{0}", MaxNrPeaks.ToString()));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Max peak threshold :\u00A0{0} {1}",
                    forceFormatter.Convert(MaxPeakThreshold, typeof(string), null, CultureInfo.InvariantCulture),
                    UnitForcePreset.UnitInBrackets));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Min Nr troughs :\u00A0{0}", MinNrPeaks.ToString()));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Min trough threshold :\u00A0{0} {1}",
                    forceFormatter.Convert(MinPeakThreshold, typeof(string), null, CultureInfo.InvariantCulture),
                    UnitForcePreset.UnitInBrackets));
            }

            return sb.ToString();
        }
        #endregion
    }
}
