using System.Globalization;
using System.IO;

namespace WELRORA.CondorSigma
{
    public abstract partial class BaseMeasurement
    {
        /// <summary>
        /// Full path of a new camera picture of the measurement: the first index (001, 002, ...)
        /// whose file does not exist yet, so pictures of one measurement stay apart, e.g.
        /// "&lt;dir&gt;\MEAS_00000000000042_000007_002.png"; the additional information, when
        /// there is any, follows the index.
        /// </summary>
        public static string SuggestFileName(string directory, int sampleNr, int measurementNr, string extension, string additionalInfo)
        {
            string suffix = string.IsNullOrEmpty(additionalInfo) ? string.Empty : "_" + additionalInfo;
            string path = null;
            for (int index = 1; index <= 999; index++)
            {
                path = Path.Combine(directory, SampleMeasurementString(sampleNr, measurementNr) + string.Format(CultureInfo.InvariantCulture, "_{0:D3}", index) + suffix + extension);
                if (!File.Exists(path))
                {
                    break;
                }
            }
            return path;
        }

        /// <summary>
        /// File name of the picture taken before a measurement is numbered, e.g.
        /// "MEAS_00000000000000_000000_TEMP.png"; it does not match the picture patterns of a
        /// measurement.
        /// </summary>
        public static string SuggestTemporaryMeasurementPictureFilename(int sampleNr, int measurementNr, string extension)
        {
            return SampleMeasurementString(sampleNr, measurementNr) + "_TEMP" + extension;
        }
    }
}
