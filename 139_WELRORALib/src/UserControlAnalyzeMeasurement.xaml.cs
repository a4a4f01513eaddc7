/*
 * Shows a set of measurements in two charts: one bar per measurement, colored by its state, and a
 * histogram of the values between the sample's minimum and maximum. The constructor fills both
 * charts and the list box only when measurements are supplied.
 */
using System.Windows;
using WELRORA.Statistics;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.Lib {
    public partial class UserControlAnalyzeMeasurement {
        
        /// <summary>
        /// Disabled takes precedence over fail, so a disabled failed measurement is drawn gray.
        /// Each measurement is copied through the copy constructor, and the list box is bound to
        /// the copies.
        /// </summary>
        void FillForcesBarChart(V3xMeasurement[] _measurements, string unit)
        {
            ChartValueType failType = new ChartValueType() { Label = "fail", Color = System.Windows.Media.Colors.Red };
            ChartValueType passType = new ChartValueType() { Label = "pass", Color = System.Windows.Media.Colors.Green };
            ChartValueType disabledType = new ChartValueType() { Label = "disabled", Color = System.Windows.Media.Colors.Gray };
            System.Collections.Generic.List<V3xMeasurement> lf = new System.Collections.Generic.List<V3xMeasurement>();
            System.Collections.Generic.List<ChartData> chartVals = new System.Collections.Generic.List<ChartData>();

            V3xMeasurement m;
            ChartValueType cvt;
            foreach (V3xMeasurement vm in _measurements)
            {
                m = new V3xMeasurement(vm);
                lf.Add(m);
                if (!vm.Enabled)
                    cvt = disabledType;
                else if (vm.Result == EnResult.Fail)
                    cvt = failType;
                else
                    cvt = passType;

                chartVals.Add(new BarChartData(cvt,m.Value));
            }
            listBoxMeasurements.DataContext = lf;
            forcesBarChart.Data = chartVals.ToArray();
            forcesBarChart.AxisLabelY = "Force (" + unit + ")";
        }

        void FillHistogram(double from, double to, double[] data, uint nrOfClasses)
        {
            System.Windows.Point[] shd = StatUtils.GetHistogramData(from, to, data, nrOfClasses);
            ChartValueType freqType = new ChartValueType() { Label = "", Color = System.Windows.Media.Colors.Green };
            System.Collections.Generic.List<ChartData> chartVals = new System.Collections.Generic.List<ChartData>();
            
            // Only the frequency (Y) of each histogram point is plotted; the X positions of the
            // classes are not used.
            for (uint i = 0; i < shd.Length; i++)
                chartVals.Add(new BarChartData(freqType, shd[i].Y));
            histogram.Data = chartVals.ToArray();
        }

        void FillHistogram(SampleWithStatistics s, V3xMeasurement[] _measurements)
        {
            System.Collections.Generic.List<double> tmp = new System.Collections.Generic.List<double>();
            foreach (V3xMeasurement vm in _measurements)
                tmp.Add(vm.Value);
            // The class count is 1 + floor(sqrt(n)): 10 values give 1 + 3 = 4 classes. The range
            // comes from the sample statistics s.Min and s.Max, not from the array itself.
            FillHistogram(s.Min, s.Max, tmp.ToArray(),
                1+(uint)System.Math.Sqrt((double)tmp.Count));
        }

        public UserControlAnalyzeMeasurement(SampleWithStatistics s, V3xMeasurement[] _measurements, string unit)
        {
            this.InitializeComponent();
            
            // With null measurements both charts and the list box are left empty.
            if (_measurements != null)
            {
                FillForcesBarChart(_measurements, unit);
                FillHistogram(s, _measurements);
            }
        }
    }
}
