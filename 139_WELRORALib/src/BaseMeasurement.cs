/*
 * Defines the abstract base for one measurement. It records sample and measurement numbers, result
 * code, timing, user, and the method, tester and measurement unit used, and raises PropertyChanged
 * for its numbers and flags. Init fills in the run context, and ApplyResultCode turns result-code
 * bits into statistics and failure flags. SuggestFilename and the static search helpers share one
 * naming scheme: prefix, zero-padded numbers, start time. Derived classes supply writing, saving
 * and reading, and InjectDerivedTypes feeds the XML overrides for the polymorphic members.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELRORA.Interfaces;
using WELRORA.ResultCodesCore;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace WELRORA.Lib {
    #region class BaseMeasurement
    [ComVisible(false)]
    [Serializable]
	[DataContract(Namespace="http://www.welrora.com")]
	[XmlInclude(typeof(MeasurementForce))]
    public abstract class BaseMeasurement : IXmlSerialize, INotifyPropertyChanged {
        private int _sampleNr = 0;
        private int _measurementNr;
        private ResultCode _resultCode;
        private double _gradingPercentage;
        private bool _useInStatistics;
        /// <summary>
        /// Because _failed is public, writing it directly bypasses the Failed setter and raises no
        /// PropertyChanged.
        /// </summary>
        public bool _failed;
        /// <summary>
        /// Filled by Init from the tester's GetInfo and the unit's serial number. This keeps a text
        /// record of both, since the object references themselves are marked XmlIgnore.
        /// </summary>
        public string InfoTester;
        public string InfoMeasurementUnit;
		

		public BaseMethod Method { get; set; }
		[XmlIgnore]
		private ISimpleTester Tester { get; set; }
		[XmlIgnore]
		private IBaseMeasurementUnit MeasurementUnit {get; set; }

		#region Properties
        /// <summary>
        /// SampleNr and MeasurementNr notify on every assignment, even of an unchanged value. The
        /// other setters below notify only on a real change.
        /// </summary>
        public int SampleNr {
            get {
                return _sampleNr;
            }
            set {
                _sampleNr = value;
                OnPropertyChanged("SampleNr");
            }
        }
        public int MeasurementNr {
            get {
                return _measurementNr;
            }
            set {
                _measurementNr = value;
                OnPropertyChanged("MeasurementNr");
            }
        }
		public ResultCode ResultCode {
            get {
                return _resultCode;
            }
            set {
                if (_resultCode != value) {
                    _resultCode = value;
                    OnPropertyChanged("ResultCode");
                }
            }
        }
        public double GradingPercentage {
            get {
                return _gradingPercentage;
            }
            set {
                if (_gradingPercentage != value) {
                    _gradingPercentage = value;
                    OnPropertyChanged("GradingPercentage");
                }
            }
        }
        public bool UseInStatistics {
            get {
                return _useInStatistics;
            }
            set {
                if (_useInStatistics != value) {
                    _useInStatistics = value;
                    OnPropertyChanged("UseInStatistics");
                }
            }
        }
        public bool Failed {
            get {
                return _failed;
            }
            set {
                if (_failed != value) {
                    _failed = value;
                    OnPropertyChanged("Failed");
                }
            }
        }
        public DateTime StartTime { get; set; }
        public DateTime StopTime { get; set; }
		public string Remark { get; set; }
		public string User { get; set; }
		[XmlIgnore]
		public string Prefix { get; set; }
		[XmlIgnore]
		public string PathName { get; set; }
		#endregion Properties

		public abstract void Write(string directory);
		public abstract void Save();
		public abstract object XmlRead(string file);

		#region Methods
		public virtual void Update() {
		}

		/// <summary>
		/// This only clears UseInStatistics or sets Failed and never reverts either, so a later
		/// code without these bits leaves earlier flags in place. The two bits are tested
		/// independently, so one code can trigger both.
		/// </summary>
		public void ApplyResultCode() {
			if ((ResultCode.FailCode & ENResultCodeActions.Disabled) == ENResultCodeActions.Disabled) {
				UseInStatistics = false;
			}
			if ((ResultCode.FailCode & ENResultCodeActions.Failed) == ENResultCodeActions.Failed) {
				Failed = true;
			}
		}

		/// <summary>
		/// When both numbers are zero, the short form prefix_&lt;start time&gt;.xml is used.
		/// Otherwise the sample is padded to 14 digits and the measurement to 6. Example: prefix P,
		/// SampleNr 12 and MeasurementNr 3 give P_00000000000012_000003_&lt;start time&gt;.xml
		/// inside directory.
		/// </summary>
		public string SuggestFilename(string directory, string prefix) {
			if (SampleNr == 0 && MeasurementNr == 0) {
				return Path.Combine(
						directory,
						(prefix +
						string.Format(System.Globalization.CultureInfo.InvariantCulture, "_{0}.xml",
							StartTime.ToString("yyyy-MM-dd_HH-mm-ss"))));
			} else {
				return Path.Combine(
						directory,
						(prefix +
						string.Format(System.Globalization.CultureInfo.InvariantCulture, "_{0:D14}_{1:D6}_{2}.xml", SampleNr, MeasurementNr, StartTime.ToString("yyyy-MM-dd_HH-mm-ss"))));
			}
		}

		/// <summary>
		/// Keeps the first two underscore-separated parts and appends _*.xml. For example,
		/// P_00000000000012_000003_x.xml becomes P_00000000000012_*.xml, which matches every file
		/// of that sample. Returns null for null input or when the text has no underscore.
		/// </summary>
		public static string GetSearchStringForAllFilesInSample(string fileNamePart) {
			if (fileNamePart != null) {
				string[] parts = fileNamePart.Split(new char[] { '_' });
				if (parts != null && parts.Length >= 2) {
					return parts[0] + '_' + parts[1] + "_*.xml";
				}
			}
			return null;
		}

		#region Overloadable Methods
		public virtual UserControl GetUserControlMeasurement(Window ownerWindow) {
			return null;
		}

		public virtual Window GetResultWindow(Window owner, MachineParameters machineParameters) {
			return null;
		}

        /// <summary>
        /// Not virtual despite the region, so every measurement type gets the same edit dialog,
        /// bound to this instance.
        /// </summary>
        public Window GetMeasurementEditDialog(Window owner)
        {
            return new WindowMeasurementEditDialog(owner, this);
        }
		#endregion Overloadable Methods

		#region Static Methods
		/// <summary>
		/// The pattern matches only the long SuggestFilename form with the same prefix and 14-digit
		/// sample number. Short-form files, written when both numbers are zero, are not matched.
		/// </summary>
		public static string[] GetFilenames(string directory, string prefix, int sampleNr) {
			return Directory.GetFiles(directory, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}_{1:D14}_*_*.xml", prefix, sampleNr));
		}
#endregion Static Methods
#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The delegate is copied to a local first, so a handler removed on another thread between
		/// the check and the call cannot cause a null invocation.
		/// </summary>
		protected virtual void OnPropertyChanged(string name) {
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) {
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
#endregion INotifyPropertyChanged
		#endregion Methods


		public void Init(BaseMethod baseMethod, ISimpleTester simpleTester, IBaseMeasurementUnit baseMeasurementUnit) {
			try {
				User = Environment.UserDomainName + "\\" +
					Environment.UserName;
			} catch (Exception e) {
				Utils.HandleException(e);
			}
			Method = baseMethod;
			Tester = simpleTester;
			MeasurementUnit = baseMeasurementUnit;
			InfoTester = simpleTester.GetInfo();
			InfoMeasurementUnit = baseMeasurementUnit.SerialNumber;
		}

		public virtual void SaveAsSpreadSheet(string fileName) {
		}

		private static Type[] aDerivedTypesMethod;
		private static Type[] aDerivedTypesTester;
		private static Type[] aDerivedTypesMeasurementUnit;
		/// <summary>
		/// Stores the concrete types that Method, Tester and MeasurementUnit may hold. These static
		/// arrays are shared by all measurements.
		/// </summary>
		public static void InjectDerivedTypes(Type[] aDerivedTypesMethod, Type[] aDerivedTypesTester, Type[] aDerivedTypesMeasurementUnit) {
			BaseMeasurement.aDerivedTypesMethod = aDerivedTypesMethod;
			BaseMeasurement.aDerivedTypesTester = aDerivedTypesTester;
			BaseMeasurement.aDerivedTypesMeasurementUnit = aDerivedTypesMeasurementUnit;
		}
		/// <summary>
		/// Reads the arrays stored by InjectDerivedTypes, so that call must come first; until then
		/// the fields are still null. A new overrides object is built on every call.
		/// </summary>
		public static XmlAttributeOverrides GetXmlAttributeOverrides() {
			Type baseType = typeof(BaseMeasurement);
			XmlAttributeOverrides xmlAttributeOverrides = new XmlAttributeOverrides();
			xmlAttributeOverrides.Add(baseType, "Method", Utils.GetXmlAttributes(aDerivedTypesMethod));
			xmlAttributeOverrides.Add(baseType, "Tester", Utils.GetXmlAttributes(aDerivedTypesTester));
			xmlAttributeOverrides.Add(baseType, "MeasurementUnit", Utils.GetXmlAttributes(aDerivedTypesMeasurementUnit));
			return xmlAttributeOverrides;
		}
	}
	#endregion class BaseMeasurement
}
