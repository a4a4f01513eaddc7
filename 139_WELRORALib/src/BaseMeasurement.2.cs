/*
 * Holds the shared state of one measurement of a sample: sample and measurement numbers, result
 * code, statistics and failure flags, method, times and user, raising PropertyChanged when the
 * numbers, result code or flags are set so bound views refresh. Init must be called with the
 * method, tester and unit before use. Result files are named from sample number, measurement
 * number and start time, and the static helpers build wildcard patterns that match that naming.
 * XML serialization of Method, Tester and MeasurementUnit relies on type arrays that
 * InjectDerivedTypes stores before GetXmlAttributeOverrides reads them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    [Serializable]
    [DataContract(Namespace = "http://www.welrora.example")]
    [XmlInclude(typeof(MeasurementForce))]
    [ComVisible(false)]
    public abstract class BaseMeasurement : IXmlSerialize, INotifyPropertyChanged
    {
        /// <summary>
        /// Filled by Init from the tester's GetInfo and the unit's SerialNumber, so a serialized
        /// measurement keeps these strings while the tester and unit objects themselves are marked
        /// XmlIgnore.
        /// </summary>
        public string InfoTester;
        public string InfoMeasurementUnit;

        private int _sampleNr;

        [XmlIgnore]
        private ISimpleTester Tester { get; set; }

        [XmlIgnore]
        private IBaseMeasurementUnit MeasurementUnit { get; set; }

        public int SampleNr
        {
            get { return _sampleNr; }
            set
            {
                // Unlike the setters below, this raises PropertyChanged even when the value is
                // unchanged.
                _sampleNr = value;
                OnPropertyChanged("SampleNr");
            }
        }

        private int _measurementNr;

        public int MeasurementNr
        {
            get { return _measurementNr; }
            set
            {
                _measurementNr = value;
                OnPropertyChanged("MeasurementNr");
            }
        }

        private ResultCode _resultCode;

        public ResultCode ResultCode
        {
            get { return _resultCode; }
            set
            {
                // Casting both sides to object makes this a reference comparison, so only the same
                // instance assigned again is skipped, not an equal copy.
                if ((object)_resultCode == (object)value) return;

                _resultCode = value;
                OnPropertyChanged("ResultCode");
            }
        }

        private bool _useInStatistics;

        public bool UseInStatistics
        {
            get { return _useInStatistics; }
            set
            {
                if (_useInStatistics == value) return;

                _useInStatistics = value;
                OnPropertyChanged("UseInStatistics");
            }
        }

        /// <summary>
        /// Writing this field directly skips the PropertyChanged notification that the Failed
        /// setter raises.
        /// </summary>
        public bool _failed;

        public bool Failed
        {
            get { return _failed; }
            set
            {
                if (_failed == value) return;

                _failed = value;
                OnPropertyChanged("Failed");
            }
        }

        public BaseMethod Method { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime StopTime { get; set; }
        public string Remark { get; set; }

        public string User { get; set; }
        [XmlIgnore]
        public string Prefix { get; set; }
        [XmlIgnore]
        public string PathName { get; set; }

        public abstract void Write(string directory);

        public abstract void Save();
        public virtual void Update()
        {
        }
        /// <summary>
        /// Only moves the flags one way: a Disabled bit clears UseInStatistics and a Failed bit
        /// sets Failed, while missing bits leave both untouched, so this never re-enables
        /// statistics or clears a failure. With both bits set, UseInStatistics becomes false and
        /// Failed becomes true.
        /// </summary>
        public void ApplyResultCode()
        {
            if ((ResultCode.FailCode & ENFailCodes.Disabled) == ENFailCodes.Disabled)
            {
                UseInStatistics = false;
            }

            if ((ResultCode.FailCode & ENFailCodes.Failed) == ENFailCodes.Failed)
            {
                Failed = true;
            }
        }

        /// <summary>
        /// With prefix "F", SampleNr 12 and MeasurementNr 3 this gives
        /// "F_00000000000012_000003_&lt;start&gt;.xml" in the directory. When both numbers are zero
        /// it gives only "F_&lt;start&gt;.xml".
        /// </summary>
        public string SuggestFilename(string directory, string prefix)
        {
            if (SampleNr == 0 && MeasurementNr == 0)
            {
                return Path.Combine(
                    directory,
                    prefix + string.Format(CultureInfo.InvariantCulture,
                                           "_{0}.xml",
                                           new object[] { StartTime.ToString("yyyy-MM-dd_HH-mm-ss") }));
            }
            return Path.Combine(
                directory,
                prefix + string.Format(CultureInfo.InvariantCulture,
                                       "_{0:D14}_{1:D6}_{2}.xml",
                                       new object[] { SampleNr, MeasurementNr, StartTime.ToString("yyyy-MM-dd_HH-mm-ss") }));
        }

        /// <summary>
        /// Keeps the first two underscore-separated pieces, the prefix and the padded sample
        /// number: "F_00000000000012_000003_x" gives "F_00000000000012_*.xml". A prefix containing
        /// '_' shifts the pieces so the pattern no longer covers the sample. Returns null for null
        /// input or a string with no underscore.
        /// </summary>
        public static string GetSearchStringForAllFilesInSample(string fileNamePart)
        {
            if (fileNamePart != null)
            {
                string[] pieces = fileNamePart.Split('_');

                if (pieces != null && pieces.Length >= 2)
                {
                    return pieces[0] + '_' + pieces[1] + "_*.xml";
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null by default; derived measurements override it to supply a view, so callers
        /// must handle null.
        /// </summary>
        public virtual UserControl GetUserControlMeasurement(Window ownerWindow)
        {
            return null;
        }

        public virtual Window GetResultWindow(Window owner, MachineParameters machineParameters)
        {
            return null;
        }

        public Window GetMeasurementEditDialog(Window owner)
        {
            return new WindowMeasurementEditDialog(owner, this);
        }

        /// <summary>
        /// Sample 12 with prefix "F" searches "F_00000000000012_*_*.xml", which matches only names
        /// in the numbered SuggestFilename form.
        /// </summary>
        public static string[] GetFilenames(string directory, string prefix, int sampleNr)
        {
            // get all results of one sample
            return Directory.GetFiles(directory,
                                      string.Format(CultureInfo.InvariantCulture, "{0}_{1:D14}_*_*.xml",
                                                    new object[] { prefix, sampleNr }));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(String name)
        {
            // Take copy to prevent thread issues
            PropertyChangedEventHandler handler = PropertyChanged;
            if ( handler != null )
            {
                handler( this, new PropertyChangedEventArgs( name ) );
            }
        }

        /// <summary>
        /// A failure reading the user name is only traced, leaving User unchanged. Both
        /// simpleTester and baseMeasurementUnit are dereferenced below, so null for either throws.
        /// </summary>
        public void Init(BaseMethod baseMethod, ISimpleTester simpleTester, IBaseMeasurementUnit baseMeasurementUnit)
        {
            try
            {
                User = Environment.UserDomainName + "\\" + Environment.UserName;
            }
            catch (Exception e)
            {
                Trace.WriteLine(Utils.DescribeException(e));
            }

            Method = baseMethod;
            Tester = simpleTester;
            MeasurementUnit = baseMeasurementUnit;

            InfoTester = simpleTester.GetInfo();
            InfoMeasurementUnit = baseMeasurementUnit.SerialNumber;
        }
        /// <summary>
        /// Static, so every instance shares the arrays last passed to InjectDerivedTypes.
        /// </summary>
        private static System.Type[] aDerivedTypesMethod;
        private static System.Type[] aDerivedTypesTester;
        private static System.Type[] aDerivedTypesMeasurementUnit;

        public virtual void SaveAsSpreadSheet(string fileName)
        {
            
        }

        public abstract object XmlRead(string file);
        public static void InjectDerivedTypes(Type[] aDerivedTypesMethod, Type[] aDerivedTypesTester,
                                                         Type[] aDerivedTypesMeasurementUnit)
        {
            BaseMeasurement.aDerivedTypesMethod = aDerivedTypesMethod;
            BaseMeasurement.aDerivedTypesTester = aDerivedTypesTester;
            BaseMeasurement.aDerivedTypesMeasurementUnit = aDerivedTypesMeasurementUnit;
        }

        /// <summary>
        /// Builds a new set of overrides on each call, keyed by the member names on
        /// BaseMeasurement; InjectDerivedTypes must have run first or the static arrays are still
        /// null.
        /// </summary>
        public static XmlAttributeOverrides GetXmlAttributeOverrides()
        {
            Type type = typeof(BaseMeasurement);

            XmlAttributeOverrides overrides = new XmlAttributeOverrides();

            overrides.Add(type, "Method", Utils.GetXmlAttributes(aDerivedTypesMethod));
            overrides.Add(type, "Tester", Utils.GetXmlAttributes(aDerivedTypesTester));
            overrides.Add(type, "MeasurementUnit", Utils.GetXmlAttributes(aDerivedTypesMeasurementUnit));
            return overrides;
        }
    }
}
