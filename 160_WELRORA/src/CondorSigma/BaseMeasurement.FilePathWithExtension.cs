using System.IO;

namespace WELRORA.CondorSigma
{
    public abstract partial class BaseMeasurement
    {
        /// <summary>
        /// Full path of a file of a measurement in the directory, named after the sample and
        /// measurement numbers, e.g. "&lt;dir&gt;\MEAS_00000000000042_000007.csv".
        /// </summary>
        public static string SuggestFileName(string directory, int sampleNr, int measurementNr, string extension)
        {
            return Path.Combine(directory, SampleMeasurementString(sampleNr, measurementNr) + extension);
        }
    }
}
