using System.Globalization;
using System.IO;

namespace WELRORA.CondorSigma
{
    public abstract partial class BaseMeasurement
    {
        /// <summary>
        /// File name, without extension, of camera picture <paramref name="pictureNr"/> of a
        /// measurement, e.g. "MEAS_00000000000042_000007_002"; the additional information, when
        /// there is any, follows the index.
        /// </summary>
        public static string SuggestFileNameMeasurementPicture(int sampleNr, int measurementNr, int pictureNr, string additionalInfo)
        {
            string suffix = string.IsNullOrEmpty(additionalInfo) ? string.Empty : "_" + additionalInfo;
            return SampleMeasurementString(sampleNr, measurementNr) + string.Format(CultureInfo.InvariantCulture, "_{0:D3}", pictureNr) + suffix;
        }

        /// <summary>
        /// The picture index of a measurement picture's file name or path ("..._002.png" gives 2);
        /// 0 for a name without one, such as the auto-grading pictures.
        /// </summary>
        public static int PictureIndexNumberFromFileName(string fileName)
        {
            string name = Path.GetFileNameWithoutExtension(fileName) ?? string.Empty;
            int start = SampleMeasurementString(0, 0).Length + 1;
            int index;
            if (name.Length >= start + 3 && int.TryParse(name.Substring(start, 3), NumberStyles.None, CultureInfo.InvariantCulture, out index))
            {
                return index;
            }
            return 0;
        }
    }
}
