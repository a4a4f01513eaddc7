/*
 * Wraps a V3xSample with process-capability figures and result-code tallies. SampleWithStatistics
 * copies a sample through base(s) and fills Cpk, CpkLSL and CpkUSL from the sample's Avg, StdDev
 * and spec limits. SampleWithStatistics2 adds ten result-code counters filled from measurements of
 * one result-code group, an error rate, and a scaled copy for charting. That copy uses a range
 * held in static fields, so SetNormalisationFactor must run before NormalizedOriginal gives useful
 * values. Exceptions in both V3xSample constructors are written to the trace and not rethrown,
 * leaving the object partly filled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    /// <summary>
    /// Summarizes one sample, holds floats of V3xSample as double
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SampleWithStatistics : V3xSample
    {
        public double Cpk { get; private set; }
        public double CpkLSL { get; private set; }
        public double CpkUSL { get; private set; }   

        public SampleWithStatistics()
            : base()
        {
            
        }

        #region SampleWithStatistics

        /// <summary>
        /// Copy constructor: base(s) copies the V3xSample part, and the three Cpk values are copied
        /// here because their setters are private.
        /// </summary>
        public SampleWithStatistics(SampleWithStatistics s)
            :base(s)
        {
            Cpk = s.Cpk;
            CpkLSL = s.CpkLSL;
            CpkUSL = s.CpkUSL;
        }

        #endregion //SampleWithStatistics
        #region V3xSample

        public SampleWithStatistics(V3xSample s)
            : base(s)
        {
            try
            {
                // With this flag false, the branch that recounts Tot, Fai and Dis and recomputes
                // Min, Avg and Max is skipped, and the else branch derives Cpk from the Avg and
                // StdDev held after base(s).
                bool calcStats = false; // Don't want to do this...

                if(calcStats && measurements != null && measurements.Count > 0)
                {
                    // Init stats
                    Tot = 0;
                    Fai = 0;
                    Dis = 0;

                    // Collect all enabled measurement values
                    List<double> values = new List<double>();
                    // Disabled measurements only raise Dis and stay out of both values and Tot. An
                    // enabled value below LowerFailLimit or above UpperFailLimit raises Fai once.
                    foreach (V3xMeasurement m in measurements)
                    {
                        // Collect all enabled measurements
                        if (m.Enabled)
                        {
                            values.Add(m.Value);
                            Tot++;

                            // Verify tolerance, count number of errors
                            if (m.Value < LowerFailLimit)
                                Fai++;
                            else if (m.Value > UpperFailLimit)
                                Fai++;
                                
                        }
                        else
                        {
                            Dis++; // keep count of number disabled measurements
                        }
                    }

                    // Calculate the statistics for this sample
                    if(Tot > 0)
                    {
                        GeneralStatistics stat = new GeneralStatistics(values);

                        // Cpk divides by the standard deviation, so a single value or a zero
                        // spread leaves the three Cpk properties at 0.
                        if (Tot > 1 && stat.StandardDev != 0)
                        {
                            double cpkLSL, cpkUSL, cpk;
                            stat.GetCpk(LowerSpecLimit, UpperSpecLimit, out cpkLSL, out cpkUSL, out cpk);

                            CpkLSL = cpkLSL; CpkUSL = cpkUSL; Cpk = cpk;
                        }
                        
                        Min = stat.Min;
                        Avg = stat.Avg;
                        Max = stat.Max;
                        StdDev = stat.StandardDev;
                        Lcl = stat.LowerControlLimit;
                        Ucl = stat.UpperControlLimit;

                    }
                }
                else
                { // uggly but it is intentional
                    double cpkLSL, cpkUSL, cpk;
                    GeneralStatistics.GetCpk(Avg, StdDev, LowerSpecLimit, UpperSpecLimit, out cpkLSL, out cpkUSL, out cpk);
                    CpkLSL = cpkLSL; CpkUSL = cpkUSL; Cpk = cpk;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(Utils.DescribeException(ex));
            }
        }

        #endregion // V3xSample

        #region ToString

        public override string ToString()
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();

            result.Append(base.ToString());

            if (Tot != 0)
            {
                result.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Cpk: {0:F2}, ", this.Cpk));
                result.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "CpkLSL: {0:F2}, ", this.CpkLSL));
                result.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "CpkUSL: {0:F2}, ", this.CpkUSL));
            }

            return result.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Need more then just a sample
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SampleWithStatistics2 : SampleWithStatistics
    {
        /// <summary>
        /// The diagnostic counters
        /// </summary>           
        const uint NrOfResultCodeCounters = 10;

        /// <summary>
        /// Normalisation makes all samples comparable when having different ranges
        /// </summary>
        static double normalisationFactor = Double.MaxValue;

        /// <summary>
        /// Current group of counting diagnostics
        /// </summary>
        int? currentResultCodeGroup;

        // Normalisation menas shifting the zero because of nonlinearity  and adjusting the value amplitude for comparison
        static double offset = 0;
        public IntPercentageIndexer ResultCodePercentages { get; set; }

        /// <summary>
        /// Init the normalisation factor
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static void SetNormalisationFactor(double min, double max)
        {
            // Example: min 2 and max 12 give factor 10 and offset 2, so an Avg of 7 becomes 0.5.
            // Both fields are static, so every instance shares the last range set.
            normalisationFactor = max - min;
            offset = min;
        }

        public int ErrorRatePercentage
        {
            get
            {
                // Example: Fai 3 of Tot 8 is 37.5, which Math.Round rounds to the even 38. Tot 0
                // returns 0 and avoids dividing by zero.
                if (Tot != 0)
                    return (int)Math.Round((100.0 * Fai) / Tot);
                else
                    return 0;
            }
        }

        public string ForceAndSigma
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:F2}  ±{1:F2}", Avg, StdDev);
            }
        }

        /// <summary>
        /// Counter for result codes
        /// </summary>
        public int[] ResultCodeCounters { get; set; }

        /// <summary>
        /// Normalized version of this sample (Max and min amount)
        /// </summary>
        public SampleWithStatistics NormalizedOriginal
        {
            get
            {
                // Until SetNormalisationFactor runs, the factor is Double.MaxValue and the results
                // are near zero. A factor of 0 comes from min equal to max, and that case returns
                // all zeros. StdDev is only scaled because shifting by offset does not change a
                // spread.
                if (normalisationFactor != 0.0)
                    return
                        new SampleWithStatistics
                            {
                                Tot = Tot,
                                StdDev = StdDev / normalisationFactor,
                                Min = (Min - offset) / normalisationFactor,
                                Avg = (Avg - offset) / normalisationFactor,
                                Max = (Max - offset) / normalisationFactor
                            };
                else // normalisation isn't setup yet, it yield nothing
                    return
                        new SampleWithStatistics
                        {
                            Min = 0,
                            Avg = 0,
                            Max = 0,
                            StdDev = 0
                        };
            }
        }

        #region SampleWithStatistics2

        public SampleWithStatistics2()
            : base()
        {
            // One counter per result code 0..9. The percentage indexer is built over this same
            // array and the current Tot.
            ResultCodeCounters = new int[NrOfResultCodeCounters];
            ResultCodePercentages = new IntPercentageIndexer(ResultCodeCounters, Tot);
        }

        #endregion // SampleWithStatistics2

        #region V3xSample

        public SampleWithStatistics2(V3xSample s)
            : base(s)
        {
            // The counters are created before the try, so they exist even when counting throws.
            ResultCodeCounters = new int[NrOfResultCodeCounters];
            ResultCodePercentages = new IntPercentageIndexer(ResultCodeCounters, Tot);
            try
            {
                if (measurements != null)
                    foreach (V3xMeasurement m in measurements)
                    {
                        // these value are important for checking in/out of range
                        // for more sophisticated analysis, you may need different range to check
                        // - precision
                        // - tolerance
                        // - pain in the butt argument

                        // Count all diagnostics
                        // Set current counting diagnostics

                        if (!currentResultCodeGroup.HasValue)
                        {
                            // The first measurement with a non-null group fixes the group.
                            // Measurements before it, with a null group, fall to the trace branch.
                            currentResultCodeGroup = m.ResultCodeGroup;
                        }

                        if (currentResultCodeGroup == m.ResultCodeGroup && currentResultCodeGroup != null)
                        {
                            int i = (int)m.ResultCode;
                            // Result codes outside 0..9 are dropped without a trace message.
                            if (i >= 0 && i < ResultCodeCounters.Length)
                                ResultCodeCounters[i]++;

                            // Not needed for display by histogram
                        }
                        else
                        {
                            // A measurement from another group is logged and left out of every
                            // counter.
                            System.Diagnostics.Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "ResultCodeGroups do not match, {0} expected, got {1}", currentResultCodeGroup, m.ResultCodeGroup));
                        }
                    }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(Utils.DescribeException(ex));
            }
        }

        #endregion // V3xSample
    }
}
