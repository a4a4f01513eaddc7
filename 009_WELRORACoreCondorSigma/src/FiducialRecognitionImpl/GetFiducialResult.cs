/*
 * Carries one fiducial detection: its pixel location and, when computed, its offset from the image
 * centre in axis units.
 */
namespace WELRORA.CoreCondorSigma.FiducialRecognitionImpl
{
    internal class GetFiducialResult
    {
        public double FiducialLocationXInPixels { get; set; }
        public double FiducialLocationYInPixels { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
    }
}
