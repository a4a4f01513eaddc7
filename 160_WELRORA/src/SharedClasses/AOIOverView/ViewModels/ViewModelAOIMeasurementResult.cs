/*
 * Presents one test result of one AOI measurement for display and, for Percentage results, for
 * editing. The constructor loads the user's unit settings into the static
 * UnitCurrentTestResultPreset for this result type, then copies the factor, format and unit from
 * it. It then takes the value from the first test result of that type and decides pass or fail
 * with the method's SPC warnings. ValueString shows the scaled value and parses edits back into
 * raw units. A handler on the shared overview keeps the border brush in step with the overview's
 * pass and fail colours.
 */
using System.Globalization;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses.AOIOverView.Views;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.AOIOverView.ViewModels
{
    public class ViewModelAOIMeasurementResult : SimpleINotifyPropertyChangedImplementation
    {
        private readonly IMeasurementAOI _measurementAOI;
        private IContainAOIOverviewInformation _aoiOverviewInformation;

        private TestResultType _resultType;
        public TestResultType ResultType
        {
            get { return _resultType; }
            set
            {
                if (_resultType != value)
                {
                    _resultType = value;
                    OnPropertyChanged("ResultType");
                    OnPropertyChanged("Unit");
                    OnPropertyChanged("ResultName");
                    OnPropertyChanged("ValueString");
                    // ValueIsReadOnly is derived from ResultType, so it is refreshed here.
                    OnPropertyChanged("ValueIsReadOnly");
                }
            }
        }

        public bool ValueIsReadOnly
        {
            get
            {
                return ResultType != TestResultType.Percentage;
            }
        }

        private double _value;
        public double Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                    OnPropertyChanged("ValueString");
                }
            }
        }

        /// <summary>
        /// Converts the raw value into display units. For example, with Factor 1000, a value of
        /// 0.0125 shows as 12.5, and typing 12.5 stores 0.0125.
        /// </summary>
        public double Factor { get; set; }

        public string Format { get; set; }

        public string Unit { get; set; }

        public string ValueString
        {
            get
            {
                // Uses the format and culture of the static preset at the time of reading, not a
                // copy taken at construction.
                return string.Format(UnitCurrentTestResultPreset.Culture, Format, Factor * Value);
            }
            set
            {
                // Text that does not parse as a number is ignored, and Value keeps its previous
                // content.
                if (double.TryParse(value, NumberStyles.Float, UnitCurrentTestResultPreset.Culture, out double val))
                {
                    Value = val / Factor;
                }
            }
        }

        public string ToolTip
        {
            get
            {
                // Fills the resource template with the measurement's sequence number, the
                // formatted value, the unit and the pass or fail text.
                return string.Format(WELRORA.SharedClasses.Resources.AOI_Sample_Overview_MeasurementTooltip, _measurementAOI.SequenceNr, ValueString, Unit, PassFailText);
            }
        }

        private bool _fail;
        public bool Fail
        {
            get { return _fail; }
            set
            {
                if (_fail != value)
                {
                    _fail = value;
                    OnPropertyChanged("Fail");
                    // PassFailText and the border brush are both derived from Fail, so both are
                    // refreshed with it.
                    OnPropertyChanged("PassFailText");
                    OnPropertyChanged("PassFailBorderBrush");
                }
            }
        }

        public string PassFailText
        {
            get
            {
                return (!Fail) ? WELRORA.SharedClasses.Resources.AOI_Sample_Overview_Pass : WELRORA.SharedClasses.Resources.AOI_Sample_Overview_Fail;
            }
        }

        public System.Windows.Media.Brush PassFailBorderBrush
        {
            get
            {
                return (!Fail) ? _aoiOverviewInformation.BorderBrushPassColor : _aoiOverviewInformation.BorderBrushFailColor;
            }
        }

        public string ResultName
        {
            get
            {
                return ResultType.TestResultType2a();
            }
        }

        public string ResultNameShort
        {
            get
            {
                // "Angle" is shown as R, for rotation; every other name is shortened to its first
                // character.
                if (ResultName == "Angle") return "R"; //Rotation
                return ResultName.FirstOrDefault().ToString();
            }
        }

        private CondorSigma.SPCWarnings Warnings { get; set; }

        public ViewModelAOIMeasurementResult(User user, TestResultType resulttype, IMeasurementAOI aoimeasurement, IContainAOIOverviewInformation aoioverviewinformation, IMethodAOI method)
        {
            // These calls must come before the Factor, Format and Unit reads below, because those
            // read the static preset these calls configure.
            TestResultUnitSettings.SetUnitSettings(user.UserUnitSettings);
            TestResultUnitSettings.SetUserUnitforTestResult(resulttype);

            _measurementAOI = aoimeasurement;
            ResultType = resulttype;

            Factor = UnitCurrentTestResultPreset.Factor;
            Format = UnitCurrentTestResultPreset.Format;
            Unit = UnitCurrentTestResultPreset.Unit;

            Warnings = method.SPCWarnings;
            // When no test result of this type exists, Value stays 0 and Fail stays false.
            var tr = aoimeasurement.TestResults.FirstOrDefault(r => r.TestResultType == resulttype);
            if (tr != null)
            {
                Value = tr.Value;
                // Fail is checked against the raw value, not the scaled display value. It is
                // evaluated only here, so editing Value later does not re-evaluate it.
                Fail = Warnings.CheckIfValueIsFail(Value, 1.0, resulttype, StatisticsType.Value);
            }

            _aoiOverviewInformation = aoioverviewinformation;
            // The handler keeps this instance reachable from the overview; it only relays the two
            // brush changes.
            _aoiOverviewInformation.PropertyChanged += delegate (object s, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "BorderBrushPassColor" || e.PropertyName == "BorderBrushFailColor")
                {
                    OnPropertyChanged("PassFailBorderBrush");
                }
            };
        }
        
    }
}
