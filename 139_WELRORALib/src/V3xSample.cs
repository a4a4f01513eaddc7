using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using WELRORA.Statistics;
using System.Diagnostics;
using Utils = WELRORA.UtilsManaged.Utils;

namespace WELRORA.Lib
{
		/// <summary>
		/// Adds process capability (Cpk) from the sample's mean, standard deviation and spec limits
		/// to the base sample data.
		/// </summary>
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class SampleWithStatistics : V3xSample
    {
        /// <summary>
        /// The Cpk calculated from the LSL and USL
        /// </summary>
        public double Cpk { get; private set; }
        /// <summary>
        /// Cpk LSL
        /// </summary>
        public double CpkLSL { get; private set; }
        /// <summary>
        /// Cpk USL
        /// </summary>
        public double CpkUSL { get; private set; }

        #region constructors

        /// <summary>
        /// Creates an empty sample. Fills it up by using addMeasurement(measurement).
        /// </summary>
        public SampleWithStatistics() : base() { }

        /// <summary>
        /// Copy-constructor. Creates a deep copy.
        /// </summary>
        /// <param name="s"></param>
        public SampleWithStatistics(SampleWithStatistics s) : base(s)
        {
						// Copies the stored Cpk values as they are; nothing is recomputed.
						Cpk = s.Cpk;
            CpkLSL = s.CpkLSL;
            CpkUSL = s.CpkUSL;
        }

        /// <summary>
        /// Creates a "statistically enhanced" sample from the information of a V3xSample
        /// </summary>
        /// <param name="s"></param>
        public SampleWithStatistics(V3xSample s)
            : base(s)
        {
            // If GetCpk leaves any result null, .Value throws InvalidOperationException; the
            // handler reports it and the constructor still completes.
            try
            {
                #region statistics by V3x data

                double? cpkLSL, cpkUSL, cpk;
                GeneralStatistics.GetCpk(Avg, StdDev, LowerSpecLimit, UpperSpecLimit, 3.0, out cpkLSL, out cpkUSL, out cpk);
                // Assigned in order, so a failure part-way leaves the earlier values set and the
                // rest at 0.
                CpkLSL = cpkLSL.Value;
                CpkUSL = cpkUSL.Value;
                Cpk = cpk.Value;
                #endregion
            }
            catch ( Exception ex )
            {
                Utils.HandleException(ex);
            }
        }
        #endregion
        /// <summary>
        /// The summation of all instance data in human-readable form.
        /// </summary>
        /// <returns>summation</returns>
        public override string ToString()
        {
            #region code
            StringBuilder sb = new StringBuilder();
            sb.Append( base.ToString() );
            // Cpk lines are added only for a sample with measurements; an empty sample shows only
            // the base text.
            if ( Tot != 0 )
            {
                sb.AppendLine( string.Format( CultureInfo.InvariantCulture, "Cpk: {0:F2}, ", Cpk ) );
                sb.AppendLine( string.Format( CultureInfo.InvariantCulture, "CpkLSL: {0:F2}, ", CpkLSL ) );
                sb.AppendLine( string.Format( CultureInfo.InvariantCulture, "CpkUSL: {0:F2}, ", CpkUSL ) );
            }
            return sb.ToString();
            #endregion
        }
    }

    /// <summary>
    /// Represents a summary of a list of samples
    /// </summary>
    public class StatisticsSummary
    {
        /// <summary>
        /// The number of samples
        /// </summary>
        public int nSamples;
        /// <summary>
        /// The number of measurements
        /// </summary>
        public int totalMeasurements;
        /// <summary>
        /// The number of fails in total of the samples
        /// </summary>
        public int totalfail;
        /// <summary>
        /// the number of disabled attempts in total of the samples
        /// </summary>
        public int totaldisabled;
        /// <summary>
        /// The minimum value of a measurement
        /// </summary>
        public double min;
        /// <summary>
        /// the highest value of a measurement
        /// </summary>
        public double max;
        /// <summary>
        /// the average of the samples
        /// </summary>
        public double XavgAvg;
        /// <summary>
        /// The average range
        /// </summary>
        public double Ravg;
        /// <summary>
        /// The average standard deviation of the samples
        /// </summary>
        public double Savg;
        /// <summary>
        /// The average number of measurements per sample
        /// </summary>
        public double AvgMeasurementsPerSample;

        /// <summary>
        /// Convenience Constructor
        /// </summary>
        public StatisticsSummary()
        {
            // Start at the opposite extremes so the first sample in CalculateStatistics always
            // replaces both.
            min = Double.MaxValue;
            max = Double.MinValue;
        }

        /// <summary>
        /// Convenience ToString. In non-localized English.
        /// </summary>
        /// <returns> the human-readable summation of the instance. </returns>
        public override string ToString()
        {
            #region code
            StringBuilder sb = new StringBuilder();
            sb.AppendLine( string.Format( CultureInfo.InvariantCulture, "#samples = {0}", nSamples ) );
            sb.AppendLine( string.Format( CultureInfo.InvariantCulture, "#measurements = {0}", totalMeasurements ) );
            sb.AppendLine( string.Format( CultureInfo.InvariantCulture, "#fail = {0}", totalfail ) );
            sb.AppendLine( string.Format( CultureInfo.InvariantCulture, "#disabled = {0}", totaldisabled ) );
            sb.AppendLine( string.Format( CultureInfo.InvariantCulture, "min = {0:F2}", min ) );
            sb.AppendLine( string.Format( CultureInfo.InvariantCulture, "max = {0:F2}", max ) );
            // On an instance never filled, this is Double.MinValue - Double.MaxValue, which
            // overflows to negative infinity.
            sb.AppendLine( string.Format( CultureInfo.InvariantCulture, "range = {0:F2}", max - min ) );
            sb.AppendLine( string.Format( CultureInfo.InvariantCulture, "XavgAvg = {0:F2}", XavgAvg ) );
            sb.AppendLine( string.Format( CultureInfo.InvariantCulture, "Ravg = {0:F2}", Ravg ) );
            sb.AppendLine( string.Format( CultureInfo.InvariantCulture, "Savg = {0:F2}", Savg ) );
            return sb.ToString();
            #endregion
        }

        /// <summary>
        /// Static Convenience method to calculate the StatisticsSummary on a list of Samples
        /// </summary>        
        /// <param name="samples"></param>
        /// <returns> the StatisticsSummary</returns>
        public static StatisticsSummary CalculateStatistics( ICollection<SampleWithStatistics> samples )
        {
            #region code
            // Returns null rather than a zero summary for null or empty input, so callers must
            // check; it also keeps every division below nonzero.
            if ( samples == null ) return null;
            if ( samples.Count == 0 ) return null;

            StatisticsSummary stats = new StatisticsSummary();
            double stdDevAvg = 0, Ravg = 0, XavgAvg = 0;

            foreach ( SampleWithStatistics sample in samples )
            {
                // XavgAvg is an unweighted mean of sample means: samples with 2 and 100
                // measurements count equally, so means 10 and 20 give 15 whatever their sizes.
                XavgAvg += sample.Avg;
                stats.totalMeasurements += sample.Tot;
                // Ravg averages each sample's own range, not the overall range: ranges 2 and 4
                // give Ravg 3, while max - min can be larger.
                Ravg += ( sample.Max - sample.Min );
                // Savg is the plain mean of the standard deviations, not a pooled value.
                stdDevAvg += sample.StdDev;
                stats.totalfail += sample.Fai;
                stats.totaldisabled += sample.Dis;

                if ( stats.min > sample.Min )
                    stats.min = sample.Min;

                if ( stats.max < sample.Max )
                    stats.max = sample.Max;
            }

            stats.nSamples = samples.Count;
            stats.XavgAvg = XavgAvg / samples.Count;
            // The casts keep the fraction: 7 measurements over 2 samples gives 3.5, not 3.
            stats.AvgMeasurementsPerSample = (double)stats.totalMeasurements / (double)samples.Count;
            stats.Ravg = Ravg / samples.Count;
            stats.Savg = stdDevAvg / samples.Count;

            return stats;
            #endregion
        }
    }

    /// <summary>
    /// wrapper to bridge COM API
    /// </summary>
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class IntPercentageIndexer
    {
        /// <summary>
        /// field of IntPercentageIndexer
        /// </summary>
        private int[] list;
        /// <summary>
        /// field of IntPercentageIndexer
        /// </summary>
        private int max;

        /// <summary>
        /// custom constructor
        /// </summary>
        /// <param name="list"></param> the Int value
        /// <param name="max"></param> the maximum or positive-end value
        public IntPercentageIndexer(int[] list, int max)
        {
            // The array is held by reference, so later changes to its counts show up in the
            // percentages; max is fixed here.
            this.list = list;
            this.max = max;
        }

        /// <summary>
        /// indexer
        /// </summary>
        /// <param name="index"></param> the given index
        /// <returns> an integer value</returns>
        public int this[int index]
        {
            get
            {
                // A zero max yields 0 instead of dividing by zero. Math.Round rounds halves to
                // even: 1 of 8 is 12.5 and reads 12.
                if (max != 0)
                    return (int)System.Math.Round(100.0 * list[index] / max);
                return 0;
            }
        }

        /// <summary>
        /// the length of the field
        /// </summary>
        public int Length
        {
            get { return list.Length; }
        }
    }

    /// <summary>
    /// additional statistic attributes to preserve sample / attempt data, needed for splitting by force level
    /// </summary>
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class SampleWithStatistics2 : SampleWithStatistics
    {
        #region attributes

        /// <summary>
        /// A static field
        /// </summary>
        static double normalisationFactor = Double.MaxValue;
        /// <summary>
        /// A static field
        /// </summary>
        static double offset = 0.0;

        /// <summary>
        /// The number of result code counters
        /// </summary>
        const UInt32 NrOfResultCodeCounters = 10;

        /// <summary>
        /// a field which is a projection of the ResultCodeCounters
        /// </summary>
        public IntPercentageIndexer ResultCodePercentages { get; set; }
        /// <summary>
        /// nullable field
        /// </summary>
        private int? currentResultCodeGroup;

        #endregion

        #region convenience functions

        /// <summary>
        /// convenience method to retrieve the calculated error rate
        /// </summary>
        /// <returns>the error rate in percent</returns>
        public int ErrorRatePercentage
        {
            get
            {
                // An empty sample reports 0. Example: 3 fails of 8 is 37.5, which rounds to even
                // and gives 38.
                if ( Tot != 0 )
                    return (int)System.Math.Round( 100.0 * Fai / Tot );
                return 0;
            }
        }

        /// <summary>
        /// convenience method to retrieve the average and the standard deviation as a string
        /// </summary>
        /// <returns>average and standard deviation</returns>
        public string ForceAndSigma
        {
            get
            {
                // Uses the current culture, so the decimal separator follows the user's settings,
                // unlike the invariant text elsewhere.
                return string.Format( CultureInfo.CurrentCulture, "{0:F2}  ±{1:F2}", Avg, StdDev );
            }
        }

        /// <summary>
        /// a field which is the unnormalised 'unregularised' result code counters
        /// </summary>
        public int[] ResultCodeCounters { get; set; }

        #endregion

				/// <summary>
        /// Sets the normalisation factor and the offset used by NormalizedOriginal
        /// </summary>
        public static void SetNormalisationFactor( double min, double max )
        {
            // Static, so one call rescales NormalizedOriginal for every instance. Until it is
            // called, the factor is Double.MaxValue and the offset 0, giving values near 0.
            // Example: min 10, max 30, Avg 20 normalises to 0.5.
            normalisationFactor = max - min;
            offset = min;
        }

        #region Calulated properties
        /// <summary>
        /// The sample normalised by the static normalisation factor and offset
        /// </summary>
        /// <returns></returns>a normalised sample

        public SampleWithStatistics NormalizedOriginal
        {
            get
            {
                // When min equals max the factor is zero, and an all-zero sample is returned
                // instead of dividing by zero.
                if ( normalisationFactor != 0.0 )
                {
									// StdDev is only scaled, not shifted, because an offset does
									// not change spread. Only Tot and these four values are
									// carried over, and a new object is built on every read.
									return new SampleWithStatistics
                            {
                                Tot = Tot,
                                StdDev = StdDev / normalisationFactor,
                                Min = ( Min - offset ) / normalisationFactor,
                                Avg = ( Avg - offset ) / normalisationFactor,
                                Max = ( Max - offset ) / normalisationFactor
                            };
                }
                return new SampleWithStatistics() {Min=0, Avg=0, Max=0, StdDev=0};
            }
        }
        #endregion

        #region constructors

        /// <summary>
        /// default constructor
        /// </summary>
        public SampleWithStatistics2() : base()
        {
            ResultCodeCounters = new int[NrOfResultCodeCounters];
            // The indexer keeps this array and the current Tot as its divisor.
            ResultCodePercentages = new IntPercentageIndexer( ResultCodeCounters, Tot );
        }

        /// <summary>
        /// custom constructor
        /// </summary>
        /// <param name="s"></param> the result codes
        public SampleWithStatistics2( V3xSample s )
            : base( s )
        {
            ResultCodeCounters = new int[NrOfResultCodeCounters];
            // Created before counting; it still sees the counts because it holds the same array,
            // but its divisor is Tot as of now.
            ResultCodePercentages = new IntPercentageIndexer( ResultCodeCounters, Tot );

            try
            {
                if ( measurements != null )
                {
                    foreach ( V3xMeasurement m in measurements )
                    {
                        // The first measurement fixes the group; measurements from any other group
                        // are traced and not counted.
                        if ( !currentResultCodeGroup.HasValue )
                            currentResultCodeGroup = (int)m.ResultCodeGroup;

                        if ( currentResultCodeGroup == (int)m.ResultCodeGroup )
                        {
                            int index = (int)( m.ResultCode );
                            // Result codes outside 0..9 are dropped silently. Because Tot is the
                            // divisor, the percentages can then sum to less than 100.
                            if ( index >= 0 && index < ResultCodeCounters.Length )
                                ++ResultCodeCounters[index];
                        }
                        else
                            Trace.WriteLine( string.Format( CultureInfo.InvariantCulture, "ResultCodeGroups do not match, {0} expected, got {1}", currentResultCodeGroup, m.ResultCodeGroup ) );
                    }
                }
            }
            catch ( Exception ex )
            {
                Utils.HandleException( ex );
            }
        }
        #endregion
    }
}
