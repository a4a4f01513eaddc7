using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.Statistics;

namespace WELRORA.Lib
{
    /// <summary>
    /// Interaction logic for UserControlBoxAndWhiskerAnalysis.xaml
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class UserControlBoxAndWhiskerAnalysis : UserControl
    {
        /// <summary>
        /// Requires a non-null collection. An empty collection leaves the list and the scale unset.
        /// </summary>
        public UserControlBoxAndWhiskerAnalysis(ICollection<V3xSample> _samples, string title)
        {
            InitializeComponent();

            // Store legend into wrap panel
            this.Loaded += (s, e) =>
            {
                UserControlUserControlBoxAndWhisker.AddLegendToPanel(legend);
            };

            
            // Only load when there are results.
            if (_samples.Count > 0)
                SetDataContextAndOptimizeChartValues(_samples);      
        }

        private void SetDataContextAndOptimizeChartValues(ICollection<V3xSample> _samples)
        {            
            if (_samples.Count > 0)
            {
                double minControl = Double.MaxValue;
                double maxControl = Double.MinValue;
                
                // tot starts with its default Min and Max. tot.Min only shrinks when a sample goes
                // below that starting value, so the shown minimum depends on it.
                SampleWithStatistics2 tot = new SampleWithStatistics2();
                double avg = 0, stddev = 0;
                string unit = null;

                List<SampleWithStatistics2> stats = new List<SampleWithStatistics2>();
                foreach (V3xSample sample in _samples)
                {
                    SampleWithStatistics2 stat = new SampleWithStatistics2(sample);
                    
                    if(unit == null)
                        // Assuming all results contain with the same unit, use the first one only
                        unit = sample.Unit;

                    // Calculate absolute maximums for all data
                    if (tot.Min > stat.Min)
                        tot.Min = stat.Min;

                    if (tot.Max < stat.Max)
                        tot.Max = stat.Max;

                    // Calculate blocked missfit
                    double diff = GeneralStatistics.DefaultControlLimitFactor * stat.StdDev;
                    
                    if (minControl > (stat.Avg - diff))
                        minControl = (stat.Avg - diff);

                    if (maxControl < (stat.Avg + diff))
                        maxControl = (stat.Avg + diff);

                    stats.Add(stat);
    
                    // Total all results
                    tot.Tot += stat.Tot;
                    tot.Fai += stat.Fai;
                    avg += stat.Avg;
                    stddev += stat.StdDev;                    

                    // Add result code counters.
                    for (int i = 0; i < stat.ResultCodeCounters.Length; i++)
                        tot.ResultCodeCounters[i] += stat.ResultCodeCounters[i];
                }
                // Store total of all averages and stddev
                if (stats.Count > 0)
                {
                    // The overall Avg and StdDev are unweighted means over the samples, not pooled
                    // over all measurements.
                    tot.Avg = avg / stats.Count;
                    tot.StdDev = stddev / stats.Count;
                }

                // Add total to all results...
                stats.Add(tot);

                // Optimize minimum and maximum for visually pleasing aspects
                // Calculate range to check magnitude
                double min = Math.Min(tot.Min, minControl); 
                double max = Math.Max(tot.Max, maxControl);
                
                int nrOfLines;  // nr of lines for beauty
                int nrOfPrecision;  // nr of nrs after comma
                OptimizeDisplayRange(ref min, ref max, out nrOfLines, out nrOfPrecision);

                // All samples use the same normalisation, because they need to be comparable.
                SampleWithStatistics2.SetNormalisationFactor(min, max);

                statViewerHeader.SetScale(min, max, nrOfLines, unit, nrOfPrecision);
                listBoxSamples.DataContext = stats;
                tbMinimum.Text = tot.Min.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                tbMaximum.Text = tot.Max.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                tbNrOfError.Text = tot.Fai.ToString();
            }
        }
        
        private static void OptimizeDisplayRange(ref double min, ref double max, out int nrOflines, out int precision)
        {
            if (max <= min)
            {
                // Widen a zero range around the value so the scale keeps a usable span.
                double pad = Math.Abs(max) > 0 ? Math.Abs(max) / 10.0 : 1.0;
                min -= pad;
                max += pad;
            }
            double diff = max - min;
            // Gives one decade below the range. Example: range 37 gives log10 1.57, floored to 1,
            // minus 1 gives 0, so the step is 1 with 0 decimals. A range of 0 was widened above.
            double magnitude = Math.Floor(Math.Log(diff) / Math.Log(10)) - 1;  // how many precision?

            if (magnitude < 0)
            {
                precision = -(int) Math.Round(magnitude);
            }
            else
            {
                precision = 0;
            }
            double factor = Math.Pow(10, magnitude);

            // Example: min 3.2 and max 40.1 with step 1 gives 41-3 = 38 lines. That is more than
            // 20, so the step becomes 5, which gives 9-0 = 9 lines over 0..45.
            nrOflines = (int)(Math.Ceiling(max / factor) - Math.Floor(min / factor));

            // keep factor about 10..20
            if (nrOflines > 50)
                factor *= 10.0;
            else if (nrOflines > 20)
                factor *= 5.0;
            else if (nrOflines > 10)
                factor *= 2.0;

            nrOflines = (int)(Math.Ceiling(max / factor) - Math.Floor(min / factor));
            // The bounds are snapped outward to multiples of the step, so the range never gets
            // narrower.
            min = factor * Math.Floor(min / factor);
            max = factor * Math.Ceiling(max / factor);
        }
    }
}
