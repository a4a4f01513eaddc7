using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace WELRORA.Statistics {
    /// <summary>
    /// Statistics of one set of observations (a sample, a group, a grading or all results of a
    /// result type). N counts every observation; D of them are disabled and leave the figures
    /// alone, the others count as pass (P) or fail (F) and give Min, Max, Avg, Median, Range, the
    /// standard deviation, the control limits and the histogram. Figures are worked out by
    /// CalculateStatistics, Cpk by CalculateCpk.
    /// </summary>
    public class GeneralStatistics : INotifyPropertyChanged {
        /// <summary>
        /// The k of Avg ± k * s/√(N) unless the SPC parameters give another.
        /// </summary>
        public const double DefaultControlLimitFactor = 3.0;

        /// <summary>
        /// Values of the enabled observations.
        /// </summary>
        private readonly List<double> _values = new List<double>();

        private bool _cpkLimitsSet;
        private double _lsl;
        private double _usl;

        public event PropertyChangedEventHandler PropertyChanged;

        public GeneralStatistics() {
        }

        public GeneralStatistics(IEnumerable<double> values)
            : this(0, values) {
        }

        /// <summary>
        /// Statistics of values measured on a reference with the given target value: bias and
        /// bias3sigma compare with it.
        /// </summary>
        public GeneralStatistics(double target, IEnumerable<double> values) {
            compvalue = target;
            foreach (double v in values) {
                Add(v);
            }
            CalculateStatistics();
        }

        #region counts

        public int N { get; set; }

        public int D { get; set; }

        public int F { get; set; }

        public int P { get; set; }

        #endregion

        #region figures

        public double Min { get; set; }

        public double Max { get; set; }

        public double Avg { get; set; }

        public double Median { get; set; }

        /// <summary>
        /// The lower and upper hinge of the enabled values (the medians of the lower and upper
        /// half, each half holding the median when the count is odd), for the candle charts.
        /// </summary>
        public double FirstQuartile { get; set; }

        public double ThirdQuartile { get; set; }

        /// <summary>
        /// Min and Max as the trend charts read them: the figures of the enabled values, 0 without any.
        /// </summary>
        public double SafeMin => Min;

        public double SafeMax => Max;

        public double Range { get; set; }

        /// <summary>
        /// Sample standard deviation; null with fewer than two values.
        /// </summary>
        public double? StandardDev { get; set; }

        /// <summary>
        /// Avg - ControlLimitFactor * StandardDev / √(N); null without a standard deviation.
        /// </summary>
        public double? LowerControlLimit { get; set; }

        public double? UpperControlLimit { get; set; }

        public double ControlLimitFactor { get; set; } = DefaultControlLimitFactor;

        public double? cpk_lsl { get; set; }

        public double? cpk_usl { get; set; }

        /// <summary>
        /// The Cpk: the smaller of cpk_lsl and cpk_usl, or the one there is for a one-sided limit.
        /// </summary>
        public double? cpk_sl { get; set; }

        /// <summary>
        /// Reference (comparison) value the observations are compared with.
        /// </summary>
        public double compvalue { get; set; }

        /// <summary>
        /// Value (e.g. the full range of the sensor) that bias3sigmapercfr is a percentage of.
        /// </summary>
        public double PercentageComparison { get; set; }

        /// <summary>
        /// Avg - compvalue.
        /// </summary>
        public double bias { get; set; }

        /// <summary>
        /// |bias| + 3 * StandardDev.
        /// </summary>
        public double? bias3sigma { get; set; }

        /// <summary>
        /// bias3sigma in percent of compvalue; null when compvalue is 0.
        /// </summary>
        public double? bias3sigmaperc { get; set; }

        /// <summary>
        /// bias3sigma in percent of PercentageComparison; null when that is 0.
        /// </summary>
        public double? bias3sigmapercfr { get; set; }

        public List<HistogramData> Histogram { get; } = new List<HistogramData>();

        /// <summary>
        /// Flips each time the figures and the histogram are rebuilt, so views can redraw on its
        /// change notification.
        /// </summary>
        [XmlIgnore]
        public bool HistogramRebuildToggle { get; private set; }

        #endregion

        #region observations

        /// <summary>
        /// Forgets all observations and figures.
        /// </summary>
        public void Initialize() {
            _values.Clear();
            N = D = F = P = 0;
            _cpkLimitsSet = false;
            cpk_lsl = cpk_usl = cpk_sl = null;
            CalculateStatistics();
        }

        /// <summary>
        /// Adds an enabled, passed observation; the figures follow with CalculateStatistics.
        /// </summary>
        public void Add(double value) {
            AddorDelWeighted(value, false, false, ENStatisticModes.Add, false);
        }

        public void AddAndRecalculate(double value) {
            Add(value);
            CalculateStatistics();
        }

        /// <summary>
        /// Adds an observation, or with ENStatisticModes.Del removes one added with the same
        /// value, disabled and fail state. Removing a value that is not there changes nothing.
        /// afterload: the change comes after the initial load, so views are told of the new
        /// counts at once; the figures follow with CalculateStatistics.
        /// </summary>
        public void AddorDelWeighted(double value, bool disabled, bool fail, ENStatisticModes mode, bool afterload) {
            if (mode == ENStatisticModes.Del) {
                if (disabled) {
                    if (D == 0) {
                        return;
                    }
                    D--;
                } else {
                    if (!_values.Remove(value)) {
                        return;
                    }
                    CountResult(fail, -1);
                }
                N--;
            } else {
                if (disabled) {
                    D++;
                } else {
                    _values.Add(value);
                    CountResult(fail, 1);
                }
                N++;
            }
            if (afterload) {
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// A disabled observation is enabled again: its value counts in the figures. One that was
        /// never added counts as a new observation.
        /// </summary>
        public void EnableObservation(double value, bool fail) {
            if (D > 0) {
                D--;
            } else {
                N++;
            }
            _values.Add(value);
            CountResult(fail, 1);
        }

        /// <summary>
        /// An observation is disabled: it stays in N and D but leaves the figures.
        /// </summary>
        public void DisableObservation(double value, bool fail) {
            if (_values.Remove(value)) {
                CountResult(fail, -1);
                D++;
            }
        }

        private void CountResult(bool fail, int change) {
            if (fail) {
                F += change;
            } else {
                P += change;
            }
        }

        #endregion

        #region calculation

        /// <summary>
        /// Works out the figures and the histogram of the enabled values, and the Cpk again when
        /// CalculateCpk gave limits before.
        /// </summary>
        public virtual void CalculateStatistics() {
            double? sdv = null;
            if (_values.Count > 1) {
                double avg = _values.Average();
                sdv = Math.Sqrt(_values.Sum(v => (v - avg) * (v - avg)) / (_values.Count - 1));
            }
            SetFigures(_values, _values.Count > 0 ? _values.Min() : 0, _values.Count > 0 ? _values.Max() : 0, sdv, _values.Count);
        }

        /// <summary>
        /// Sets the figures from the values and the given Min, Max and standard deviation, with
        /// control limits for means of n values.
        /// </summary>
        protected void SetFigures(IList<double> values, double min, double max, double? sdv, double n) {
            Min = min;
            Max = max;
            Range = max - min;
            Avg = values.Count > 0 ? values.Average() : 0;
            Median = GetMedian(values);
            List<double> sorted = values.OrderBy(v => v).ToList();
            FirstQuartile = GetMedian(sorted.Take((sorted.Count + 1) / 2).ToList());
            ThirdQuartile = GetMedian(sorted.Skip(sorted.Count / 2).ToList());
            StandardDev = sdv;
            LowerControlLimit = sdv.HasValue ? Avg - ControlLimitFactor * sdv / Math.Sqrt(n) : null;
            UpperControlLimit = sdv.HasValue ? Avg + ControlLimitFactor * sdv / Math.Sqrt(n) : null;
            bias = Avg - compvalue;
            bias3sigma = sdv.HasValue ? Math.Abs(bias) + 3 * sdv : null;
            bias3sigmaperc = compvalue != 0 ? bias3sigma / Math.Abs(compvalue) * 100 : null;
            bias3sigmapercfr = PercentageComparison != 0 ? bias3sigma / Math.Abs(PercentageComparison) * 100 : null;
            BuildHistogram(values, min, max);
            if (_cpkLimitsSet) {
                UpdateCpk();
            }
            HistogramRebuildToggle = !HistogramRebuildToggle;
            OnPropertyChanged(string.Empty);
            OnPropertyChanged(nameof(HistogramRebuildToggle));
        }

        private static double GetMedian(IList<double> values) {
            if (values.Count == 0) {
                return 0;
            }
            List<double> sorted = values.OrderBy(v => v).ToList();
            int mid = sorted.Count / 2;
            return sorted.Count % 2 == 1 ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) / 2;
        }

        /// <summary>
        /// Equal-width bins from min to max, as many as Sturges' rule gives (1 + log2 of the count).
        /// </summary>
        private void BuildHistogram(IList<double> values, double min, double max) {
            Histogram.Clear();
            if (values.Count == 0) {
                return;
            }
            int bins = max > min ? (int)Math.Ceiling(Math.Log(values.Count, 2)) + 1 : 1;
            double width = (max - min) / bins;
            for (int i = 0; i < bins; i++) {
                Histogram.Add(new HistogramData { Start = min + i * width, End = i == bins - 1 ? max : min + (i + 1) * width });
            }
            foreach (double v in values) {
                int i = width > 0 ? (int)((v - min) / width) : 0;
                Histogram[Math.Min(i, bins - 1)].Frequency++;
            }
        }

        /// <summary>
        /// Cpk of the figures against the specification limits; a limit that is not set is ±∞ (or
        /// NaN) and gives a one-sided Cpk.
        /// </summary>
        /// <exception cref="CannotCalculateCpkException">No limit is set, or there are too few
        /// values or no spread.</exception>
        public void CalculateCpk(double lsl, double usl) {
            _lsl = lsl;
            _usl = usl;
            _cpkLimitsSet = true;
            if (!UpdateCpk()) {
                throw new CannotCalculateCpkException(CpkFailureReason(StandardDev, lsl, usl));
            }
        }

        private bool UpdateCpk() {
            GetCpk(Avg, StandardDev ?? double.NaN, _lsl, _usl, 3.0, out double? lslCpk, out double? uslCpk, out double? cpk);
            cpk_lsl = lslCpk;
            cpk_usl = uslCpk;
            cpk_sl = cpk;
            return cpk.HasValue;
        }

        /// <summary>
        /// Cpk of these figures; see the static form.
        /// </summary>
        public void GetCpk(double lsl, double usl, out double cpkLSL, out double cpkUSL, out double cpk) {
            GetCpk(Avg, StandardDev ?? double.NaN, lsl, usl, out cpkLSL, out cpkUSL, out cpk);
        }

        /// <summary>
        /// Cpk = min((avg - lsl) / 3s, (usl - avg) / 3s). The side of a limit that is not set
        /// gives +∞.
        /// </summary>
        /// <exception cref="CannotCalculateCpkException">No limit is set or s is not above 0.</exception>
        public static void GetCpk(double avg, double standardDev, double lsl, double usl, out double cpkLSL, out double cpkUSL, out double cpk) {
            GetCpk(avg, standardDev, lsl, usl, 3.0, out double? lslCpk, out double? uslCpk, out double? slCpk);
            if (!slCpk.HasValue) {
                throw new CannotCalculateCpkException(CpkFailureReason(standardDev, lsl, usl));
            }
            cpkLSL = lslCpk ?? double.PositiveInfinity;
            cpkUSL = uslCpk ?? double.PositiveInfinity;
            cpk = slCpk.Value;
        }

        /// <summary>
        /// Cpk with sigmaFactor standard deviations to each limit: (avg - lsl) / (sigmaFactor * s)
        /// and (usl - avg) / (sigmaFactor * s), and the smaller of them. A side whose limit is not
        /// set is null; all are null when s is not above 0.
        /// </summary>
        public static void GetCpk(double avg, double standardDev, double lsl, double usl, double sigmaFactor, out double? cpkLSL, out double? cpkUSL, out double? cpk) {
            cpkLSL = cpkUSL = cpk = null;
            if (!(standardDev > 0) || double.IsInfinity(standardDev)) {
                return;
            }
            if (IsLimit(lsl)) {
                cpkLSL = (avg - lsl) / (sigmaFactor * standardDev);
            }
            if (IsLimit(usl)) {
                cpkUSL = (usl - avg) / (sigmaFactor * standardDev);
            }
            cpk = cpkLSL.HasValue && cpkUSL.HasValue ? Math.Min(cpkLSL.Value, cpkUSL.Value) : cpkLSL ?? cpkUSL;
        }

        private static bool IsLimit(double limit) {
            return !double.IsNaN(limit) && !double.IsInfinity(limit);
        }

        private static string CpkFailureReason(double? standardDev, double lsl, double usl) {
            if (!IsLimit(lsl) && !IsLimit(usl)) {
                return "Cpk cannot be calculated: no specification limit is set";
            }
            if (!standardDev.HasValue || double.IsNaN(standardDev.Value)) {
                return "Cpk cannot be calculated: fewer than two values";
            }
            return "Cpk cannot be calculated: the standard deviation is " + standardDev.Value;
        }

        #endregion

        /// <summary>
        /// The statistical properties that have SPC control limits of their own, by property name.
        /// </summary>
        public static List<StatisticalProperty> GetControlLimitsforProperties() {
            return new List<StatisticalProperty> {
                new StatisticalProperty { PropertyName = nameof(Avg), ScreenName = "Average" },
                new StatisticalProperty { PropertyName = nameof(StandardDev), ScreenName = "Standard deviation" }
            };
        }

        protected void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
