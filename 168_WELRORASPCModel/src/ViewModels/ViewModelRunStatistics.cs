/*
 * Tallies pass and fail counts for the latest automation run of a set of SPC methods and exposes
 * them as one bindable row per category. Initialise (or InitialiseIfFirstTime) stores the methods
 * and their settings, then counts the measurements of the most recent automation run, and
 * AddMeasurements adds further measurements to the same totals. Each measurement is checked once
 * on grading and once per SPC test result, and both checks feed two shared dictionaries keyed by
 * category name. UpdateViewModels rebuilds the observable collection from those dictionaries after
 * each change, and each row works out its own percentages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.ViewModels 
{
    public class ViewModelRunStatistics : SimpleINotifyPropertyChangedImplementation
    {
        #region Private fields

        /// <summary>
        /// Set after the first InitialiseIfFirstTime call, even when that call passed null and
        /// Initialise returned early, so later calls to InitialiseIfFirstTime do nothing.
        /// </summary>
        private bool _initialised;
        /// <summary>
        /// Kept parallel to _iMethods: entry i of each list belongs to the same method number,
        /// which the loop in Initialise relies on.
        /// </summary>
        private IList<ISPCMethods> _spcMethods = new List<ISPCMethods>();
        private IList<IMethod> _iMethods = new List<IMethod>();
        /// <summary>
        /// Counts per category name, where the name is "Grading" or the string value of a test
        /// result type; the keys of both dictionaries together set the rows shown.
        /// </summary>
        private readonly Dictionary<string, int> _failDictionary = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _passDictionary = new Dictionary<string, int>();
        private readonly ISPCDataProviderInterface _spcDataProviderInterface = SPCModel.GetSPCDataProviderInterface();

        #endregion

        #region Public properties

        /// <summary>
        /// Cleared and refilled on every UpdateViewModels call, with one row per category name.
        /// </summary>
        public ObservableCollection<ViewModelRunStatisticsPerResultType> RunStatisticsPerResultType { get; private set; } = new ObservableCollection<ViewModelRunStatisticsPerResultType>();

        #endregion

        #region Constructor

        public ViewModelRunStatistics()
        {
        }

        #endregion

        #region Public methods

        public void InitialiseIfFirstTime(IList<ISPCMethods> methods)
        {
            if (!_initialised) 
            {
                Initialise(methods);
            }
            _initialised = true;
        }

        /// <summary>
        /// A null list returns at once and leaves all earlier state and counts untouched; any other
        /// call clears both method lists and both tallies before recounting.
        /// </summary>
        public void Initialise(IList<ISPCMethods> methods)
        {
            if (methods == null)
            {
                return;
            }

            _spcMethods.Clear();
            _iMethods.Clear();
            _failDictionary.Clear();
            _passDictionary.Clear();

            try
            {
                // In this inner loop, the last N measurements are collected. Parameters can have a set of N measurements,
                // since there was such an automation run done. We obtain the set of the last N measurements and we count
                // how many of these measurements fall outside a specific parameter. The dictionary is filled with the
                // results.

                foreach (ISPCMethods method in methods) 
                {
                    _spcMethods.Add(method);
                    IMethod iMethod = _spcDataProviderInterface.GetMethodSettingFromMethodNr(method.MethodNr);
                    _iMethods.Add(iMethod);
                }

                // Both values stay -1 until the first method that has automation measurements sets
                // them, and that pair is then used for every later method.
                int automationNr = -1;
                int runNr = -1;

                for (int i = 0; i < methods.Count; i++)
                {
                    ISPCMethods spcMethod = _spcMethods[i];
                    IMethod iMethod = _iMethods[i];

                    ISPCSample latestSPCSample = _spcDataProviderInterface.GetLatestSPCSampleforMethod(spcMethod.MethodNr);
                    if (latestSPCSample == null)
                    {
                        continue;
                    }

                    IList<ISPCMeasurement> measurements = _spcDataProviderInterface.GetSPCMeasurementsForSampleNr(latestSPCSample.SampleNr, null);

                    if (measurements == null)
                    {
                        continue;
                    }

                    List<ISPCMeasurement> measurementsWithAutomationNr = measurements.Where(m => m.AutomationNr != null && m.AutomationRunNr != null).ToList();

                    if (measurementsWithAutomationNr.IsNullOrEmpty())
                    {
                        continue;
                    }

                    // Example: measurements with automation 3 runs 1 and 2 and automation 5 run 1
                    // give automationNr 5 and runNr 1, the highest run within the highest
                    // automation.
                    if (automationNr == -1 || runNr == -1)
                    {
                        automationNr = measurementsWithAutomationNr.Max(m => m.AutomationNr.Value);
                        runNr = measurementsWithAutomationNr.Where(m => m.AutomationNr.Value == automationNr).Max(m => m.AutomationRunNr.Value);
                    }

                    List<ISPCMeasurement> lastAutomationMeasurements = measurementsWithAutomationNr.Where(m => m.AutomationNr == automationNr && m.AutomationRunNr == runNr).ToList();

                    if (lastAutomationMeasurements == null)
                    {
                        continue;
                    }

                    foreach (ISPCMeasurement measurement in lastAutomationMeasurements)
                    {
                        CheckIfMeasurementFailedOnGrading(spcMethod, measurement);
                        CheckIfMeasurementFailedOnSPCWarning(iMethod, measurement);
                    }
                }
            }
            catch (Exception except)
            {
                // The exception is handled without rethrowing, so UpdateViewModels below still
                // publishes whatever was counted before the failure.
                Utils.HandleException(except, false);
            }
            UpdateViewModels();
        }

        /// <summary>
        /// Empties both tallies while keeping the stored methods, so AddMeasurements can then count
        /// a fresh run.
        /// </summary>
        public void ResetRunStatistics()
        {
            ResetDictionaries();
            UpdateViewModels();
        }

        /// <summary>
        /// Methods are matched by number against the lists built in Initialise; a measurement whose
        /// method is not there gets null here and the check methods then skip it.
        /// </summary>
        public void AddMeasurements(IList<ISPCMeasurement> spcMeasurements)
        {
            for (int i = 0; i < spcMeasurements.Count; i++)
            {
                ISPCMeasurement spcMeasurement = spcMeasurements[i];
                if (spcMeasurement == null)
                {
                    continue;
                }

                ISPCMethodHistory methodHistory = spcMeasurement.MethodHistory;
                if (methodHistory == null)
                {
                    continue;
                }

                ISPCMethods spcMethod = _spcMethods.FirstOrDefault(m => m.MethodNr == methodHistory.MethodNr);
                IMethod iMethod = _iMethods.FirstOrDefault(m => m.Nr == methodHistory.MethodNr);
                CheckIfMeasurementFailedOnGrading(spcMethod, spcMeasurement);
                CheckIfMeasurementFailedOnSPCWarning(iMethod, spcMeasurement);
            }
            UpdateViewModels();
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Returns true only for a result code with action Stop: without a percentage it fails
        /// outright, and with a percentage it fails only below the threshold, e.g. 75 against a
        /// threshold of 80 fails while 85 passes.
        /// </summary>
        private bool MeasurementFailedOnGrading(ISPCMeasurement spcMeasurement)
        {
            if (spcMeasurement.ResultcodeIndex.HasValue)
            {
                ISPCResultcode ISPCResultcode = _spcDataProviderInterface.GetSPCResultCodeByIndex(spcMeasurement.ResultcodeIndex.Value);
                if (ISPCResultcode != null)
                {
                    if (ISPCResultcode.UsePercentage)
                    {
                        if (ISPCResultcode.Action == ResultcodeAction.Stop)
                        {
                            double? resultcodePercentage = spcMeasurement.ResultcodePercentage;
                            double threshold = ISPCResultcode.Threshold;
                            // A null percentage makes this comparison false, so such a measurement
                            // counts as passed.
                            if (resultcodePercentage < threshold)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        return ISPCResultcode.Action == ResultcodeAction.Stop;
                    }
                }
            }

            return false;
        }

        private void ResetDictionaries()
        {
            _failDictionary.Clear();
            _passDictionary.Clear();
        }

        /// <summary>
        /// Adds one to the pass or fail count for the name, starting new names at zero.
        /// </summary>
        private void AddToDictionary(string name, bool pass)
        {
            Dictionary<string, int> dictionary = pass ? _passDictionary : _failDictionary;
            if (!dictionary.ContainsKey(name))
            {
                dictionary[name] = 0;
            }
            dictionary[name]++;
        }

        private void CheckIfMeasurementFailedOnGrading(ISPCMethods spcMethod, ISPCMeasurement spcMeasurement)
        {
            // A null method or a group number of zero or below gives false here, so the
            // measurement adds nothing to the Grading totals.
            if (spcMethod?.ResultcodeGroupNr > 0)
            {
                AddToDictionary("Grading", pass:!MeasurementFailedOnGrading(spcMeasurement));
            }
        }

        /// <summary>
        /// Counts each measured result whose type appears in the method's test result definitions
        /// under that type's name; results of other types are not counted.
        /// </summary>
        private void CheckIfMeasurementFailedOnSPCWarning(IMethod iMethod, ISPCMeasurement spcMeasurement)
        {
            SPCWarnings spcWarnings = iMethod?.SPCWarnings;
            if (spcWarnings != null)
            {
                IList<ISPCMeasurementResult> spcMeasurementResults = spcMeasurement.SPCMeasurementResults;
                if (spcMeasurementResults != null)
                {
                    double correlationFactor = spcMeasurement.CorrelationFactor;
                    foreach (ISPCMeasurementResult spcMeasurementResult in spcMeasurementResults)
                    {
                        // The result number is taken directly as a TestResultType enum value.
                        TestResultType testResultType = (TestResultType)spcMeasurementResult.ResultNr;
                        if (iMethod.TestResultDefinitions.Any(trd => trd.TestResultType == testResultType))
                        {
                            // A true result from CheckIfValueIsFail is counted as a fail, because
                            // it is negated when passed as pass below.
                            bool valueIsPass = spcWarnings.CheckIfValueIsFail(spcMeasurementResult.Result, correlationFactor, testResultType, StatisticsType.Value);
                            AddToDictionary(EnumUtils.stringValueOf(testResultType), pass:!valueIsPass);
                        }
                    }
                }
            }
        }

        private void UpdateViewModels()
        {
            // Merges the keys of both dictionaries, since a name may have only passes or only
            // fails.
            List<string> names = new List<string>();
            names.AddRange(_failDictionary.Keys);
            names.AddRange(_passDictionary.Keys);

            names = names.Distinct().OrderBy(n => n).ToList();

            // Moves Grading after the alphabetical names, e.g. Zeta, Grading, Alpha becomes Alpha,
            // Zeta, Grading.
            if (names.Contains("Grading"))
            {
                names.Remove("Grading");
                names.Add("Grading");
            }

            // SPC may be invoked (automation) on a background thread.
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                RunStatisticsPerResultType.Clear();
                foreach (string name in names)
                {
                    ViewModelRunStatisticsPerResultType viewModelRunStatisticsPerResultType = new ViewModelRunStatisticsPerResultType();

                    // A name missing from one dictionary counts as zero there, so the total is
                    // always pass plus fail.
                    int pass = _passDictionary.ContainsKey(name) ? _passDictionary[name] : 0;
                    int fail = _failDictionary.ContainsKey(name) ? _failDictionary[name] : 0;

                    viewModelRunStatisticsPerResultType.Initialise(name, pass + fail, pass, fail);
                    RunStatisticsPerResultType.Add(viewModelRunStatisticsPerResultType);
                }
            }, dispatcherOperationName:nameof(UpdateViewModels), doNotLogIfDispatcherIsUnavailable:true);
        }

        #endregion
    }

    /// <summary>
    /// One row of the statistics: a category name with its total, pass and fail counts, formatted
    /// percentages and a background colour for the fail cell.
    /// </summary>
    public class ViewModelRunStatisticsPerResultType : SimpleINotifyPropertyChangedImplementation
    {
        #region Private fields

        private string _name;
        private int _measurementsTotal;
        private int _measurementsPass;
        private string _measurementsPassPercentage;
        private int _measurementsFail;
        private string _measurementsFailPercentage;

        #endregion

        #region Initialisation

        /// <summary>
        /// Percentages come from the given total, e.g. pass 3 and fail 1 with total 4 give (75.0%)
        /// and (25.0%); a total of zero or less gives (0.0%) for both without dividing.
        /// </summary>
        public void Initialise(string name, int total, int pass, int fail)
        {
            Name = name;

            MeasurementsTotal = total;

            MeasurementsPass = pass;
            MeasurementsFail = fail;

            double passPercentage = total <= 0 ? 0 : (100d * pass) / total;
            MeasurementsPassPercentage = $"({passPercentage:0.0}%)";

            double failPercentage = total <= 0 ? 0 : (100d * fail) / total;
            MeasurementsFailPercentage = $"({failPercentage:0.0}%)";
        }

        #endregion

        #region Public properties

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public int MeasurementsTotal
        {
            get { return _measurementsTotal; }
            set
            {
                _measurementsTotal = value;
                OnPropertyChanged(nameof(MeasurementsTotal));
            }
        }

        public int MeasurementsPass
        {
            get { return _measurementsPass; }
            set
            {
                _measurementsPass = value;
                OnPropertyChanged(nameof(MeasurementsPass));
            }
        }

        public string MeasurementsPassPercentage
        {
            get { return _measurementsPassPercentage; }
            set
            {
                _measurementsPassPercentage = value;
                OnPropertyChanged(nameof(MeasurementsPassPercentage));
            }
        }

        public int MeasurementsFail
        {
            get { return _measurementsFail; }
            set
            {
                _measurementsFail = value;
                OnPropertyChanged(nameof(MeasurementsFail));
                // The background colour is computed from the fail count, so it is reported as
                // changed along with it.
                OnPropertyChanged(nameof(MeasurementsFailBackgroundColor));
            }
        }

        public string MeasurementsFailPercentage
        {
            get { return _measurementsFailPercentage; }
            set
            {
                _measurementsFailPercentage = value;
                OnPropertyChanged(nameof(MeasurementsFailPercentage));
            }
        }

        /// <summary>
        /// Transparent when there are no fails; otherwise a fixed colour parsed into a new brush on
        /// every read.
        /// </summary>
        public SolidColorBrush MeasurementsFailBackgroundColor
        {
            get
            {
                if (MeasurementsFail <= 0)
                {
                    return Brushes.Transparent;
                }

                return new BrushConverter().ConvertFrom("#FFBD2A33") as SolidColorBrush;
            }
        }

        #endregion
    }
}
