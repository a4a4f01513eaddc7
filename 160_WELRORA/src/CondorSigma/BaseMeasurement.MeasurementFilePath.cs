using System.IO;

namespace WELRORA.CondorSigma
{
    public abstract partial class BaseMeasurement
    {
        /// <summary>The path of the measurement's file in the directory (see <see cref="SuggestFileNameMeasurement"/>).</summary>
        public static string SuggestPathNameMeasurement(string directory, int sampleNr, int measurementNr)
        {
            return Path.Combine(directory, SuggestFileNameMeasurement(sampleNr, measurementNr));
        }
    }
}
