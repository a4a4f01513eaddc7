using System.Globalization;

namespace WELRORA.CondorSigma
{
    public abstract partial class BaseMeasurement
    {
        /// <summary>
        /// Search pattern of the pictures taken before the measurements of a sample were numbered
        /// (see <see cref="SuggestTemporaryMeasurementPictureFilename"/>), for any measurement number,
        /// e.g. "MEAS_00000000000042_??????_TEMP.png".
        /// </summary>
        public static string MeasurementPicturesPatternForTemporaryFiles(int sampleNr, string extension)
        {
            return string.Format(CultureInfo.InvariantCulture, "MEAS_{0:D14}_??????_TEMP", sampleNr) + extension;
        }

        /// <summary>
        /// The measurement number in the name (without extension) of a temporary picture, e.g. 7 for
        /// "MEAS_00000000000042_000007_TEMP"; 0 when the name is not one of a temporary picture.
        /// </summary>
        public static int MeasurementNrFromTempFileName(string fileNameWithoutExtension)
        {
            var parts = fileNameWithoutExtension?.Split('_');
            if (parts == null || parts.Length != 4 || parts[0] != "MEAS" || parts[3] != "TEMP")
            {
                return 0;
            }

            return int.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out var measurementNr) ? measurementNr : 0;
        }
    }
}
