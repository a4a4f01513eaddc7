/*
 * One numbered result of a measurement, keyed by sample, measurement and result number, with its
 * correlation and four limit values.
 */
namespace WELRORA.SharedClasses
{
    public interface ISPCMeasurementResult
    {
        int SampleNr { get; set; }

        int MeasurementNr { get; set; }

        /// <summary>
        /// ResultNr is a byte, so one measurement holds at most 256 results.
        /// </summary>
        byte ResultNr { get; set; }

        double Result { get; set; }

        double Correlation { get; set; }

        double CorrelatedResult { get; }

        double CalculatedResult { get; set; }

        bool Export { get; set; }

        double LFL { get; set; }

        double UFL { get; set; }

        double LSL { get; set; }

        double USL { get; set; }
    }
}
