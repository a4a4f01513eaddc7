/*
 * Holds one auto-grading measurement value with its sample, measurement and result numbers, its
 * export flag and the LFL/UFL and LSL/USL limit pairs.
 */
using WELRORA.SharedClasses;

namespace WELRORA.Autograding.Models
{
    /// <summary>A measurement result that auto-grading adds to a measurement (result numbers from 100 on).</summary>
    public class MeasurmentResult : ISPCMeasurementResult
    {
        public int SampleNr { get; set; }
        public int MeasurementNr { get; set; }
        public byte ResultNr { get; set; }
        public double Result { get; set; }
        public double Correlation { get; set; }
        /// <summary>
        /// Computed on each read and never stored: a Result of 2.5 with a Correlation of 0.8 gives
        /// 2.0.
        /// </summary>
        public double CorrelatedResult => Result * Correlation;
        public double CalculatedResult { get; set; }
        public bool Export { get; set; }
        public double LFL { get; set; }
        public double UFL { get; set; }
        public double LSL { get; set; }
        public double USL { get; set; }
    }
}
