using System.Globalization;
using System.IO;

namespace WELRORA.CondorSigma
{
    public abstract partial class BaseMeasurement
    {
        /// <summary>
        /// Full path of the picture that belongs to a whole sample (for example the result
        /// picture of an AOI method that measures several objects at once), e.g.
        /// "&lt;pictureDir&gt;\SAMPLE_00000000000042.png".
        /// </summary>
        public static string SuggestPictureFileNameForSamplePicture(string pictureDir, int sampleNr)
        {
            return Path.Combine(pictureDir, string.Format(CultureInfo.InvariantCulture, "SAMPLE_{0:D14}.png", sampleNr));
        }
    }
}
