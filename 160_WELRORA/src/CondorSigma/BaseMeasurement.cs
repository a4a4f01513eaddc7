using System.Globalization;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Base of the Sigma measurements. This part holds the file names a measurement's files are
    /// stored under: "MEAS_{sample:D14}_{measurement:D6}" followed by ".xml" for the measurement
    /// itself, by "_{index:D3}.{ext}" for its camera pictures and by "_Grading.png" /
    /// "_Grading2.png" for the pictures that auto-grading writes.
    /// </summary>
    public abstract partial class BaseMeasurement
    {
        /// <summary>The common start of every file name of one measurement.</summary>
        public static string SampleMeasurementString(int sampleNr, int measurementNr)
        {
            return string.Format(CultureInfo.InvariantCulture, "MEAS_{0:D14}_{1:D6}", sampleNr, measurementNr);
        }

        /// <summary>File name of the measurement data, e.g. "MEAS_00000000000042_000007.xml".</summary>
        public static string SuggestFileNameMeasurement(int sampleNr, int measurementNr)
        {
            return SampleMeasurementString(sampleNr, measurementNr) + ".xml";
        }

        /// <summary>Search pattern of all pictures of one measurement, the auto-grading ones included.</summary>
        public static string MeasurementPicturesPattern(int sampleNr, int measurementNr)
        {
            return SampleMeasurementString(sampleNr, measurementNr) + "_*.*";
        }

        /// <summary>Search pattern of the camera pictures of one measurement, without the auto-grading ones.</summary>
        public static string MeasurementPicturesPatternNoAutoGrading(int sampleNr, int measurementNr)
        {
            return SampleMeasurementString(sampleNr, measurementNr) + "_???.*";
        }

        /// <summary>File name of the picture auto-grading writes for a measurement.</summary>
        public static string SuggestFileNameHalconMeasurementPicture(int sampleNr, int measurementNr)
        {
            return SampleMeasurementString(sampleNr, measurementNr) + "_Grading.png";
        }

        /// <summary>File name of the second picture auto-grading writes for a measurement.</summary>
        public static string SuggestFileNameSecondHalconMeasurementPicture(int sampleNr, int measurementNr)
        {
            return SampleMeasurementString(sampleNr, measurementNr) + "_Grading2.png";
        }
    }
}
