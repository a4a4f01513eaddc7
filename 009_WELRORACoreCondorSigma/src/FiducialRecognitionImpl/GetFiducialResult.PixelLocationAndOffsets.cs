/*
 * Carries one fiducial detection: its pixel position, plus center offsets that only
 * GetFiducialAsync fills in.
 */
namespace WELRORA.CoreCondorSigma.FiducialRecognitionImpl
{
    class GetFiducialResult
    {
        public double FiducialLocationXInPixels { get; set; }
        public double FiducialLocationYInPixels { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
    }
}
