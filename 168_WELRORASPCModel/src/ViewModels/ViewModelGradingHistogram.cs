/*
 * Builds a grading histogram in which each result code gets its own row of equal-width bins, and
 * the same bin edges are shared by every code. Measurements are first reduced to a list of (value,
 * result code name) pairs, and CalculateHistogramFromMeasurementGradings then counts those pairs
 * into GradingHistogramData, which the view reads through GraphDataCollection. The bin range comes
 * from Min and Max when set and from the data otherwise, and the bin width is either computed from
 * the count or set by the user. A settings dialog edits these values. Before the dialog opens they
 * are copied to static fields shared by every instance, so Cancel can roll them back and later
 * loads can reuse them until ResetRememberGradingHistogramSettings clears them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCModel.Views;

namespace WELRORA.SPCModel.ViewModels
{
    public class ViewModelGradingHistogram : ViewModelBaseGraph, IViewModelGradingHistogram
    {
        /// <summary>
        /// Pairs of (correlated result, result code name) that feed the histogram; the list-taking
        /// load overload replaces this reference with the caller's list.
        /// </summary>
        private List<Tuple<double, string>> _measurementresultgradings = new List<Tuple<double, string>>();
        
        private DispatchedObservableCollection<ISPCMeasurement> _measurements;
        private List<string> _resultcodes;
        private TestResultType _resulttype;

        /// <summary>
        /// Static, so the settings persist across all instances. A load reuses them only when both
        /// the remembered min and max have values.
        /// </summary>
        private static double? _remembermin;
        private static double? _remembermax;
        private static double? _rememberucl;
        private static double? _rememberlcl;
        private static bool _rememberoverruleinterval;
        private static double _rememberinterval;

        private double? _min;
        private double? _max;
        private double? _lcl;
        private double? _ucl;
        /// <summary>
        /// Bin indexes bounding the area between the control limits. They are taken from the first
        /// result code's bins only, since every code shares the same edges.
        /// </summary>
        private int? _lclAreaStart;
        private int? _uclAreaEnd;

        private bool _overruleInterval;
        private double _calculatedInterval;
        private double _interval;

        public string CategoryProperty { get; private set;}

        public string UnitInBrackets { get; private set; }

        public string LabelProperty { get; private set;}

        internal ObservableCollection<ModelGradingHistogramData> GradingHistogramData { get; } = new ObservableCollection<ModelGradingHistogramData>();

        public ICollectionView GraphDataCollection { get;  private set;}

        public double? Min
        {
            get => _min;
            set
            {
                if (_min == value) { return; }
                _min = value;
                OnPropertyChanged("Min");
            }
        }

        public double? Max
        {
            get => _max;
            set
            {
                if (_max == value) { return; }
                _max = value;
                OnPropertyChanged("Max");
            }
        }
        public double? LCL
        {
            get => _lcl;
            set
            {
                if (_lcl == value) { return; }
                _lcl = value;
                OnPropertyChanged("LCL");
            }
        }

        public double? UCL
        {
            get => _ucl;
            set
            {
                if (_ucl == value) { return; }
                _ucl = value;
                OnPropertyChanged("UCL");
            }
        }

        public int? LCLAreaStart
        {
            get => _lclAreaStart;
            set
            {
                if (_lclAreaStart == value) { return; }
                _lclAreaStart = value;
                OnPropertyChanged("LCLAreaStart");
                OnPropertyChanged("AreaVisibility");
            }
        }

        public int? UCLAreaEnd
        {
            get => _uclAreaEnd;
            set
            {
                if (_uclAreaEnd == value) { return; }
                _uclAreaEnd = value;
                OnPropertyChanged("UCLAreaEnd");
                OnPropertyChanged("AreaVisibility");
            }
        }

        /// <summary>
        /// The area is drawn only when both ends are known, which is why both area setters also
        /// raise AreaVisibility.
        /// </summary>
        public Visibility AreaVisibility => LCLAreaStart.HasValue && UCLAreaEnd.HasValue ? Visibility.Visible : Visibility.Collapsed;

        public bool OverruleInterval
        {
            get => _overruleInterval;
            set
            {
                if (_overruleInterval == value) { return; }
                _overruleInterval = value;
                OnPropertyChanged("OverruleInterval");
            }
        }

        /// <summary>
        /// Width found by splitting the min to max range into ceil(sqrt(count)) bins; shown so the
        /// user can compare it with a chosen Interval.
        /// </summary>
        public double CalculatedInterval 
        {
            get => _calculatedInterval;
            set
            {
                if (_calculatedInterval == value) { return; }
                _calculatedInterval = value;
                OnPropertyChanged("CalculatedInterval");
            }
        }

        /// <summary>
        /// Width actually used for the bins. It is overwritten by CalculatedInterval unless
        /// OverruleInterval is set and the value is above zero.
        /// </summary>
        public double Interval 
        {
            get => _interval;
            set
            {
                if (_interval == value) { return; }
                _interval = value;
                OnPropertyChanged("Interval");
            }
        }

        public ICommand GradingHistogramSetingsCommand { get; private set; }
        public ICommand GradingHistogramSettingsConfirmedCommand { get; private set;}
        public ICommand GradingHistogramSettingsCanceledCommand { get; private set;}

        public ViewModelGradingHistogram()
        {
            InitCommands();

            LabelProperty = "Category";
        }

        public override void InitCommands()
        {
            base.InitCommands();
            string parentname = nameof(ViewModelGradingHistogram);
            // Each command wraps the delegate returned by its factory method together with a name
            // built from the class and method names.
            GradingHistogramSetingsCommand = new DelegateCommand(GradingHistogramSettings(), $"{parentname}.{nameof(GradingHistogramSettings)}", true);
            GradingHistogramSettingsConfirmedCommand = new DelegateCommand(GradingHistogramSettingsConfirmed(), $"{parentname}.{nameof(GradingHistogramSettingsConfirmed)}", true);
            GradingHistogramSettingsCanceledCommand = new DelegateCommand(GradingHistogramSettingsCanceled(), $"{parentname}.{nameof(GradingHistogramSettingsCanceled)}", true);
        }
       
        /// <summary>
        /// Copies the current settings into the shared static fields, the snapshot that Cancel and
        /// later loads restore.
        /// </summary>
        private void RememberGradingHistogramSettings()
        {
            _remembermin = Min;
            _remembermax = Max;
            _rememberoverruleinterval = OverruleInterval;
            _rememberinterval = Interval;
            _rememberlcl = LCL;
            _rememberucl = UCL;
        }

        private void RestoreRememberedGradingHistogramSettings()
        {
            Min =_remembermin;
            Max= _remembermax;
            OverruleInterval=_rememberoverruleinterval;
            Interval= _rememberinterval;
            LCL = _rememberlcl;
            UCL = _rememberucl;
        }

        /// <summary>
        /// Opens the settings dialog modally over the window that owns the element passed as
        /// parameter; any other parameter does nothing. The unit is synced first so UnitInBrackets
        /// is current in the dialog, and settings are remembered before editing so Cancel has a
        /// snapshot.
        /// </summary>
        private Action<object> GradingHistogramSettings()
        {
            return delegate (object x)
            {
                if (x is DependencyObject dependencyobject)
                {
                    SyncCurrentUnit();
                    Window window = Window.GetWindow(dependencyobject);
                    RememberGradingHistogramSettings();
                    ViewGradingHistogramSettings settingswindow = new ViewGradingHistogramSettings
                    {
                        DataContext = this,
                        Owner = window
                    };
                    settingswindow.ShowDialog();
                }
            };
        }

        /// <summary>
        /// Closes the dialog when given it, stores the edited values as the new snapshot, and
        /// redraws the histogram with them.
        /// </summary>
        private Action<object> GradingHistogramSettingsConfirmed()
        {
            return delegate (object x)
            {
                if (x is Window window)
                {
                    window.Close();
                }
                RememberGradingHistogramSettings();
                CalculateHistogramFromMeasurementGradings();                
            };
        }

        
        /// <summary>
        /// Puts back the snapshot taken when the dialog opened. No recalculation follows, because
        /// the edits never reached GradingHistogramData.
        /// </summary>
        private Action<object> GradingHistogramSettingsCanceled()
        {
            return delegate (object x)
            {
                if (x is Window window)
                {
                    window.Close();
                }
                RestoreRememberedGradingHistogramSettings();                
            };
        }

        /// <summary>
        /// Clears the shared snapshot, so the next load takes its limits from the SPC parameters
        /// instead.
        /// </summary>
        public static void ResetRememberGradingHistogramSettings()
        {
            _remembermin = null;
            _remembermax = null;
            _rememberlcl= null;
            _rememberucl = null;
            _rememberoverruleinterval=false;
            _rememberinterval=0;
        }

        internal void LoadMeasurementsForGradingHistogram(DispatchedObservableCollection<ISPCMeasurement> measurements, List<string> resultcodes, TestResultType resulttype, SPCParameters spcparameters = null)
        {
            // At least two measurements and one result code are required; otherwise nothing
            // changes and the previous histogram stays.
            if (measurements == null || resultcodes == null || measurements.Count < 2 || resultcodes.Count == 0) { return; }

            //Use the remembered settings if available, otherwise the values from the SPC parameters.
            if (_remembermin.HasValue && _remembermax.HasValue)
            {
                // Remembered settings win over the SPC parameters, so user edits survive reloading
                // other data.
                RestoreRememberedGradingHistogramSettings();
            }
            else
            {
                // Without parameters all limits are null, so the range comes from the data and no
                // control area is drawn.
                if (spcparameters == null)
                {
                    //No SPCParameters available.
                    Min = null;
                    Max = null;
                    LCL = null;
                    UCL = null;
                }
                else
                {
                    // An infinite parameter is treated as no limit and becomes null, with the same
                    // fallback as a missing parameter.
                    Min = double.IsInfinity(spcparameters.MIN) ? (double?)null : spcparameters.MIN;
                    Max = double.IsInfinity(spcparameters.MAX) ? (double?)null : spcparameters.MAX;
                    LCL = double.IsInfinity(spcparameters.LCL) ? (double?)null : spcparameters.LCL;
                    UCL = double.IsInfinity(spcparameters.UCL) ? (double?)null : spcparameters.UCL;
                }
            }
            

            _measurements = measurements;
            _resulttype = resulttype;
            _resultcodes = resultcodes;

            // Filtering must come first, since the calculation reads only
            // _measurementresultgradings.
            FromMeasurementsToMeasurementGradings(_measurements, _resulttype);

            CalculateHistogramFromMeasurementGradings();
        }

        /// <summary>
        /// Uses a ready list of pairs as is. It leaves Min, Max, LCL, UCL and CategoryProperty
        /// untouched and has no guard on empty input.
        /// </summary>
        internal void LoadMeasurementsForGradingHistogram(List<Tuple<double, string>> measurementgradings, List<string> resultcodes, TestResultType resulttype)
        {
            _resulttype=resulttype;    
            _measurementresultgradings= measurementgradings;
            _resultcodes = resultcodes;

            CalculateHistogramFromMeasurementGradings();
        }

        /// <summary>
        /// Switches the shared unit settings to this result type only when they differ, then reads
        /// the unit label from the preset.
        /// </summary>
        private void SyncCurrentUnit()
        {
            if (_resulttype != TestResultUnitSettings.GetCurrentTestresultType())
            {
                TestResultUnitSettings.SetUserUnitforTestResult(_resulttype);
            }
            UnitInBrackets = UnitCurrentTestResultPreset.UnitInBrackets;
        }

        /// <summary>
        /// Keeps a measurement only if it has a result whose ResultNr equals the numeric value of
        /// the result type, is not disabled, and its result code action is not the disabled action.
        /// A measurement without a result code passes the action check and gets an empty code name.
        /// </summary>
        private void FromMeasurementsToMeasurementGradings(DispatchedObservableCollection<ISPCMeasurement> measurements, TestResultType resulttype)
        {
            if (measurements == null || measurements.Count < 2) { return; }

            CategoryProperty = TestResultTypeClass.TestResultTypeToTranslatableString(resulttype) ?? "";

            SyncCurrentUnit();
            _measurementresultgradings.Clear();

            byte resultnr = (byte)resulttype;
            // Find returns null when no action has that name, so this line requires one to exist.
            ResultcodeAction disabledresultcodeaction = ResultcodeActions.AvailableResultcodeActions.Find(a => a.ActionName == Resources.ResultcodeActionDisabled);
            byte disabledActionNr = disabledresultcodeaction.ActionNr;

            foreach (ISPCMeasurement m in measurements)
            {
                ISPCMeasurementResult result = m.SPCMeasurementResults.FirstOrDefault(r => r.ResultNr == resultnr);
                byte? measurementAction = m.SPCResultcode?.Action;

                if (result != null && !m.Disabled && measurementAction != disabledActionNr)
                {
                    _measurementresultgradings.Add(new Tuple<double, string>(result.CorrelatedResult, m.SPCResultcode?.CodeName ?? string.Empty));
                }
            }
        }

        /// <summary>
        /// Example: ten values from 2 to 7 with no Min or Max give ceil(sqrt(10)) = 4 bins and
        /// CalculatedInterval 5 / 4 = 1.25. With an overruled Interval of 2, the count becomes
        /// ceil(5 / 2) = 3 bins: 2-4, 4-6 and 6-8. When the list is empty, the area indexes keep
        /// their earlier values.
        /// </summary>
        private void CalculateHistogramFromMeasurementGradings()
        {
            GradingHistogramData.Clear();
            int measurementgradingscount = _measurementresultgradings.Count;
            if (measurementgradingscount > 0)
            {
                // Cleared before the scan, since the scan sets each end only while it is still
                // null.
                LCLAreaStart= null;
                UCLAreaEnd= null;
                // A set Min or Max fixes the range, and values outside it fall in no bin.
                double? min = Min ?? _measurementresultgradings.Min(t => t.Item1);
                double? max = Max ?? _measurementresultgradings.Max(t => t.Item1);
                
                int nrofintervals = (int)Math.Ceiling(Math.Sqrt(measurementgradingscount));     
                double delta = (double)max - (double)min;
                CalculatedInterval = delta / nrofintervals;
                if (!OverruleInterval || Interval <= 0)
                {
                    Interval = CalculatedInterval;
                }
                // Rounding up makes the last bin end at or past max when the width does not divide
                // the range.
                nrofintervals=(int)Math.Ceiling(delta / Interval);

                GradingHistogramData.Clear();

                if (_resultcodes != null)
                {
                    // Bins are in stored units. Labels are multiplied by the preset Factor and
                    // formatted with its culture, so they show the user's unit.
                    string formatstring= "{0:" + UnitCurrentTestResultPreset.GetLabelFormat() + "}";
                    int i = 0;
                    // One category per entry in _resultcodes, in that order. Pairs whose code is
                    // not listed are never counted, and a code listed twice yields two identical
                    // rows.
                    foreach (string resultcode in _resultcodes)
                    {
                        ModelGradingHistogramData modelgradinghistogramdata = new ModelGradingHistogramData()
                        {
                            Category = resultcode                           
                        };

                        double? valuestart = min;

                        for (int j = 0; j < nrofintervals; j++)
                        {
                            double? valueend = valuestart + Interval;

                            // A bin holds its start but not its end, except the last bin, which
                            // holds both. Values below min or
                            // above the last bin end are not counted at all.
                            int frequency = _measurementresultgradings.Count(mr => mr.Item2 == resultcode && mr.Item1 >= valuestart && (mr.Item1 < valueend || (j == nrofintervals - 1 && mr.Item1 <= valueend)));

                            // Each bin is labelled with its start and end values.
                            modelgradinghistogramdata.HistogramData.Add(new ModelHistogramData()
                            {                               
                                StartEndString = string.Format(UnitCurrentTestResultPreset.Culture, formatstring, valuestart * UnitCurrentTestResultPreset.Factor) 
                                     + " - " + string.Format(UnitCurrentTestResultPreset.Culture, formatstring, valueend * UnitCurrentTestResultPreset.Factor),
                                Frequency = frequency
                            });

                            if (i == 0)
                            {
                                // The bounds are inclusive on both sides, so an LCL lying on an
                                // edge is assigned to the lower of the two bins.
                                if (LCL.HasValue
                                     && !LCLAreaStart.HasValue && valuestart <= LCL && LCL <= valueend
                                     )
                                {
                                    LCLAreaStart = j;
                                }

                                if (UCL.HasValue
                                     && !UCLAreaEnd.HasValue && valuestart <= UCL && UCL <= valueend
                                     )
                                {
                                    // Marks the bin before the one holding UCL. With bins 2-4 and
                                    // 4-6 and UCL 5, j is 1 and UCLAreaEnd is 0, while UCL 4 would
                                    // match bin 0 and give -1.
                                    UCLAreaEnd = j-1;
                                }
                            }
                            valuestart = valueend;
                        }

                        GradingHistogramData.Add(modelgradinghistogramdata);
                        i++;
                    }
                    
                    // With only LCL inside the range, the area runs to nrofintervals, one past the
                    // last bin index. With only UCL inside, it starts at bin 0.
                    if(LCLAreaStart.HasValue && !UCLAreaEnd.HasValue)
                    {
                        UCLAreaEnd= nrofintervals;
                    }
                    if (UCLAreaEnd.HasValue && !LCLAreaStart.HasValue)
                    {
                        LCLAreaStart = 0;
                    }                   
                }
            }
            // Set through an auto-property that raises no change notification, so a binding sees a
            // new view only if it reads the property again.
            GraphDataCollection = CollectionViewSource.GetDefaultView(GradingHistogramData);
        }

        /// <summary>
        /// Display name of this graph, taken from the resources.
        /// </summary>
        protected override string GetGraphName()
        {
            return Resources.GradingHistogram;
        }

        /// <summary>
        /// The view is created by the graph engine with this instance as its data source.
        /// </summary>
        protected override UIElement GetViewForViewModel()
        {
            return _graphEngine.ViewGradingHistogram(this);
        }
    }
}
